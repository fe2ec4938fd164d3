/*
 * Enum of the wavelength ranges offered for color calculations; each member's Description holds
 * its range in nm, and serialization uses the integer value.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Math.Color.Constants
{
	/// <summary>
	/// Defines the wavelength ranges for color calculations
	/// </summary>
	[DataContract(Name = "ColorRange"), XmlRoot("ColorRange")]
	public enum ColorRange
	{
		/// <summary>
		/// Value 0 and therefore the default: the full 380 to 780 nm range.
		/// </summary>
		[Description("380-780 nm"), XmlEnum("0"), EnumMember(Value = "0")]
		Lambda380to780 = 0,

		[Description("400-780 nm"), XmlEnum("1"), EnumMember(Value = "1")]
		Lambda400to780 = 1,

		[Description("400-700 nm"), XmlEnum("2"), EnumMember(Value = "2")]
		Lambda400to700 = 2,

		[Description("380-720 nm"), XmlEnum("3"), EnumMember(Value = "3")]
		Lambda380to720 = 3,
	}
}
