using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Math.Color.Constants
{
	/// <summary>
	/// Defines the possible color difference calculations
	/// </summary>
	[DataContract(Name = "ColorDifferenceValue"), XmlRoot("ColorDifferenceValue")]
	public enum ColorDifferenceValue
	{
		/// <summary>
		/// CIELab delta E (DE)
		/// </summary>
		[Description("ColorDifferenceValue_Delta_E_CIE_Lab"), XmlEnum("0"), EnumMember(Value = "0")]
		Delta_E_CIE_Lab = 0,

		/// <summary>
		/// Hunter Lab Delta E
		/// </summary>
		[Description("ColorDifferenceValue_Delta_E_Hunter_Lab"), XmlEnum("1"), EnumMember(Value = "1")]
		Delta_E_Hunter_Lab = 1,

		/// <summary>
		/// Cie94 delta E
		/// </summary>
		[Description("ColorDifferenceValue_Delta_E_CIE94"), XmlEnum("2"), EnumMember(Value = "2")]
		Delta_E_CIE94 = 2,

		/// <summary>
		/// CMC delta E
		/// </summary>
		[Description("ColorDifferenceValue_Delta_E_CMC"), XmlEnum("3"), EnumMember(Value = "3")]
		Delta_E_CMC = 3,
	}
}
