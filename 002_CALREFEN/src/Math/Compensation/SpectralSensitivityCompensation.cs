using System;
using CALREFEN.Common.Data;

namespace CALREFEN.Math.Compensation
{
    /// <summary>
    /// Spectral sensitivity compensation: each value is multiplied by the weight of its pixel.
    /// </summary>
    public class SpectralSensitivityCompensation
    {
        /// <summary>
        /// Returns a weighted copy of the values; the source stays untouched. A null input gives
        /// null.
        /// </summary>
        /// <param name="values">The values, one row per scan.</param>
        /// <param name="weight">The weight of each pixel; its length must match every row.</param>
        public static SpectralArgument Calculate(SpectralArgument values, double[] weight)
        {
            if (values?.Data == null)
            {
                return null;
            }

            var result = values.Clone();
            for (int i = 0; i < result.Data.Length; i++)
            {
                if (result.Data[i].Length != weight.Length)
                {
                    throw new ArgumentOutOfRangeException(nameof(weight), string.Format("SpectralSensitivityCompensation: Column numbers are not equal in row {0} ({1} != {2})", i, result.Data[i].Length, weight.Length));
                }

                for (int k = 0; k < weight.Length; k++)
                {
                    result.Data[i][k] *= weight[k];
                }
            }

            return result;
        }
    }
}
