using System;

namespace CALREFEN.Math.Color.Algorithms
{
	/// <summary>
	/// CIELuv Algorithm
	/// </summary>
	public static class CIELuvAlgorithm
	{
		/// <summary>
		/// Calculates for the whitepoint normalized values <paramref name="X"/>, <paramref name="Y"/>, <paramref name="Z"/>
		/// the <paramref name="L"/>, <paramref name="u"/>, <paramref name="v"/> values
		/// </summary>
		/// <param name="X">CIE XYZ X value normalized by the whitepoint (perfect reflecting standard white in lab)</param>
		/// <param name="Y">CIE XYZ Y value normalized by the whitepoint (perfect reflecting standard white in lab)</param>
		/// <param name="Z">CIE XYZ Z value normalized by the whitepoint (perfect reflecting standard white in lab)</param>
		/// <param name="Un">CIE Luv u<sup>∗</sup> value of the whitepoint normalized (perfect reflecting standard white in lab)</param>
		/// <param name="Vn">CIE Luv v<sup>∗</sup> value of the whitepoint normalized (perfect reflecting standard white in lab)</param>
		/// <param name="L">CIE LUV ‚L<sup>∗</sup>u<sup>∗</sup>v<sup>∗</sup> L luminance</param>
		/// <param name="u">CIE LUV ‚L<sup>∗</sup>u<sup>∗</sup>v<sup>∗</sup> u</param>
		/// <param name="v">CIE LUV ‚L<sup>∗</sup>u<sup>∗</sup>v<sup>∗</sup> v</param>
		/// <param name="ustar">CIE LUV ‚L<sup>∗</sup>u<sup>∗</sup>v<sup>∗</sup> u<sup>∗</sup></param>
		/// <param name="vstar">CIE LUV ‚L<sup>∗</sup>u<sup>∗</sup>v<sup>∗</sup> <i>v</i><sup>∗</sup></param>
		/// <remarks>
		/// CIE: http://www.cie.co.at/publ/abst/15-2-86.html
		/// <para>
		/// CIELuv and CIELab are fine perceptual uniformity improvements of the XYZ color space.
		/// Recommended practices for stating colorimetric data
		/// Recommended practices for calculating and specifying color differences
		/// Appendices - Survey of recades color-difference calculation methods
		/// </para>
		/// </remarks>
		public static void Calculate(double X, double Y, double Z, double Un, double Vn, out double L, out double u, out double v, out double ustar, out double vstar)
		{
			// Y is taken on a 0 to 100 scale; L is derived from Y/100, not from Y/Yn.
			double temp = Y / 100.0;
			// 0.008856 and 903.3 are rounded forms of the thresholds used in CalcTemp, so results
			// near the threshold can differ slightly from the Lab path.
			if (temp < 0.008856)
			{
				L = temp * 903.3;
			}
			else
			{
				L = System.Math.Pow(temp, 1.0 / 3.0) * 116.0 - 16.0;
			}
			// Shared denominator X + 15Y + 3Z for the u and v chromaticities.
			temp = X + Y * 15.0 + Z * 3.0;

			// An all-zero XYZ (black) would divide by zero, so every output is set to 0 instead.
			if (temp != 0)
			{
				u = X * 4.0 / temp;
				v = Y * 9.0 / temp;
				// u* and v* scale the chromaticity offset from the white point by 13 L, so they
				// shrink to 0 as L approaches 0.
				ustar = (u - Un) * L * 13.0;
				vstar = (v - Vn) * L * 13.0;
			}
			else
			{
				u = v = 0.0;
				ustar = vstar = 0.0;
			}
		}
	}
}
