/*
 * Computes a weighted light transmittance value. The sample is cubic-interpolated onto a 0.5 nm
 * grid, averaged over a band around each of the 41 tabulated wavelengths from 380 to 780 nm, and
 * weighted by the matching table factor. Calculate checks coverage first, and
 * ComputeWeightedIntegrationValue does the banding and weighting.
 */
using System;
using System.Linq;
using CALREFEN.Math.Compensation;

namespace CALREFEN.Math.Solar.Algorithms
{
    public static class LightAlgorithm
    {
        private const double MinWavelength = 380;
        private const double MaxWavelength = 780;

        private static readonly double[] DinEn410D65Wavelengths =
        {
            380, 390, 400, 410, 420, 430, 440, 450, 460, 470, 480, 490, 500, 510, 520, 530, 540, 550, 560, 570,
            580, 590, 600, 610, 620, 630, 640, 650, 660, 670, 680, 690, 700, 710, 720, 730, 740, 750, 760, 770, 780
        };

        private static readonly double[] DinEn410D65Factors =
        {
            0, 0.0005, 0.003, 0.0103, 0.0352, 0.0948, 0.2274, 0.4192, 0.6663, 0.985, 1.5189, 2.1336, 3.3491,
            5.1393, 7.0523, 8.799, 9.4427, 9.8077, 9.4306, 8.6891, 7.8994, 6.3306, 5.3542, 4.2491, 3.1502, 2.0812,
            1.381, 0.807, 0.4612, 0.2485, 0.1255, 0.0536, 0.0276, 0.0146, 0.0057, 0.0035, 0.0021, 0.0008, 0.0001,
            0, 0
        };

        public static CalculationResult Calculate(double[] xValues, double[] yValues, bool calculateFromReducedWavelengthRange)
        {
            if (xValues == null || yValues == null || !xValues.Any() || !yValues.Any())
            {
                throw new ArgumentOutOfRangeException("No sample spectrum selected for Light value calculation.");
            }

            double[] lambdas =
                WavelengthArrayCreator.CreateEquidistantWavelengthArray(xValues.First(), xValues.Last(), 0.5);

            var result = new CalculationResult(lambdas, MinWavelength, MaxWavelength);

            // No overlap returns NaN, and partial coverage also returns NaN unless a reduced range
            // is allowed.
            if (result.WavelengthOutOfRange ||
                (!result.IsSafe && !calculateFromReducedWavelengthRange))
            {
                return result;
            }

            var transmittanceValuesDot5Nm = AdaptSpectrumToTargetLambdas.CalculateCubic(yValues, xValues, lambdas, true);

            result.Value = ComputeWeightedIntegrationValue(transmittanceValuesDot5Nm, lambdas[0], MinWavelength, DinEn410D65Wavelengths,
                DinEn410D65Factors);

            return result;
        }

        /// <summary>
        /// valuesDot5Nm must lie on a 0.5 nm grid that starts at startWavelength, and factors must
        /// match targetWavelengths in length and order.
        /// </summary>
        public static double ComputeWeightedIntegrationValue(double[] valuesDot5Nm, double startWavelength, double minWavelength, double[] targetWavelengths, double[] factors)
        {
            double integral = 0;
            double integralFactors = 0;
            // There are two samples per nanometer, so twice a wavelength offset is an index, and a
            // negative offset clamps to 0.
            var lowIndex = System.Math.Max(0, (int)System.Math.Round((minWavelength - startWavelength) * 2));

            for (var dinIx = 0; dinIx < targetWavelengths.Length; dinIx++)
            {
                // Each band ends halfway to the next target, and the last band ends at its own
                // target. Starting from 380, the first band covers indexes 0 to round(5*2)=10 and
                // the next covers 10 to 30 (395 nm).
                var currentTargetMax = dinIx != targetWavelengths.Length - 1
                    ? (targetWavelengths[dinIx + 1] + targetWavelengths[dinIx]) / 2
                    : targetWavelengths[dinIx];

                var highIndex = System.Math.Min(valuesDot5Nm.Length - 1, (int)System.Math.Round((currentTargetMax - startWavelength) * 2));
                var currentMinLambda = startWavelength + lowIndex * 0.5;
                var currentMaxLambda = startWavelength + highIndex * 0.5;
                // A target outside the band's sampled range is skipped, and its factor is left out
                // of the divisor. With a grid that starts at 400, target 380 gets highIndex -30
                // and is skipped.
                if (currentTargetMax - targetWavelengths[dinIx] > -1e-10 && (targetWavelengths[dinIx] - currentMinLambda > -1e-10) &&
                    (currentMaxLambda - targetWavelengths[dinIx] > -1e-10))
                {
                    if (highIndex > lowIndex)
                    {
                        double tmp = 0;
                        for (var i = lowIndex; i < highIndex; ++i)
                        {
                            tmp += (valuesDot5Nm[i] + valuesDot5Nm[i + 1]) / 2;
                        }

                        var transmittanceValue = tmp / (highIndex - lowIndex);
                        integral += transmittanceValue * factors[dinIx];
                        integralFactors += factors[dinIx];
                    }
                    else if (highIndex == lowIndex)
                    {
                        integral += valuesDot5Nm[lowIndex] * factors[dinIx];
                        integralFactors += factors[dinIx];
                    }
                }
                // Each band starts where the last one ended, and the clamp lifts a negative end
                // below the grid to 0.
                lowIndex = System.Math.Max(0, highIndex);
            }

            // Returns a weighted average over the covered bands only, or 0 when no band was
            // covered.
            return integralFactors > 0 ? integral / integralFactors : 0;
        }
    }
}
