/*
 * Wraps a byte array for XML serialization by storing it only as a lowercase hex string attribute,
 * and rebuilds the bytes from that string on every read of Value. Implicit conversions let
 * configuration code use it directly as bytes, a uint or a single byte.
 */
using System;
using System.Text;
using System.Xml.Serialization;

namespace RalsaRo.CAN.Data
{
    public class HexByteArray
    {
        public HexByteArray() { }

        public HexByteArray(byte[] value)
        {
            this.Value = value;
        }

        public HexByteArray(uint value)
        {
            // BitConverter uses machine byte order, so on a little-endian host 0xEFB0 becomes b0
            // ef 00 00 and is stored as "b0ef0000".
            this.Value = BitConverter.GetBytes(value);
        }
        public HexByteArray(byte value)
        {
            this.Value = new byte[] {value};
        }

        [XmlIgnore]
        public byte[] Value
        {
            get { return StringToByteArray(this.StringValue); }
            private set
            {
                StringValue = ByteArrayToString(value);
            }
        }

        [XmlAttribute("Value")]
        public string StringValue { get; set; }

        public static implicit operator byte[](HexByteArray value)
        {
            return value.Value;
        }

        public static implicit operator uint(HexByteArray value)
        {
            // Reads the first four stored bytes in machine order, so the value needs at least four
            // bytes.
            return BitConverter.ToUInt32(value.Value, 0);
        }

        public static implicit operator byte(HexByteArray value)
        {
            return value.Value[0];
        }

        private static string ByteArrayToString(byte[] ba)
        {
            var hex = new StringBuilder(ba.Length * 2);
            foreach (var b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }
        private static byte[] StringToByteArray(string hex)
        {
            int numberChars = hex.Length;
            var bytes = new byte[numberChars / 2];
            // Each pair of hex digits becomes one byte, e.g. "18ef" gives {0x18, 0xEF};
            // Convert.ToByte with base 16 accepts either letter case.
            for (int i = 0; i < numberChars; i += 2)
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            return bytes;
        }
    }
}
