using CALREFEN.Math.Color.Constants;

namespace CALREFEN.Math.Color.Algorithms
{
	/// <summary>
	/// XYZ Algorithm
	/// </summary>
	public static class XYZAlgorithm
	{
		/// <summary>
		/// Calculates CIE 1931 XYZ standard color space values for the given normlight, observer and <paramref name="yValues"/>.
		/// </summary>
		/// <param name="normlight">Normlight to be used</param>
		/// <param name="observer">Observer to be used</param>
		/// <param name="yValues">yValues the <paramref name="yValues"/> spectrum values.</param>
		/// <param name="X">XYZ X value (standard value)</param>
		/// <param name="Y">XYZ Y value (standard value - means also the luminance of the reflected sample</param>
		/// <param name="Z">XYZ Z value (standard value)</param>
		/// <param name="Xn">Standard X of perfect white; </param>
		/// <param name="Yn">Standard Y of perfect white (100.0 by definition);</param>
		/// <param name="Zn">Standard Z of perfect white.</param>
		public static void Calculate(Normlight normlight, Observer observer, double[] yValues, out double X, out double Y, out double Z, out double Xn, out double Yn, out double Zn)
		{
			// 471 is the buffer size handed to GetCoeffs, which reports how many entries it
			// filled; that count bounds the loops.
			double[] xCoeffs = new double[471];
			double[] yCoeffs = new double[471];
			double[] zCoeffs = new double[471];
			double[] lambda = new double[471];

			int coeffSize = ColorCoefficientsTables.GetCoeffs(normlight, observer, xCoeffs, yCoeffs, zCoeffs, lambda);

			double[] sprodNormY = new double[coeffSize];
			for (int i = 0; i < coeffSize; i++)
			{
				// yValues must hold at least coeffSize entries, otherwise this throws
				// IndexOutOfRangeException.
				sprodNormY[i] = xCoeffs[i] * yValues[i];
			}

			double sum_x = 0.0;
			double sum_y = 0.0;
			double sum_z = 0.0;

			double sumWhiteX = 0.0;								// Calculate white References for YELLOWNESS and WHITENESS
			double sumWhiteY = 0.0;
			double sumWhiteZ = 0.0;
			for (int i = 0; i < coeffSize; i++)
			{
				// sum_x uses yCoeffs, sum_y zCoeffs and sum_z lambda, so the mapping of the four
				// arrays differs from their names.
				sum_x += yCoeffs[i] * sprodNormY[i];
				sum_y += zCoeffs[i] * sprodNormY[i];
				sum_z += lambda[i] * sprodNormY[i];

				sumWhiteX += yCoeffs[i] * xCoeffs[i];
				sumWhiteY += zCoeffs[i] * xCoeffs[i];
				sumWhiteZ += lambda[i] * xCoeffs[i];
			}
			// X, Y, Z are divided by the white reference sum but not multiplied by 100, unlike Xn
			// and Zn.
			X = sum_x / sumWhiteY;
			Y = sum_y / sumWhiteY;
			Z = sum_z / sumWhiteY;
			Xn = sumWhiteX / sumWhiteY * 100.0;
			// Yn is fixed at 100 instead of being computed, because the white Y is the normalizing
			// divisor.
			Yn = 100.0;							// Y-value is always 100.00
			Zn = sumWhiteZ / sumWhiteY * 100.0;
		}
	}
}
