/*
 * Computes the total transmittance of two or three panes per wavelength, using the first data row
 * of each input spectrum. The result goes into a new T spectrum on Tau1's wavelengths.
 */
using System;
using CALREFEN.Common.Data;

namespace CALREFEN.Math.Solar.Algorithms
{
    /// <summary>
    /// Transmittance with multiple glass datasets
    /// </summary>
    internal class MultiGlassTransmittance : MultiGlassAlgorithms
    {
        public override void Calculate()
        {
            Result = new Spectrum(new double[Tau1.Length], (double[])Tau1.WavelengthArray){Type = SpectrumType.T};
            // Any one of Tau3, Rho31 or Rho32 missing selects two panes, and the triple formula
            // does not read Rho32.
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
            var tau2 = Tau2.Data[0];
            var rho12 = Rho12.Data[0];
            var rho21 = Rho21.Data[0];
            var result = Result.Data[0];
            
            for (int index = 0, length = Tau1.Length; index < length; ++index)
            {
                // Direct transmission through both panes, raised by the inter-reflection series.
                // With each tau at 0.8 and each rho at 0.1 this gives 0.64/0.99 ≈ 0.6465.
                var tmpNumerator = tau1[index] * tau2[index];
                var tmpDenominator = 1 - rho12[index] * rho21[index];
                result[index] = tmpNumerator / tmpDenominator;
            }
        }

        private void CalculateTripleGlazing()
        {
            var tau1 = Tau1.Data[0];
            var tau2 = Tau2.Data[0];
            var tau3 = Tau3.Data[0];
            var rho12 = Rho12.Data[0];
            var rho21 = Rho21.Data[0];
            var rho22 = Rho22.Data[0];
            var rho31 = Rho31.Data[0];
            var result = Result.Data[0];
            for (int index = 0, length = Tau1.Length; index < length; ++index)
            {
                var tmpNumerator = tau1[index]*tau2[index] * tau3[index];
                // The product of both gaps' reflection terms, minus the coupling where light
                // bounces between panes 1 and 3 through pane 2 twice. A zero result divides by
                // zero.
                var tmpDenominator = (1 - rho12[index] * rho21[index]) * (1 - rho22[index] * rho31[index]) -
                                     System.Math.Pow(tau2[index], 2) * rho12[index] * rho31[index];
                result[index] = tmpNumerator / tmpDenominator;
            }
        }
    }
}
