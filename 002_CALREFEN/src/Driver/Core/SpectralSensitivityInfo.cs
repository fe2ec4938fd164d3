/*
 * Holds per-pixel spectral sensitivity weights and the unit label that goes with them. The
 * compensation constructor orients the values like the module's pixels. BuildFinalWeights then
 * converts linear-response and LR2 data in place into LR4 weights by taking reciprocals and
 * filling zero entries from their neighbours; the type it returns provides Label. The plain
 * constructor serves, with null weights, as an unavailable placeholder.
 */
using CALREFEN.Common.Extensions;
using System;
using System.Collections.Generic;
using CALREFEN.Common.Data;

namespace CALREFEN.Driver.Core
{
    public class SpectralSensitivityInfo
    {
        public SpectralSensitivityInfo(double[] weight, string label)
        {
            Weight = weight;
            Label = label;
        }

        public SpectralSensitivityInfo(double[] origWavelengths, Spectrum compensationValues, bool reversedWavelengthsOrder)
        {
            // Pixel-index axes carry no direction, so the module flag decides the orientation in
            // that case.
            bool invertedOrder = NonlinearityInfo.DoesContainValues4Pixel(compensationValues) ? reversedWavelengthsOrder : NonlinearityInfo.AreWavelengthOrdersDifferent(compensationValues, origWavelengths);

            //make a copy
            SpectralArgument sensitivity = new SpectralArgument(compensationValues.Data);
            if (invertedOrder)
            {
                foreach (var pixelArray in sensitivity.Data)
                {
                    Array.Reverse(pixelArray, 0, pixelArray.Length);
                }
            }
            // Only the first data row is used, and BuildFinalWeights rewrites this array in place,
            // so Weight ends up holding the final values.
            Weight = sensitivity.Data[0];
            var type = BuildFinalWeights(Weight, compensationValues.Type);
            Label = type.GetUnitLabel();
        }

        /// <summary>
        /// Maps LinearResponse and the three LR2 types to their LR4 counterparts and converts the
        /// array in place; any other type is returned unchanged with the weights untouched.
        /// </summary>
        public static SpectrumType BuildFinalWeights(double[] weights, SpectrumType spectrumType)
        {
            bool convertWeights = true;
            SpectrumType newSpectrumType;
            switch (spectrumType)
            {
                case SpectrumType.LinearResponse:
                    newSpectrumType = SpectrumType.SpectralSensitivity_LR4;
                    break;
                case SpectrumType.RadiancePower_LR2:
                    newSpectrumType = SpectrumType.RadiancePower_LR4;
                    break;
                case SpectrumType.IrradiancePower_LR2:
                    newSpectrumType = SpectrumType.IrradiancePower_LR4;
                    break;
                case SpectrumType.Transmission_LR2:
                    newSpectrumType = SpectrumType.Transmission_LR4;
                    break;
                default:
                    newSpectrumType = spectrumType;
                    convertWeights = false;
                    break;
            }
            if (convertWeights)
            {
                // 0 might exists at edges but not desired to insert any spline function points
                List<int> zeroIndex = new List<int>();
                for (int i = 0; i < weights.Length; i++)
                {
                    // Values below 1e-10 in magnitude are not inverted but collected for filling.
                    if (System.Math.Abs(weights[i]) < 1e-10)
                    {
                        zeroIndex.Add(i);
                    }
                    else
                    {
                        weights[i] = 1.0 / weights[i];
                    }
                }
                // First and last where set to zero do it by mean of the both values
                // Be fair and do it for all values even if desired
                if (zeroIndex.Count > 0 && weights.Length > 2)
                {
                    foreach (var index in zeroIndex)
                    {
                        if (index == 0)
                        {
                            int first = NextValidIndex(zeroIndex, 1, weights.Length);
                            int second = NextValidIndex(zeroIndex, first + 1, weights.Length);
                            // When every later entry is zero as well, index 0 is left at zero.
                            if (first < weights.Length)
                            {
                                weights[0] = second < weights.Length ? (weights[first] + weights[second]) / 2.0 : weights[first];
                            }
                        }
                        else if (index == weights.Length - 1)
                        {
                            weights[weights.Length - 1] = (weights[weights.Length - 2] + weights[weights.Length - 3]) / 2.0;
                        }
                        else
                        {
                            // With no valid entry to the right, the left neighbour is copied.
                            int next = NextValidIndex(zeroIndex, index + 1, weights.Length);
                            weights[index] = next < weights.Length ? (weights[index - 1] + weights[next]) / 2.0 : weights[index - 1];
                        }
                    }
                }
            }
            return newSpectrumType;
        }

        /// <summary>
        /// Returns the first index from start not listed in zeroIndex, or length when none remains.
        /// </summary>
        private static int NextValidIndex(List<int> zeroIndex, int start, int length)
        {
            int j = start;
            while (j < length && zeroIndex.Contains(j))
            {
                j++;
            }
            return j;
        }

        public bool IsAvailable => Weight != null;
        public double[] Weight { get; private set; }
        public string Label { get; private set; }
    }
}
