/*
 * XML-serializable settings for a J1939 CAN controller: bit rate, single-byte register values, its
 * own identifier and name, acceptance filters and the nested message factory settings. The
 * constructor gives every property a default, so a document that omits a simple element leaves
 * that property at its default after deserialization. Passing true also fills a fixed list of
 * acceptance filters; the parameterless constructor, which XML deserialization uses, leaves that
 * list empty.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace RalsaRo.CAN.Data
{
    public class J1939CANControllerConfiguration
    {
        public J1939CANControllerConfiguration() : this(false)
        {
        }

        public J1939CANControllerConfiguration(bool initialize = false)
        {
            // These defaults apply whether or not initialize is set; only the filter list depends
            // on it.
            Baudrate = 250000;
            ModeRegister = new HexByteArray(0x00);
            ErrorWarningLimitRegister = new HexByteArray(0x60);
            SleepClearRegister = new HexByteArray(0x00);
            WakeUpFlagsRegister = new HexByteArray(0x00);
            // With these defaults the identifier holds the same four bytes as the third acceptance
            // filter added below, but with the last two bytes swapped.
            Identifier = new HexByteArray(new byte[] {0x18, 0xEF, 0xB0, 0xAF});
            AcceptanceFilterMode = new HexByteArray(0x00);
            // Starts empty and is filled only when initialize is true.
            AcceptanceFilters = new Collection<HexByteArray>();
            Name = new HexByteArray(new byte[] {0x00, 0x00, 0x20, 0x04, 0x00, 0xEC, 0x00, 0x20});

            MessageFactoryConfiguration = new MessageFactoryConfiguration();

            if (initialize)
            {
                AcceptanceFilters.Add(new HexByteArray(new byte[] {0x18, 0xEE, 0xFF, 0xB0})); // Address claim request
                AcceptanceFilters.Add(new HexByteArray(new byte[] { 0x18, 0xEA, 0xFF, 0xB0 })); // TLA Request
                AcceptanceFilters.Add(new HexByteArray(new byte[] {0x18, 0xEF, 0xAF, 0xB0})); // DateTime message (destination specific)
                AcceptanceFilters.Add(new HexByteArray(new byte[] { 0x04, 0xEF, 0xAF, 0xB0 })); // MeterRate message  (destination specific)
                AcceptanceFilters.Add(new HexByteArray(new byte[] { 0x18, 0xEA, 0xAF, 0x26 }));
                
                // Each of these fourteen destination bytes adds two filters, 28 entries, on top of
                // the five fixed entries above.
                foreach (var destination in new byte[] {0x26, 0x84, 0x85, 0x86, 0x87, 0x88, 0x89, 0x8A, 0x8B, 0x8C, 0x8D, 0x8E, 0x8F, 0x90})
                {
                    AcceptanceFilters.Add(new HexByteArray(new byte[] {0x18, 0xFE, 0xE6, destination})); // GreenStar DateTime request
                    AcceptanceFilters.Add(new HexByteArray(new byte[] {0x0C, 0xFE, 0xE6, destination})); // GreenStar DateTime request
                }

                // Seven destinations add two filters each, 14 entries, so an initialized list
                // holds 5 + 28 + 14 = 47 filters.
                foreach (var destination in new byte[] {0x1C, 0x9C, 0x9D, 0x9E, 0x9F, 0xA0, 0xA1})
                {
                    AcceptanceFilters.Add(new HexByteArray(new byte[] {0x0C, 0xFE, 0xE6, destination}));
                    AcceptanceFilters.Add(new HexByteArray(new byte[] {0x0C, 0xFE, 0xF3, destination})); // StarFire request component info
                }
            }
        }
		
        #region UDP properties

        [XmlElement("Baudrate")]
        public int Baudrate { get; set; }

        [XmlElement("ModeRegister")]
        public HexByteArray ModeRegister { get; set; }

        [XmlElement("ErrorWarningLimitRegister")]
        public HexByteArray ErrorWarningLimitRegister { get; set; }

        [XmlElement("SleepClearRegister")]
        public HexByteArray SleepClearRegister { get; set; }

        [XmlElement("WakeUpFlagsRegister")]
        public HexByteArray WakeUpFlagsRegister { get; set; }

        [XmlElement("Identifier")]
        public HexByteArray Identifier { get; set; }

        [XmlElement("AcceptanceFilterMode")]
        public HexByteArray AcceptanceFilterMode { get; set; }

        [XmlArray("AcceptanceFilters")]
        [XmlArrayItem("AcceptanceFilter")]
        public Collection<HexByteArray> AcceptanceFilters { get; set; }

        [XmlElement("Name")]
        public HexByteArray Name { get; set; }

        [XmlElement("MessageFactoryConfiguration")]
        public MessageFactoryConfiguration MessageFactoryConfiguration { get; set; }

        #endregion
    }
}
