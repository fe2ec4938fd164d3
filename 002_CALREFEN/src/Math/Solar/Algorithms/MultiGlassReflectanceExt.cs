/*
 * Computes the outer reflectance of two or three panes per wavelength, using the first data row of
 * each input spectrum. The result goes into a new R spectrum on Tau1's wavelengths.
 */
using System;
using CALREFEN.Common.Data;

namespace CALREFEN.Math.Solar.Algorithms
{
    /// <summary>
    /// Reflectance external with multiple Glass datasets
    /// </summary>
    internal class MultiGlassReflectanceExt : MultiGlassAlgorithms
    {
        public override void Calculate()
        {
            Result = new Spectrum(new double[Tau1.Length], (double[]) Tau1.WavelengthArray) {Type = SpectrumType.R};
            // Any one of Tau3, Rho31 or Rho32 missing selects two panes, even though the triple
            // formula below reads neither Tau3 nor Rho32.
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
            var tau1 = Tau1.Data[0];
            var rho11 = Rho11.Data[0];
            var rho12 = Rho12.Data[0];
            var rho21 = Rho21.Data[0];
            var result = Result.Data[0];

            for (int index = 0, length = Tau1.Length; index < length; ++index)
            {
                // Rho11 plus the light that crosses pane 1 twice after bouncing between the panes,
                // summed as a geometric series. With tau1 at 0.8 and every rho at 0.1 this gives
                // 0.1 + 0.064/0.99 ≈ 0.1646, and a product rho12*rho21 of 1 divides by zero.
                var tmpNumerator = System.Math.Pow(tau1[index], 2)*rho21[index];
                var tmpDenominator = 1 - rho12[index]*rho21[index];
                result[index] = rho11[index] + (tmpNumerator/tmpDenominator);
            }
        }

        private void CalculateTripleGlazing()
        {
            var tau1 = Tau1.Data[0];
            var tau2 = Tau2.Data[0];
            var rho11 = Rho11.Data[0];
            var rho12 = Rho12.Data[0];
            var rho21 = Rho21.Data[0];
            var rho22 = Rho22.Data[0];
            var rho31 = Rho31.Data[0];
            var result = Result.Data[0];
            for (int index = 0, length = Tau1.Length; index < length; ++index)
            {
                // Every input spectrum must be at least as long as Tau1, and the denominator
                // couples the reflections of both gaps.
                var tmpNumerator = System.Math.Pow(tau1[index], 2)*rho21[index]*(1 - rho22[index]*rho31[index]) +
                                   System.Math.Pow(tau1[index], 2)*System.Math.Pow(tau2[index], 2)*rho31[index];
                var tmpDenominator = (1 - rho12[index]*rho21[index])*(1 - rho22[index]*rho31[index]) -
                                     System.Math.Pow(tau2[index], 2)*rho12[index]*rho31[index];
                result[index] = rho11[index] + (tmpNumerator/tmpDenominator);
            }
        }
    }
}
