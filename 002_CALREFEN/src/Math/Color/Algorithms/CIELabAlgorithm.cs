using System;

namespace CALREFEN.Math.Color.Algorithms
{
	/// <summary>
	/// CIELab Algorithm
	/// </summary>
	/// <remarks>
	/// <para>
	/// Doc:
	/// <para>International standard ISO/DIS 7724/1/-2, 1984E.</para>
	/// </para>
	/// <para>
	/// CIE: http://www.cie.co.at/publ/abst/15-2-86.html
	/// <para>
	/// CIELuv and CIELab are fine perceptual uniformity improvements of the XYZ color space.
	/// Recommended practices for stating colorimetric data
	/// Recommended practices for calculating and specifying color differences
	/// Appendices - Survey of recades color-difference calculation methods
	/// </para>
	/// </para>
	/// </remarks>
	public static class CIELabAlgorithm
	{
		/// <summary>
		/// Calculates for the <paramref name="X"/>, <paramref name="Y"/>, <paramref name="Z"/> color space values (normalized by white point)
		/// the <paramref name="L"/>, <paramref name="a"/> and <paramref name="b"/> color space values.
		/// </summary>
		/// <param name="X">CIE XYZ X value normalized by the whitepoint (perfect reflecting standard white in lab)</param>
		/// <param name="Y">CIE XYZ Y value normalized by the whitepoint (perfect reflecting standard white in lab)</param>
		/// <param name="Z">CIE XYZ Z value normalized by the whitepoint (perfect reflecting standard white in lab)</param>
		/// <param name="Xn">CIE XYZ X<sub>n</sub> value of the whitepoint normalized (perfect reflecting standard white in lab)</param>
		/// <param name="Yn">CIE XYZ Y<sub>n</sub> value of the whitepoint normalized (perfect reflecting standard white in lab)</param>
		/// <param name="Zn">CIE XYZ Z<sub>n</sub> value of the whitepoint normalized (perfect reflecting standard white in lab)</param>
		/// <param name="L">CIE LAB L value</param>
		/// <param name="a">CIE LAB a value</param>
		/// <param name="b">CIE LAB b value</param>
		public static void Calculate(double X, double Y, double Z, double Xn, double Yn, double Zn, out double L, out double a, out double b)
		{
			double var_X_D, var_Y_D;
			double var_tmp;
			double var_HX, var_HY;
			//calc var_HX, var_HY for later use.
			if (Yn != 0)
			{
				// Lightness uses only the Y ratio; var_HY is reused for both a and b, so it must
				// be set before them.
				var_Y_D = Y / Yn;
				var_HY = CalcTemp(var_Y_D);
				L = 116.0 * var_HY - 16.0;
			}
			else
			{
				// A zero white Y gives L=0 and var_HY=0, so a and b then use only the X and Z
				// terms.
				L = 0;
				var_HY = 0;
			}
			if (Xn != 0)
			{
				var_X_D = X / Xn;
				var_HX = CalcTemp(var_X_D);
				// Example: var_HX=0.5, var_HY=0.4 gives a = 500 * 0.1 = 50.
				a = 500.0 * (var_HX - var_HY);
			}
			else
			{
				// Each zero white component zeroes its own output rather than dividing by zero.
				a = 0;
			}
			if (Zn != 0)
			{
				var_tmp = Z / Zn;
				b = 200.0 * (var_HY - CalcTemp(var_tmp));
			}
			else
			{
				b = 0;
			}
		}
		/// <summary>
		/// Calculates for the <paramref name="C"/>, <paramref name="h"/> (hue angle in degrees) color space values
		/// the <paramref name="a"/> and <paramref name="b"/> color space values.
		/// </summary>
		/// <param name="C">CIE LCH C color space value</param>
		/// <param name="h">CIE LCH h color space value (hue angle in degrees)</param>
		/// <param name="a">CIE LAB a value</param>
		/// <param name="b">CIE LAB b value</param>
		public static void Calculate(double C, double h, out double a, out double b)
		{
			// Degrees to radians, e.g. C=10, h=90 gives a≈0, b=10.
			double hAngle = h / 180.0 * System.Math.PI;
			a = C * System.Math.Cos(hAngle);
			b = C * System.Math.Sin(hAngle);
		}

		private static double CalcTemp(double temp)
		{
			//As specified by the standard ISO/DIS 7724/1//2, 1984E.)
			//eps = 216/24389 followed by kappa = 24389/27
			double eps = 0.008856451679035631;
			double kappa = 903.2962962962963;
			double result;
			// Below eps the cube root is replaced by a linear segment; at temp = eps both branches
			// give about 0.2069, so the curve is continuous.
			if (temp < eps)
			{
				result = (1.0/116.0) * (kappa * temp + 16.0);
			}
			else
			{
				result = System.Math.Pow(temp, 1.0 / 3.0);
			}

			return result;
		}
	}
}
