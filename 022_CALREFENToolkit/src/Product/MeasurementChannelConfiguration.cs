/*
 * Describes one measurement unit for serialization: its name, its property collection and a list
 * of per-channel properties. XmlInclude registers AveragesSettings and
 * SpectralGlassDetectionSettings so XmlSerializer can recognise them within this object graph.
 * Nothing initializes the members, so they may be null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Common.Data;

namespace CALREFEN.Toolkit.Product
{
    [DataContract]
    [XmlInclude(typeof(AveragesSettings))]
    [XmlInclude(typeof(SpectralGlassDetectionSettings))]
    public class MeasurementChannelConfiguration
    {
        [DataMember]
        public string UnitName { get; set; }

        [DataMember]
        public PropertyCollection UnitProperties { get; set; }

        [DataMember]
        public List<ChannelProperties> ChannelProperties { get; set; }
    }
}
