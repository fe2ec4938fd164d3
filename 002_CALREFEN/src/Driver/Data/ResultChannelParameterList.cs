/*
 * A list of result channel parameters that can also be indexed by name. The indexer returns the
 * first entry whose Name equals the given name ordinally and case-sensitively, or null if none
 * does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Driver.Data
{
    [XmlRoot(nameof(ResultChannelParameterList))]
    [CollectionDataContract(Name = nameof(ResultChannelParameterList))]
    public class ResultChannelParameterList : List<ResultChannelParameter>
    {
        public ResultChannelParameter this[string name] => this.FirstOrDefault(unitParameter =>
            unitParameter.Name.Equals(name));
    }
}
