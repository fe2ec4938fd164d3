/*
 * Enum of standard illuminants for color calculation, serialized by XML and data contract as the
 * integer value; Description holds a resource key for each illuminant.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Math.Color.Constants
{
	/// <summary>
	/// Defines the possible standard illuminants
	/// </summary>
	[DataContract(Name = "Normlight"), XmlRoot("Normlight")]
	public enum Normlight
	{
		[Description("Normlight_A"), XmlEnum("0"), EnumMember(Value = "0")]
		A = 0,

		/// <summary>
		/// Values skip 1, so C is 2 and the D series runs from 3 to 6; a stored 1 matches no
		/// member.
		/// </summary>
		[Description("Normlight_C"), XmlEnum("2"), EnumMember(Value = "2")]
		C = 2,

		[Description("Normlight_D50"), XmlEnum("3"), EnumMember(Value = "3")]
		D50 = 3,

		[Description("Normlight_D55"), XmlEnum("4"), EnumMember(Value = "4")]
		D55 = 4,

		[Description("Normlight_D65"), XmlEnum("5"), EnumMember(Value = "5")]
		D65 = 5,

		[Description("Normlight_D75"), XmlEnum("6"), EnumMember(Value = "6")]
		D75 = 6,
	}
}
