/*
 * A list of spectral result channel parameters whose name indexer returns the first entry with an
 * ordinally equal Name, or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace CALREFEN.Driver.Data
{
    [Serializable] [XmlRoot(nameof(SpectralResultChannelParameterList))]
    public class SpectralResultChannelParameterList : List<SpectralResultChannelParameter>
    {
        public SpectralResultChannelParameter this[string name] =>
            this.FirstOrDefault(unitParameter => unitParameter.Name.Equals(name));
    }
}
