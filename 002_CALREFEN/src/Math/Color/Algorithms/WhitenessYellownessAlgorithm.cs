using System;

namespace CALREFEN.Math.Color.Algorithms
{
	/// <summary>
	/// Whiteness Yellowness Algorithm
	/// <para>Calculates for a given color in XYZ colorspace values its whiteness and yellowness.</para>
	/// </summary>
	/// <remarks>
	/// <para>
	/// Holness in Colour Physics for Industry 1987.
	/// </para>
	/// <para>
	/// See: http://onlinelibrary.wiley.com/doi/10.1002/col.5080050106/abstract
	/// </para>
	/// </remarks>
	public static class WhitenessYellownessAlgorithm
	{
		/// <summary>
		/// Calculates for a given XYZ color space <see cref="double"/>-values <paramref name="Y"/>, <paramref name="Z"/>, <paramref name="Hz"/>
		/// its whiteness <paramref name="whiteness"/>, and its yellowness <paramref name="yellowness"/>.
		/// </summary>
		/// <param name="Y">XYZ Y value</param>
		/// <param name="Z">XYZ Z value</param>
		/// <param name="Hz">Fluorescence Hz value</param>
		/// <param name="whiteness">Holness whiteness value</param>
		/// <param name="yellowness">Holness yellowness value</param>
		public static void Calculate(double Y, double Z, double Hz, out double whiteness, out double yellowness)
		{
			//from XYZ
			whiteness = Z * Hz * 4.0 - Y * 3.0;
			// Y = 0 divides by zero; whiteness above has no such division.
			yellowness = 100.0 * (1.0 - ((Z * Hz) / Y));
		}
	}
}
