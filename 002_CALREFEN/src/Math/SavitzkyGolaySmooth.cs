using CALREFEN.Common.Data;
using CALREFEN.Math.Derivation;

namespace CALREFEN.Math
{
    /// <summary>
    /// Savitzky-Golay smoothing of every data row of a spectrum, with kernelSize samples on each
    /// side of a point. Rows shorter than the window are left as they are.
    /// </summary>
    public static class SavitzkyGolaySmooth
    {
        /// <summary>
        /// Smooths the spectrum. With inPlace the rows of the given spectrum are replaced and it is
        /// returned; otherwise a smoothed copy is returned and the given spectrum stays untouched.
        /// </summary>
        public static Spectrum Calculate(Spectrum spectrum, int kernelSize, bool inPlace)
        {
            var target = inPlace ? spectrum : spectrum.Clone();

            for (int i = 0; i < target.Data.Length; i++)
            {
                var row = target.Data[i];
                if (row != null && row.Length >= 2 * kernelSize + 1)
                    target.Data[i] = SmoothDerivate.Calculate(row, DerivationMode.Smooth, kernelSize);
            }

            return target;
        }
    }
}
