/*
 * Names each of the 16 bits of a 16-bit word as a flags enum, so masks are built with | and tested
 * with &. Each base member, from None to BitF, serializes for both data-contract and XML
 * serialization as its decimal value written as a string. The other members give channel, trigger,
 * line and set names to the same bits and have no serialization name.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Flags lets bits be combined: Bit0 | Bit3 gives 9 (0x0009), a value that no single member
    /// has.
    /// </summary>
    [Flags]
    [DataContract(Name = "WordBitMask")]
    [XmlRoot("WordBitMask")]
    public enum WordBitMask
    {
        /// <summary>
        /// None is the empty mask. Because it has no bits, HasFlag(None) is true for any value.
        /// </summary>
        [Description("None")]
        [EnumMember(Value = "0")]
        [XmlEnum("0")]
        None = 0x0000,
        [Description("Bit 0")]
        [EnumMember(Value = "1")]
        [XmlEnum("1")]
        Bit0 = 0x0001,
        [Description("Bit 1")]
        [EnumMember(Value = "2")]
        [XmlEnum("2")]
        Bit1 = 0x0002,
        [Description("Bit 2")]
        [EnumMember(Value = "4")]
        [XmlEnum("4")]
        Bit2 = 0x0004,
        [Description("Bit 3")]
        [EnumMember(Value = "8")]
        [XmlEnum("8")]
        Bit3 = 0x0008,
        [Description("Bit 4")]
        [EnumMember(Value = "16")]
        [XmlEnum("16")]
        Bit4 = 0x0010,
        [Description("Bit 5")]
        [EnumMember(Value = "32")]
        [XmlEnum("32")]
        Bit5 = 0x0020,
        [Description("Bit 6")]
        [EnumMember(Value = "64")]
        [XmlEnum("64")]
        Bit6 = 0x0040,
        [Description("Bit 7")]
        [EnumMember(Value = "128")]
        [XmlEnum("128")]
        Bit7 = 0x0080,
        [Description("Bit 8")]
        [EnumMember(Value = "256")]
        [XmlEnum("256")]
        Bit8 = 0x0100,
        [Description("Bit 9")]
        [EnumMember(Value = "512")]
        [XmlEnum("512")]
        Bit9 = 0x0200,
        /// <summary>
        /// From bit 10 on, the names use the hex digits A to F, but the descriptions count in
        /// decimal, so BitA is described as Bit 10.
        /// </summary>
        [Description("Bit 10")]
        [EnumMember(Value = "1024")]
        [XmlEnum("1024")]
        BitA = 0x0400,
        [Description("Bit 11")]
        [EnumMember(Value = "2048")]
        [XmlEnum("2048")]
        BitB = 0x0800,
        [Description("Bit 12")]
        [EnumMember(Value = "4096")]
        [XmlEnum("4096")]
        BitC = 0x1000,
        [Description("Bit 13")]
        [EnumMember(Value = "8192")]
        [XmlEnum("8192")]
        BitD = 0x2000,
        [Description("Bit 14")]
        [EnumMember(Value = "16384")]
        [XmlEnum("16384")]
        BitE = 0x4000,
        /// <summary>
        /// BitF, 0x8000, is the top bit of the word. A mask of all 16 bits is 65535, which is
        /// positive in the underlying int.
        /// </summary>
        [Description("Bit 15")]
        [EnumMember(Value = "32768")]
        [XmlEnum("32768")]
        BitF = 0x8000,
        // Names callers use for the bits of numbered channels (channel 1 is Bit0).
        [Description("Bit 1")]
        Channel2 = Bit1,
        [Description("Bit 2")]
        Channel3 = Bit2,
        // Lines of the test equipment's digital input and output.
        [Description("Bit 0")]
        Trigger0 = Bit0,
        [Description("Bit 1")]
        Trigger1 = Bit1,
        [Description("Bit 2")]
        Trigger2 = Bit2,
        [Description("Bit 3")]
        StartSpec = Bit3,
        /// <summary>
        /// DutClock to InputBit04 reuse Bit0 to Bit4, the same values as Trigger0 to StartSpec.
        /// Converting a value back to a name, as ToString does, may return either alias.
        /// </summary>
        [Description("Bit 0")]
        DutClock = Bit0,
        [Description("Bit 1")]
        ReferClock = Bit1,
        [Description("Bit 2")]
        LedDarkChip = Bit2,
        [Description("Bit 3")]
        LedDarkMcu = Bit3,
        [Description("Bit 4")]
        InputBit04 = Bit4,
        // Names the digital input trigger uses for the bits.
        [Description("Bit 0")]
        Set0 = Bit0,
        [Description("Bit 1")]
        Set1 = Bit1,
        [Description("Bit 2")]
        Set2 = Bit2,
        [Description("Bit 3")]
        Set3 = Bit3,
        [Description("Bit 4")]
        Set4 = Bit4,
        [Description("Bit 5")]
        Set5 = Bit5,
        [Description("Bit 6")]
        Set6 = Bit6,
        [Description("Bit 7")]
        Set7 = Bit7,
    }
}
