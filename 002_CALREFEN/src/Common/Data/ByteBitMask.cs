using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Flags that encapsulate 8 bits of a byte to represent bits to be switched on/off with a single bitmask byte
    /// </summary>
    [Flags]
    public enum ByteBitMask
    {
        /// <summary>
        /// No bits toggled
        ///</summary>
        [Description("None")]
        [EnumMember(Value = "0")]
        [XmlEnum("0")]
        None = 0,

        /// <summary>
        /// Only LSB (least significant bit) toggled
        /// </summary>
        [Description("Bit 0")]
        [EnumMember(Value = "1")]
        [XmlEnum("1")]
        Bit0 = 1,
        /// <summary>
        /// Only second toggled
        /// </summary>
        [Description("Bit 1")]
        [EnumMember(Value = "2")]
        [XmlEnum("2")]
        Bit1 = 2,
        /// <summary>
        /// Only third toggled
        /// </summary>
        [Description("Bit 2")]
        [EnumMember(Value = "4")]
        [XmlEnum("4")]
        Bit2 = 4,
        /// <summary>
        /// Only fourth toggled
        /// </summary>
        [Description("Bit 3")]
        [EnumMember(Value = "8")]
        [XmlEnum("8")]
        Bit3 = 8,
        /// <summary>
        /// Only fifth toggled
        /// </summary>
        [Description("Bit 4")]
        [EnumMember(Value = "16")]
        [XmlEnum("16")]
        Bit4 = 16,
        /// <summary>
        /// Only sixth toggled
        /// </summary>
        [Description("Bit 5")]
        [EnumMember(Value = "32")]
        [XmlEnum("32")]
        Bit5 = 32,
        /// <summary>
        /// Only seventh toggled
        /// </summary>
        [Description("Bit 6")]
        [EnumMember(Value = "64")]
        [XmlEnum("64")]
        Bit6 = 64,
        /// <summary>
        /// Only eighth toggled
        /// </summary>
        [Description("Bit 7")]
        [EnumMember(Value = "128")]
        [XmlEnum("128")]
        Bit7 = 128,
    }
}
