using System;

namespace CALREFEN.Math.Color.Algorithms
{
	/// <summary>
	/// Color Difference Algorithm result for multiple color spaces
	/// </summary>
	public class ColorDifferenceAlgorithmResult
	{
		/// <summary>
		/// Gets/Sets delta E (color space -> CIELAB) result
		/// </summary>
		public double dE { get; set; }
		/// <summary>
		/// Gets/Sets 
		/// <para>delta L (color space -> CIELAB)</para>
		/// <para>delta L<sup>∗</sup> (color space -> CIELuv)</para>
		/// </summary>
		public double deltaL { get; set; }
		/// <summary>
		/// Gets/Sets 
		/// <para>delta a (color space -> CIELAB)</para>
		/// <para>delta u (color space -> CIELuv)</para>
		/// </summary>
		public double deltaA { get; set; }
		/// <summary>
		/// Gets/Sets 
		/// <para>delta b (color space -> CIELAB)</para>
		/// <para>delta v (color space -> CIELuv)</para>
		/// </summary>
		public double deltaB { get; set; }
		/// <summary>
		/// Gets/Sets delta c (color space -> CIELCh)
		/// </summary>
		public double deltaC { get; set; }
		/// <summary>
		/// Gets/Sets 
		/// <para>delta H (color space -> CIELCh)</para>
		/// <para>delta H* (color space -> CIELuV)</para>
		/// </summary>
		public double deltaH { get; set; }
	}
}
