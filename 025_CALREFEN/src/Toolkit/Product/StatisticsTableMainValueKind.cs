using System.ComponentModel;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Product
{
	/// <summary>
	/// Defines which value is shown as main value in a statistics table.
	/// </summary>
	public enum StatisticsTableMainValueKind
	{
		/// <summary>
		/// None is 2, not 0, so an uninitialized value of this enum defaults to Average.
		/// </summary>
		[Description("StatisticsTableMainValueKind_Average")]
		[ShortName("StatisticsTableMainValueKind_Average_Short")]
		Average = 0,

		[Description("StatisticsTableMainValueKind_Latest")]
		[ShortName("StatisticsTableMainValueKind_Latest_Short")]
		Latest = 1,

		[Description("StatisticsTableMainValueKind_None")]
		[ShortName("StatisticsTableMainValueKind_None_Short")]
		None = 2,
	}
}
