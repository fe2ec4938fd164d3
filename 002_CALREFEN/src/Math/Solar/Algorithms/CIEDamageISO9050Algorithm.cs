/*
 * Computes one CIE damage value from a transmittance spectrum. The sample is cubic-interpolated
 * onto a 1 nm grid and thinned to 41 fixed wavelengths. Each resulting value is multiplied by the
 * matching factor from a resource table, and the products are summed without normalising.
 */
using System;
using CALREFEN.Math.Compensation;
using CALREFEN.Properties;
using CALREFEN.Common.Extensions;

namespace CALREFEN.Math.Solar.Algorithms
{
    public static class CieDamageIso9050Algorithm
    {
        private static readonly double[] Factors = SpectralResources.CIE_Damage_ISO9050.ToDoubleArray();

        public static void Calculate(double[] xValues, double[] yValues, out double cieDamage9050)
        {
            if (xValues == null || yValues == null)
            {
                throw new ArgumentOutOfRangeException("No sample spectrum selected for CIE Damage value calculation.");
            }

            // Assumes ascending wavelengths that cover at least 300 to 600, and an empty xValues
            // throws IndexOutOfRangeException here.
            if (xValues[0] > 300 || xValues[xValues.Length - 1] < 600)
            {
                throw new ArgumentOutOfRangeException("Invalid source in CIE Damage - Range violation.");
            }

            // The grid runs from 300 to 400 in steps of 5 (21 entries), then from 410 to 600 in
            // steps of 10, and Factors must follow this order.
            var wl = new double[41];
            for (var i = 0; i < 21; ++i)
            {
                wl[i] = 5 * i + 300;
            }

            for (var i = 21; i < wl.Length; ++i)
            {
                wl[i] = 400 +  ((i - 20) * 10);
            }

            double[] lambdas = WavelengthArrayCreator.CreateEquidistantWavelengthArray(xValues[0], xValues[xValues.Length - 1], 1);

            var transmittanceOneNm = AdaptSpectrumToTargetLambdas.CalculateCubic(yValues, xValues, lambdas, true);

            var transmittanceValues = AdaptSpectrumToTargetLambdas.ThinOutCurve(lambdas, transmittanceOneNm, wl);

            cieDamage9050 = 0.0;
            for (var i = 0; i < wl.Length; ++i)
            {
                cieDamage9050 += transmittanceValues[i] * Factors[i];
            }
        }
    }
}
