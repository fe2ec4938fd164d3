/*
 * Selects whether load results are mapped by actual or nominal values, each member carrying
 * description, short-name and help resource keys.
 */
using System.ComponentModel;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Product
{
	/// <summary>
	/// Defines how load results are mapped.
	/// </summary>
	public enum LoadResultMappingMode
	{
		/// <summary>
		/// Actual is zero, so an unset value means Actual.
		/// </summary>
		[Description("LoadResultMappingMode_Actual")]
		[ShortName("LoadResultMappingMode_Actual_Short")]
		[Help("LoadResultMappingMode_Actual_Help")]
		Actual = 0,

		[Description("LoadResultMappingMode_Nominal")]
		[ShortName("LoadResultMappingMode_Nominal_Short")]
		[Help("LoadResultMappingMode_Nominal_Help")]
		Nominal = 1,
	}
}
