using System;
using CALREFEN.Math.Color.Constants;

namespace CALREFEN.Math.Color.Algorithms
{
	/// <summary>
	/// xy Algorithm
	/// </summary>
	public static class xyAlgorithm
	{
		/// <summary>
		/// Calculates for a given XYZ color space <see cref="double"/> values <paramref name="X"/>, <paramref name="Y"/> and <paramref name="Z"/>
		/// its xy-values (CIE Color Space x-y-diagram).
		/// </summary>
		/// <param name="X">XYZ X value (either tristimulus or standard value)</param>
		/// <param name="Y">XYZ Y value (either tristimulus or standard value)</param>
		/// <param name="Z">XYZ Z value (either tristimulus or standard value)</param>
		/// <param name="x">xy color space x value</param>
		/// <param name="y">xy color space y value</param>
		public static void Calculate(double X, double Y, double Z, out double x, out double y)
		{
			// All-zero XYZ has no chromaticity and throws.
			double sum = X + Y + Z;
			if (sum == 0.0)
			{
				throw new Exception("sum not in range");
			}
			double temp;
			temp = X / sum;
			// Ratios outside [0, 1], possible with negative components, throw instead of
			// returning.
			if (temp >= 0.0 && temp <= 1.0)
			{
				x = temp;
			}
			else
			{
				throw new Exception("(_XValue / sum) not in range");

			}
			temp = Y / sum;
			if (temp >= 0.0 && temp <= 1.0)
			{ 
				y = temp;
			}
			else
			{
				throw new Exception("(_YValue / sum) not in range");
			}
		}
	}
}
