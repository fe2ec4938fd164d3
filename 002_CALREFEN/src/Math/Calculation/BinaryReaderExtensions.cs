using System;

namespace CALREFEN.Math.Calculation
{
	/// <summary>
	/// IO.BinaryReader extension methods.
	/// </summary>
	public static class BinaryReaderExtensions
	{
		/// <summary>
		/// Reading a complex number.
		/// </summary>
		/// <param name="m">Binary reader instance.</param>
		/// <returns>A newly instantiated <see cref="System.Numerics.Complex"/> number.</returns>
		public static System.Numerics.Complex ReadComplex(this System.IO.BinaryReader m)
		{
			// Real is read before imaginary, the same order as the Write extension.
			return new System.Numerics.Complex(m.ReadDouble(), m.ReadDouble());
		}
	}
}
