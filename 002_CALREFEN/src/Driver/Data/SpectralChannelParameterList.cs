/*
 * A list of spectral channel parameters. It can be built from any sequence, and its name indexer
 * returns the first ordinal, case-sensitive match or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Driver.Data
{
    [XmlRoot(nameof(SpectralChannelParameterList))]
    [CollectionDataContract(Name = nameof(SpectralChannelParameterList))]
    public class SpectralChannelParameterList : List<SpectralChannelParameter>
    {
        public SpectralChannelParameterList()
        {
        }

        public SpectralChannelParameterList(IEnumerable<SpectralChannelParameter> list) : base(list)
        {
        }

        public SpectralChannelParameter this[string name] => this.FirstOrDefault(p => p.Name.Equals(name, StringComparison.Ordinal));
    }
}
