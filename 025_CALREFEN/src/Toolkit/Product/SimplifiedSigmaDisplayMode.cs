using System.ComponentModel;

namespace CALREFEN.Toolkit.Product
{
	/// <summary>
	/// Defines how a simplified sigma band is displayed.
	/// </summary>
	public enum SimplifiedSigmaDisplayMode
	{
		/// <summary>
		/// The stored value is not the multiplier: Band6X is stored as 4, not 6, so code must not
		/// use the value as a factor.
		/// </summary>
		[Description("SimplifiedSigmaDisplayMode_None")]
		None = 0,

		[Description("SimplifiedSigmaDisplayMode_Band1X")]
		Band1X = 1,

		[Description("SimplifiedSigmaDisplayMode_Band2X")]
		Band2X = 2,

		[Description("SimplifiedSigmaDisplayMode_Band3X")]
		Band3X = 3,

		[Description("SimplifiedSigmaDisplayMode_Band6X")]
		Band6X = 4,
	}
}
