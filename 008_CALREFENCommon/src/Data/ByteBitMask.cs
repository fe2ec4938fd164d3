/*
 * Flags over the eight bits of one byte. Each member is one bit, and its serialized text in data
 * contracts and XML is its decimal value; for example, Bit4 is "16".
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Common.Data
{
  [Flags]
  [ReflectionKnownType(ReflectionScope.Setting)]
  public enum ByteBitMask
  {
    [EnumMember(Value = "0")]
    [XmlEnum("0")]
    [Description("None")]
    None = 0x00,

    [EnumMember(Value = "1")]
    [XmlEnum("1")]
    [Description("Bit 0")]
    Bit0 = 0x01,

    [EnumMember(Value = "2")]
    [XmlEnum("2")]
    [Description("Bit 1")]
    Bit1 = 0x02,

    [EnumMember(Value = "4")]
    [XmlEnum("4")]
    [Description("Bit 2")]
    Bit2 = 0x04,

    [EnumMember(Value = "8")]
    [XmlEnum("8")]
    [Description("Bit 3")]
    Bit3 = 0x08,

    [EnumMember(Value = "16")]
    [XmlEnum("16")]
    [Description("Bit 4")]
    Bit4 = 0x10,

    [EnumMember(Value = "32")]
    [XmlEnum("32")]
    [Description("Bit 5")]
    Bit5 = 0x20,

    [EnumMember(Value = "64")]
    [XmlEnum("64")]
    [Description("Bit 6")]
    Bit6 = 0x40,

    [EnumMember(Value = "128")]
    [XmlEnum("128")]
    [Description("Bit 7")]
    Bit7 = 0x80,
    // Names callers use for the mask of all eight bits.
    AllBitsSet = 0xFF,
    /// <summary>
    /// AllBitsSet and Mask0_7 are 0xFF, the OR of Bit0 through Bit7 (1+2+4+...+128 = 255); unlike
    /// the single bits, they carry no EnumMember or XmlEnum text.
    /// </summary>
    Mask0_7 = AllBitsSet
  }
}
