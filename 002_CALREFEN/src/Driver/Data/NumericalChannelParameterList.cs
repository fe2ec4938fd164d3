/*
 * A collection of numerical channel parameters that can also be looked up by channel name.
 */
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using CALREFEN.Common.Constants;
using CALREFEN.Driver.Constants;

namespace CALREFEN.Driver.Data
{
    [CollectionDataContract(Name = "NumericalChannelParameterList")]
    [XmlRoot("NumericalChannelParameterList")]
    public class NumericalChannelParameterList : List<NumericalChannelParameter>
    {
        public NumericalChannelParameterList() {}

        public NumericalChannelParameterList(IEnumerable<NumericalChannelParameter> list) : base(list) {}

        public NumericalChannelParameter this[string name]
        {
            // Compares names with string.Equals, which is case-sensitive and ordinal. With
            // duplicate names the first match wins, and no match returns null.
            get { return this.FirstOrDefault(p => p.Name.Equals(name)); }
        }
    }
}
