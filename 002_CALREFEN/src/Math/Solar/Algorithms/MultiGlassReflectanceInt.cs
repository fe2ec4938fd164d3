/*
 * Computes the inner reflectance of two or three panes per wavelength, using the first data row of
 * each input spectrum. The result goes into a new R spectrum on Tau1's wavelengths, with the outer
 * formulas mirrored from the other side.
 */
using System;
using CALREFEN.Common.Data;

namespace CALREFEN.Math.Solar.Algorithms
{
    /// <summary>
    /// Reflectance internal with multiple Glass datasets
    /// </summary>
    internal class MultiGlassReflectanceInt : MultiGlassAlgorithms
    {
        public override void Calculate()
        {
            Result = new Spectrum(new double[Tau1.Length], (double[])Tau1.WavelengthArray) { Type = SpectrumType.R };
            // Any one of Tau3, Rho31 or Rho32 missing selects two panes.
            if (Tau3 == null || Rho31 == null || Rho32 == null)
            {
                CalculateDoubleGlazing();
            }
            else
            {
                CalculateTripleGlazing();
            }
        }
        
        private void CalculateDoubleGlazing()
        {
            // Tau1 only supplies the length and the wavelength grid here, and every other spectrum
            // must be at least that long.
            var tau2 = Tau2.Data[0];
            var rho12 = Rho12.Data[0];
            var rho21 = Rho21.Data[0];
            var rho22 = Rho22.Data[0];
            var result = Result.Data[0];
            for (int index = 0, length = Tau1.Length; index < length; ++index)
            {
                // Rho22 plus the series of reflections from pane 1 seen through pane 2. With tau2
                // at 0.8 and every rho at 0.1 this gives 0.1 + 0.064/0.99 ≈ 0.1646, and
                // rho12*rho21 equal to 1 divides by zero.
                var tmpNumerator = System.Math.Pow(tau2[index], 2) * rho12[index];
                var tmpDenominator = 1 - rho12[index] * rho21[index];
                result[index] = rho22[index] + (tmpNumerator / tmpDenominator);
            }
        }

        private void CalculateTripleGlazing()
        {
            var tau2 = Tau2.Data[0];
            var tau3 = Tau3.Data[0];
            var rho12 = Rho12.Data[0];
            var rho21 = Rho21.Data[0];
            var rho22 = Rho22.Data[0];
            var rho31 = Rho31.Data[0];
            var rho32 = Rho32.Data[0];
            var result = Result.Data[0];
            for (int index = 0, length = Tau1.Length; index < length; ++index)
            {
                // Has the same structure as the outer triple formula with the pane order reversed:
                // Tau3 and Rho32 take the places of Tau1 and Rho11.
                var tmpNumerator = System.Math.Pow(tau3[index], 2) * rho22[index] * (1 - rho21[index] * rho12[index]) +
                                   System.Math.Pow(tau3[index], 2) * System.Math.Pow(tau2[index], 2) * rho12[index];
                var tmpDenominator = (1 - rho31[index] * rho22[index]) * (1 - rho21[index] * rho12[index]) -
                                     System.Math.Pow(tau2[index], 2) * rho31[index] * rho12[index];
                result[index] = rho32[index] + (tmpNumerator / tmpDenominator);
            }
        }
    }
}
