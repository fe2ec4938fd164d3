namespace CALREFEN.Math.Calculation
{
	/// <summary>
	/// IO.BinaryWriter extension methods.
	/// </summary>
	public static class BinaryWriterExtensions
	{
		/// <summary>
		/// Writing a complex number.
		/// </summary>
		/// <param name="m">Binary writer instance.</param>
		/// <param name="complex">The <see cref="System.Numerics.Complex"/> number to write.</param>
		public static void Write(this System.IO.BinaryWriter m, System.Numerics.Complex complex)
		{
			// Real is written before imaginary; ReadComplex reads them back in this order.
			m.Write(complex.Real);
			m.Write(complex.Imaginary);
		}
	}
}
