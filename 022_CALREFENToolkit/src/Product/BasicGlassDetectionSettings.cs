/*
 * Holds detection parameters as plain serializable values, each written under the same name as a
 * data-contract member and as an XML attribute. SpectralGlassDetectionSettings inherits the three
 * basic values and adds two pixel-related ones, so both kinds serialize through the same member
 * names.
 */
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace CALREFEN.Toolkit.Product
{
    [DataContract]
    public class BasicGlassDetectionSettings
    {
        [DataMember(Name = "OptoMeasBoxWidth")]
        [XmlAttribute("OptoMeasBoxWidth")]
        public ushort OptoMeasBoxWidth { get; set; }

        [DataMember(Name = "OptoMeasBoxHeightInPercent")]
        [XmlAttribute("OptoMeasBoxHeightInPercent")]
        public float OptoMeasBoxHeightInPercent { get; set; }

        [DataMember(Name = "OptoLevelDiffInPercent")]
        [XmlAttribute("OptoLevelDiffInPercent")]
        public float OptoLevelDiffInPercent { get; set; }
    }

    [DataContract]
    public class SpectralGlassDetectionSettings: BasicGlassDetectionSettings
    {
        [DataMember(Name = "OptoMonitorPixel")]
        [XmlAttribute("OptoMonitorPixel")]
        public ushort OptoMonitorPixel { get; set; }

        [DataMember(Name = "OptoPixelAverage")]
        [XmlAttribute("OptoPixelAverage")]
        public ushort OptoPixelAverage { get; set; }
    }
}
