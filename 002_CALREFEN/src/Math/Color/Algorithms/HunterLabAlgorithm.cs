using System;
using CALREFEN.Math.Color.Constants;

namespace CALREFEN.Math.Color.Algorithms
{
	/// <summary>
	/// Hunter L,a,b color space algorithm
	/// </summary>
	/// <remarks>
	/// <para>
	/// <i>L</i> ∈ [0;100]
	/// <para>
	/// 0 := Black;
	/// </para>
	/// <para>
	/// 100 := Diffuse White.
	/// </para>
	/// 
	/// </para>
	/// <para>
	/// <i>a</i> ∈ [-100;100]
	/// </para>
	/// <para>
	/// Positive := Red;
	/// </para>
	/// <para>
	/// Negative := Green
	/// </para>
	/// <para>
	/// <i>b</i> ∈ [-100;100]
	/// </para>
	/// <para>
	/// Positive := Yellow;
	/// </para>
	/// <para>
	/// Negative := Blue.
	/// </para>
	/// </remarks>
	public static class HunterLabAlgorithm
	{
		/// <summary>
		/// Calculates the CIE L,a,b values (using Hunter-Lab) for the given <paramref name="X"/>, <paramref name="Y"/> and <paramref name="Z"/> using the given
		/// normlight and observer settings.
		/// </summary>
		/// <param name="normlight">Normlight to be used</param>
		/// <param name="observer">Observer to be used</param>
		/// <param name="X">The <i>X</i> color space value to be used for the calculation, given by an object which returns color space values (like <see cref="CALREFEN.Math.Color.ColorSpectrum"/>)</param>
		/// <param name="Y">The <i>Y</i> color space value to be used for the calculation, given by an object which returns color space values (like <see cref="CALREFEN.Math.Color.ColorSpectrum"/>)</param>
		/// <param name="Z">The <i>Z</i> color space value to be used for the calculation, given by an object which returns color space values (like <see cref="CALREFEN.Math.Color.ColorSpectrum"/>)</param>
		/// <param name="Xn">The <i>Xn</i> value - normlight dependent - value of the perfect reflecting standard white in CIELab color space</param>
		/// <param name="Yn">The <i>Yn</i> value - normlight dependent - value of the perfect reflecting standard white in CIELab color space</param>
		/// <param name="Zn">The <i>Zn</i> value - normlight dependent - value of the perfect reflecting standard white in CIELab color space</param>
		/// <param name="L">The resulting <i>L</i></param>
		/// <param name="a">The resulting <i>a</i></param>
		/// <param name="b">The resulting <i>b</i></param>
		/// <seealso cref="https://www.google.com/patents/US3999860"/>
		public static void Calculate(Normlight normlight, Observer observer, double X, double Y, double Z, double Xn, double Yn, double Zn, out double L, out double a, out double b)
		{
			// Zero white components give infinity or NaN; unlike CIELab, nothing is guarded here.
			double relX = X / Xn;
			double relY = Y / Yn;
			double relZ = Z / Zn;

			// Zero Y makes the a and b divisions below infinite or NaN.
			double Y_relVar = System.Math.Sqrt(relY);

			// Ka and Kb scale with the white point's X and Z, so a and b depend on the illuminant
			// through Xn and Zn only.
			double Ka = 175.0 * System.Math.Sqrt(Xn / 98.074);
			double Kb = 70.0 * System.Math.Sqrt(Zn / 118.232);

			// L is 100·√(Y/Yn), e.g. Y/Yn=0.25 gives L=50.
			L = 100.0 * Y_relVar;
			// normlight and observer are not read here; only the XYZ and white values matter.
			a = Ka * (relX - relY) / Y_relVar;
			b = Kb * (relY - relZ) / Y_relVar;
		}
	}
}
