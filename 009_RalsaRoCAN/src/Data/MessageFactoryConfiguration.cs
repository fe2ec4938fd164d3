/*
 * Default addressing values and fixed eight-byte payloads for the message factory, each held as a
 * HexByteArray so that it serializes as a hex string. Literals that fit in a byte take the byte
 * constructor and become one-byte arrays. Larger PGN values take the uint constructor and are
 * stored as four bytes in machine order, to be read back through the implicit uint conversion. The
 * eight-byte payloads are stored exactly as listed.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace RalsaRo.CAN.Data
{
    [DataContract(Name = "MessageFactoryConfiguration")]
    public class MessageFactoryConfiguration
    {
        public MessageFactoryConfiguration()
        {
            // 0xAF fits in a byte, so overload resolution picks the byte constructor over the uint
            // one, and the value is stored as "af".
            DefaultMessageSourceAddress = new HexByteArray(0xAF);
            DefaultMessagePriority = new HexByteArray(0x18);
            // 0xEFB0 does not fit in a byte, so it goes through the uint constructor and, on a
            // little-endian host, is stored as "b0ef0000".
            DefaultMessagePGN = new HexByteArray(0xEFB0);
            AddressClaimResponsePGN = new HexByteArray(0xEEFF);
            AddressClaimRequestPGN = new HexByteArray(0xEAFF);
            DM13RequestPGN = new HexByteArray(0xDFFF);
            TLARequestPGN = new HexByteArray(0xEA00);
            DateTimeMessagePGN = new HexByteArray(0xFEE6);
            GreenStarDateTimeRequestMessagePGN = new HexByteArray(0xEA26);
            GpsInformationMessagePgn = new HexByteArray(0xFEF3);
            MeterRateMessagePgn = new HexByteArray(0xEF00);
            ControllerMessagePGN = new HexByteArray(0xEFAF);
            TLAResponsePGN = new HexByteArray(0xFF09);

            #region Data

            TLAResponseData = new HexByteArray(new byte[] { 0x4E, 0x49, 0x52, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF });
            GreenStarDateTimeRequestMessageData = new HexByteArray(new byte[] {0xE6, 0xFE, 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF}); // message data from GreenStar
            AddressClaimRequestData = new HexByteArray(new byte[] {0x00, 0xEE, 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF});
			TLARequestData = new HexByteArray(new byte[]{0x09, 0xFF, 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF});
            // Both source addresses are byte-sized literals, so like DefaultMessageSourceAddress
            // they are stored as one-byte arrays.
            StarFireMessageSourceAddress = new HexByteArray(0x1C);
            GreenStarMessageSourceAddress = new HexByteArray(0x26);

            #endregion
        }
        #region UDP properties
        [XmlElement("DefaultMessageSourceAddress")]
        public HexByteArray DefaultMessageSourceAddress { get; set; }

        [XmlElement("DefaultMessagePriority")]
        public HexByteArray DefaultMessagePriority { get; set; }

        [XmlElement("DefaultMessagePGN")]
        public HexByteArray DefaultMessagePGN { get; set; }

        [XmlElement("AddressClaimResponsePGN")]
        public HexByteArray AddressClaimResponsePGN { get; set; }

        [XmlElement("AddressClaimRequestPGN")]
        public HexByteArray AddressClaimRequestPGN { get; set; }

        [XmlElement("DM13RequestPGN")]
        public HexByteArray DM13RequestPGN { get; set; }

        [XmlElement("TLARequestPGN")]
        public HexByteArray TLARequestPGN { get; set; }

        [XmlElement("TLARequestData")]
        public HexByteArray TLARequestData { get; set; }

        [XmlElement("DateTimeMessagePGN")]
        public HexByteArray DateTimeMessagePGN { get; set; }

        [XmlElement("GreenStarDateTimeRequestMessagePGN")]
        public HexByteArray GreenStarDateTimeRequestMessagePGN { get; set; }

        [XmlElement("GpsInformationMessagePgn")]
        public HexByteArray GpsInformationMessagePgn { get; set; }

        [XmlElement("MeterRateMessagePgn")]
        public HexByteArray MeterRateMessagePgn { get; set; }

        [XmlElement("ControllerMessagePGN")]
        public HexByteArray ControllerMessagePGN { get; set; }

        [XmlElement("TLAResponsePGN")]
        public HexByteArray TLAResponsePGN { get; set; }

        [XmlElement("TLAResponseData")]
        public HexByteArray TLAResponseData { get; set; }

        [XmlElement("GreenStarDateTimeRequestMessageData")]
        public HexByteArray GreenStarDateTimeRequestMessageData { get; set; }

        [XmlElement("AddressClaimRequestData")]
        public HexByteArray AddressClaimRequestData { get; set; }

        [XmlElement("StarFireMessageSourceAddress")]
        public HexByteArray StarFireMessageSourceAddress { get; set; }

        [XmlElement("GreenStarMessageSourceAddress")]
        public HexByteArray GreenStarMessageSourceAddress { get; set; }

        #endregion
    }
}
