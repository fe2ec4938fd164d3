using System;

namespace CALREFEN.Math.Color.Algorithms
{
	/// <summary>
	/// CIEaCbS Algorithm
	/// <para>Calculates for a given color in CIELuv space its relative chroma (Cab) and its saturation (S).</para>
	/// </summary>
	/// <remarks>
	/// <para>calculations are described in Kenji Nishifuji's Phd Thesis.</para>
	/// <para>AddCite: Kenji Nishifuji, Color-Sensing Technique for High-speed and High-Precision Identification of Printed Out Paper Ph. D. Thesis Physics Dpt., Kobe Univ., Nov.1996.</para>
	/// </remarks>
	public static class CIECShAlgorithm
	{
		/// <summary>
		/// Calculates for a given CIELuv color space <see cref="double"/>-values <paramref name="L"/>, <paramref name="u"/>, <paramref name="v"/>
		/// its relative chroma <paramref name="C"/>, its saturation <paramref name="S"/> and its hue angle <paramref name="h"/>.
		/// </summary>
		/// <param name="L">CIELuv Luminance L<sup>∗</sup><sub>u</sub></param>
		/// <param name="u">CIELuv <i>u</i><sup>∗</sup></param>
		/// <param name="v">CIELuv <i>v</i><sup>∗</sup></param>
		/// <param name="C">CIECab Relative Chroma C<sub>ab</sub></param>
		/// <param name="S">CIECIECShab Saturation S</param>
		/// <param name="h">CIELab Hue-Angle <i>h</i><sub>ab</sub> in degrees - <i>h</i> in [0; 360]</param>
		public static void Calculate(double L, double u, double v, out double C, out double S, out double h)
		{
			// Chroma is the length of the (u, v) vector, e.g. u=3, v=4 gives C=5.
			C = System.Math.Sqrt(u * u + v * v);
			// No guard for L == 0: a positive chroma then gives infinity and zero chroma gives
			// NaN.
			S = C / L;                                // Saturation =       Relative Chroma / Relative Luminance

			//calculate hue angle "h"
			if (System.Math.Abs(u) < 0.005 && System.Math.Abs(v) < 0.005)
			{
				// Near-neutral colours (both components under 0.005) get hue 0 instead of a noisy
				// angle from tiny values.
				h = 0.0;
			}
			else
			{
				// Atan(v/u) cannot be used when u is zero, so the vertical axis is set directly to
				// +90 or -90 degrees.
				if (u == 0)
				{
					if (v >= 0) { h = System.Math.PI / 2.0; }
					else { h = -System.Math.PI / 2.0; }
				}
				else
				{
					h = System.Math.Atan(v / u);              //h is in [-pi/2; +pi/2]
				}

				// Atan only covers two quadrants; adding pi for negative u and 2pi for the fourth
				// quadrant maps every angle into [0, 2pi).
				if (u < 0)
				{
					//adjust to [pi, 3pi/2[
					h = h + System.Math.PI;       //h is in [pi/2; 3pi/2]
				}
				else if (v < 0)
				{
					//adjust to [3pi/2, 2pi[
					h = h + 2.0 * System.Math.PI;       //h is in [3pi/2; 2pi[
				}
				h = h / System.Math.PI * 180.0;          //toDegree: h is in [0; 360]
			}
		}
	}
}
