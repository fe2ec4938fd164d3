/*
 * Adds device-specific settings to the J1939 controller configuration: temperature warning and
 * shutdown limits, a shutdown delay, an enable flag and an RTC century base. All of them get
 * defaults in the constructor, and the whole object serializes under the XML namespace given on
 * the root attribute.
 */
using System.Xml.Serialization;

namespace RalsaRo.CAN.Data
{
    [XmlRoot(Namespace = "http://www.welvelia.com/ralsaro")]
    public class RalsaRoCANControllerConfiguration : J1939CANControllerConfiguration
    {
        /// <summary>
        /// The parameterless path used by XML deserialization passes false, so the inherited
        /// acceptance filter list starts empty.
        /// </summary>
        public RalsaRoCANControllerConfiguration()
            : this(false)
        {
        }

        public RalsaRoCANControllerConfiguration(bool initialize)
            : base(initialize)
        {
            // The default warning band (-15 to 60) lies inside the shutdown band (-25 to 70), so a
            // rising or falling value crosses a warning limit before it reaches a shutdown limit.
            this.TemperatureShutdownLevelHigh = 70;
            this.TemperatureShutdownLevelLow = -25;
            this.TemperatureWarningLevelHigh = 60;
            this.TemperatureWarningLevelLow = -15;
            this.TemperatureShutdownDelayTime = 10000;
            this.TemperatureShutdownLevelEnabled = true;
            this.RTCCenturyBase = 20;
        }

        #region UDP properties
		
        [XmlElement("TemperatureShutdownLevelHigh")]
        public short TemperatureShutdownLevelHigh { get; set; }

        [XmlElement("TemperatureShutdownLevelLow")]
        public short TemperatureShutdownLevelLow { get; set; }

        [XmlElement("TemperatureWarningLevelHigh")]
        public short TemperatureWarningLevelHigh { get; set; }

        [XmlElement("TemperatureWarningLevelLow")]
        public short TemperatureWarningLevelLow { get; set; }

        [XmlElement("TemperatureShutdownDelayTime")]
        public int TemperatureShutdownDelayTime { get; set; }

        [XmlElement("TemperatureShutdownLevelEnabled")]
        public bool TemperatureShutdownLevelEnabled { get; set; }
        
        [XmlElement("RTCCenturyBase")]
        public short RTCCenturyBase { get; set; }
        #endregion
    }
}
