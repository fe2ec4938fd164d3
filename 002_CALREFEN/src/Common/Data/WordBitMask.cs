/*
 * Flags enum naming each of the sixteen bits of a 16-bit word, so a mask is built with bitwise OR
 * and tested with AND. Each member carries a display Description, and data-contract and XML
 * serialization both write the member's decimal value as text, not its name.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Enumeration of bits of a <see cref="Word"/> as bit mask.
    /// </summary>
    /// <seealso cref="Word.BitMask"/>
    [Flags]
    [DataContract(Name = "WordBitMask")]
    [XmlRootAttribute("WordBitMask")]
    public enum WordBitMask
    {
		/// <summary>
		/// Zero is the empty mask: HasFlag(None) is true for every value, so test for it with
		/// equality.
		/// </summary>
		[Description("None")]
        [EnumMember(Value = "0")]
        [XmlEnum("0")]
        None,

		[Description("Bit 0")]
        [EnumMember(Value = "1")]
        [XmlEnum("1")]
        Bit0 = (1 << 0),

		[Description("Bit 1")]
        [EnumMember(Value = "2")]
        [XmlEnum("2")]
        Bit1 = (1 << 1),

		[Description("Bit 2")]
        [EnumMember(Value = "4")]
        [XmlEnum("4")]
        Bit2 = (1 << 2),

		[Description("Bit 3")]
        [EnumMember(Value = "8")]
        [XmlEnum("8")]
        Bit3 = (1 << 3),

		[Description("Bit 4")]
        [EnumMember(Value = "16")]
        [XmlEnum("16")]
        Bit4 = (1 << 4),

		[Description("Bit 5")]
        [EnumMember(Value = "32")]
        [XmlEnum("32")]
        Bit5 = (1 << 5),

		[Description("Bit 6")]
        [EnumMember(Value = "64")]
        [XmlEnum("64")]
        Bit6 = (1 << 6),

		[Description("Bit 7")]
        [EnumMember(Value = "128")]
        [XmlEnum("128")]
        Bit7 = (1 << 7),

		[Description("Bit 8")]
        [EnumMember(Value = "256")]
        [XmlEnum("256")]
        Bit8 = (1 << 8),

		[Description("Bit 9")]
        [EnumMember(Value = "512")]
        [XmlEnum("512")]
        Bit9 = (1 << 9),

		/// <summary>
		/// Bits 10 to 15 take hex-digit suffixes A to F, while their descriptions keep decimal bit
		/// numbers.
		/// </summary>
		[Description("Bit 10")]
        [EnumMember(Value = "1024")]
        [XmlEnum("1024")]
        BitA = (1 << 10),

		[Description("Bit 11")]
        [EnumMember(Value = "2048")]
        [XmlEnum("2048")]
        BitB = (1 << 11),

		[Description("Bit 12")]
        [EnumMember(Value = "4096")]
        [XmlEnum("4096")]
        BitC = (1 << 12),

		[Description("Bit 13")]
        [EnumMember(Value = "8192")]
        [XmlEnum("8192")]
        BitD = (1 << 13),

		[Description("Bit 14")]
        [EnumMember(Value = "16384")]
        [XmlEnum("16384")]
        BitE = (1 << 14),

		/// <summary>
		/// The top bit; OR-ing all sixteen members gives 65535, which still fits an unsigned 16-bit
		/// word.
		/// </summary>
		[Description("Bit 15")]
        [EnumMember(Value = "32768")]
        [XmlEnum("32768")]
        BitF = (1 << 15)
    }
}
