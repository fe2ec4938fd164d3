using System;

namespace CALREFEN.Math.Color.Constants
{
	/// <summary>
	/// Holds color range extensions.
	/// </summary>
	public static class ColorRangeExtensions
	{
		/// <summary>
		/// Converts <see cref="ColorRange"/> to settings needed for spectrum interpolation.
		/// </summary>
		/// <param name="colorRange"></param>
		/// <returns></returns>
		public static double[] ToInterpolationSettings(this ColorRange colorRange)
		{
			// Each setting is { start nm, end nm, step nm }; every range uses a 5 nm step, so 380
			// to 720 gives 69 sample points.
			if (colorRange == ColorRange.Lambda380to720)
			{
				return new double[] { 380.0, 720.0, 5.0 };
			}
			else if (colorRange == ColorRange.Lambda380to780)
			{
				return new double[] { 380.0, 780.0, 5.0 };
			}
			else if (colorRange == ColorRange.Lambda400to700)
			{
				return new double[] { 400.0, 700.0, 5.0 };
			}
			else if (colorRange == ColorRange.Lambda400to780)
			{
				return new double[] { 400.0, 780.0, 5.0 };
			}
			else
			{
				// Any ColorRange member not listed above ends here, so adding a member needs a
				// branch added too.
				throw new NotSupportedException($"Color Range {colorRange} not supported at the moment");
			}
		}
	}
}
