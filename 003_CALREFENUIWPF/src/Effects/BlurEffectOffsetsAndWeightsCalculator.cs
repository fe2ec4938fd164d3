using System;
using CALREFEN.Math;

namespace CALREFEN.UI.WPF.Effects
{
    /// <summary>
    /// Blur effect offsets and weights calculator.
    /// </summary>
    public static class BlurEffectOffsetsAndWeightsCalculator
    {
        /// <summary>
        /// Computes the offsets and weights for a linear sample bilinear-optimized blur effect.
        /// </summary>
        /// <param name="sigma">standard deviation of the normal distribution</param>
        /// <param name="radius">half the size of the convolution kernel</param>
        public static void ComputeOffsetsAndWeights(double sigma = 11.0, int radius = 32)
        {
            // The second argument is sigma squared, the variance. The default of 11 gives 121.
            var normalDistribution = new NormalDistribution(0, sigma * sigma);
            Console.WriteLine("{0} {1} {2}", 0, normalDistribution.Pdf(0), 0);
            // Taps are paired so that one bilinear sample covers two texels. For the default
            // radius of 32, this loop runs for i from 1 to 16, covering offsets 1 to 32, and a
            // radius of 1 or less prints only the center.
            for (int i = 1; i <= radius / 2; i++)
            {
                var index1 = i * 2 - 1;
                var weight1 = normalDistribution.Pdf(index1);
                var index2 = i * 2;
                var weight2 = normalDistribution.Pdf(index2);
                var weight = weight1 + weight2;
                // The sample is placed at the weight-weighted position between the two texels, so
                // that a single filtered read reproduces both weights.
                var indexWeighted = (index1 * weight1 + index2 * weight2) / weight;
                Console.WriteLine("{0} {1} {2}", i, weight, indexWeighted);
            }
        }
    }
}
