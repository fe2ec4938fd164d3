using System;

namespace CALREFEN.Math.Color.Algorithms
{
	/// <summary>
	/// Din99 color Algorithm.
	/// </summary>
	public static class Din99Algorithm
	{
		/// <summary>
		/// Calculates for a given CIELab color space <see cref="double"/>-values <paramref name="L"/>, <paramref name="a"/>, <paramref name="b"/>
		/// its Din99 values.
		/// <para>
		/// DIN 6176:2001-09 is the standard for the DIN99 color space.
		/// See: http://www.en-din.org/home/lang/en/page/1761
		/// </para>
		/// </summary>
		/// <param name="L">CIELab lightness <i>L</i><sup>*</sup> (0, 100)</param>
		/// <param name="a">COELab hue-chroma-coordinate <i>a</i><sup>*</sup> (-82, +100)</param>
		/// <param name="b">COELab hue-chroma-coordinate <i>b</i><sup>*</sup> (-82, +100)</param>
		/// <param name="L99">DIN99 lightness <i>L</i> ∈ [0;1]</param>
		/// <param name="a99">DIN99 hue-chroma coordinate <i>a</i> ∈ [0;1]</param>
		/// <param name="b99">DIN99 hue-chroma coordinate <i>b</i> ∈ [0;1]</param>
		/// <param name="C99">DIN99 chroma <i>C</i></param>
		/// <param name="h99">DIN99 color hue angle <i>h</i></param>
		public static void Calculate(double L, double a, double b, out double L99, out double a99, out double b99, out double C99, out double h99)
		{
			//CIELab -> DIN99 adn DIN99 -> DIN99C -> %-Difference
			//https://hal.archives-ouvertes.fr/hal-00422593/document

			//Calculate DIN99 L value
			//https://en.wikipedia.org/wiki/DIN99_color_space#Used_conventions_and_formulae
			
			L99 = 105.51 * System.Math.Log(1.0 + 0.0158 * L); //natural logarithm (base: e = 2.718281828459045)

			// The a/b plane is rotated by 16 degrees before compressing.
			double angle = 16.0 * System.Math.PI / 180.0;
			double sine = System.Math.Sin(angle);
			double cosine = System.Math.Cos(angle);

			//Calculate a99 and b99
			double aE, bE;
			aE = a * cosine + b * sine;
			// After rotation, the b axis is scaled by 0.7.
			bE = -0.7 * a * sine + 0.7 * b * cosine; //this strange formula (see source) results the "0.7" multipliers.

			// Logarithmic chroma compression, e.g. a rotated chroma of 0 gives C99=0.
			C99 = System.Math.Log(1.0 + 0.045 * System.Math.Sqrt(System.Math.Pow(aE, 2.0) + System.Math.Pow(bE, 2.0))) / 0.045;

			double G99 = 0.0;
			// These checks are not else-linked; each quadrant case sets G99, and the final
			// zero/zero check forces 0.
			if (aE > 0 && bE >= 0)
			{
				G99 = System.Math.Atan(bE / aE);
			}
			if (aE == 0 && bE > 0)
			{
				G99 = System.Math.PI / 2.0;
			}
			if (aE < 0)
			{
				G99 = System.Math.PI + System.Math.Atan(bE / aE);
			}
			if (aE == 0 && bE < 0)
			{
				G99 = 3.0 * System.Math.PI / 2.0;
			}
			// aE>0, bE=0 also matches the first branch; both give 0 or 2pi, which point in the
			// same direction for a99 and b99.
			if (aE > 0 && bE <= 0)
			{
				G99 = 2.0 * System.Math.PI + System.Math.Atan(bE / aE);
			}
			if (aE == 0 && bE == 0)
			{
				G99 = 0.0;
			}
			
			//calculate final DIN99d a99 and b99 values
			a99 = C99 * System.Math.Cos(G99);
			// h99 lies in [0, 360]; it may be exactly 360 when aE > 0 and bE = 0.
			h99 = G99 * 180.0 / System.Math.PI;
			b99 = C99 * System.Math.Sin(G99); //h99 = G99 (rad), h = G99* 180 / PI (degrees)			
		}
	}
}
