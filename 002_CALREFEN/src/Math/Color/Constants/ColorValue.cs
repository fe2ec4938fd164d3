/*
 * Enum of the color values a color calculation can output, grouped by Category into tristimulus,
 * CIE L*a*b*, LCh and Hunter Lab sets, with Description holding the short symbol shown for each.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Math.Color.Constants
{
	/// <summary>
	/// Defines the possible color values
	/// </summary>
	[DataContract(Name = "ColorValue"), XmlRoot("ColorValue")]
	public enum ColorValue
	{
		/// <summary>
		/// EnumMember has no Value here, so the data contract serializer writes the member name,
		/// unlike the number-based serialization of the other color enums.
		/// </summary>
		[Description("X"), CALREFEN.Common.Category("ColorValue_Category_Tristimulus"), EnumMember]
		X = 0,

		[Description("Y"), CALREFEN.Common.Category("ColorValue_Category_Tristimulus"), EnumMember]
		Y = 1,

		[Description("Z"), CALREFEN.Common.Category("ColorValue_Category_Tristimulus"), EnumMember]
		Z = 2,

		/// <summary>
		/// Values come in blocks of ten per group (0, 20, 30, 40), so the group can be read from
		/// the value divided by ten; for example, 31 / 10 = 3 gives LCh and 42 / 10 = 4 gives
		/// Hunter Lab.
		/// </summary>
		[Description("L*"), CALREFEN.Common.Category("ColorValue_Category_CIE 1976 L*a*b*"), EnumMember]
		CIE_Lab_L_star = 20,

		[Description("a*"), CALREFEN.Common.Category("ColorValue_Category_CIE 1976 L*a*b*"), EnumMember]
		CIE_Lab_a_star = 21,

		[Description("b*"), CALREFEN.Common.Category("ColorValue_Category_CIE 1976 L*a*b*"), EnumMember]
		CIE_Lab_b_star = 22,

		[Description("x"), CALREFEN.Common.Category("ColorValue_Category_CIE 1976 L*a*b*"), EnumMember]
		x = 23,

		[Description("y"), CALREFEN.Common.Category("ColorValue_Category_CIE 1976 L*a*b*"), EnumMember]
		y = 24,

		[Description("L*"), CALREFEN.Common.Category("ColorValue_Category_CIE 1976 LCh"), EnumMember]
		CIE_LCh_L_star = 30,

		[Description("C"), CALREFEN.Common.Category("ColorValue_Category_CIE 1976 LCh"), EnumMember]
		CIE_LCh_C_star = 31,

		[Description("h"), CALREFEN.Common.Category("ColorValue_Category_CIE 1976 LCh"), EnumMember]
		CIE_LCh_h_star = 32,

		[Description("L"), CALREFEN.Common.Category("ColorValue_Category_Hunter Lab"), EnumMember]
		Hunter_Lab_L = 40,

		[Description("a"), CALREFEN.Common.Category("ColorValue_Category_Hunter Lab"), EnumMember]
		Hunter_Lab_a = 41,

		[Description("b"), CALREFEN.Common.Category("ColorValue_Category_Hunter Lab"), EnumMember]
		Hunter_Lab_b = 42,
	}
}
