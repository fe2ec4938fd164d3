using System;

namespace CALREFEN.Math.Compensation
{
    /// <summary>
    /// Absorbance or decadical absorbance describes the logarithm of the quotient of transmission value with respect to a reference transmission value.
    /// Normative are the description and distinction of transmission, absorptance and absorbance in relation to the internal transmittance. 
    /// Absorption coefficient is proportional to absorptance and decadimal coefficient is proportional to absorbance.
    /// </summary>
    public class DecadicAbsorbance
    {
        /// <summary>
        /// Calculate the decadical absorption for data or source.
        /// </summary>
        /// <param name="data2Correct">measurements in reflection, data or source.</param>
        /// <returns></returns>
        public static Common.Data.SpectralArgument Calculate(Common.Data.SpectralArgument data2Correct, bool overWrite)
        {
            // With overWrite true the input is changed and returned.
            var result = overWrite ? data2Correct : data2Correct.Clone();

            for (int i = 0; i < result.Data.Length; i++)
            {
                for (int j = 0; j < result.Data[i].Length; j++)
                {
                    // Reads from data2Correct, which equals result when overwriting; each value is
                    // read once before being replaced, so the order is harmless. Zero gives
                    // positive infinity, negative values give NaN, and 0.1 gives 1.
                    result.Data[i][j] = -System.Math.Log10(data2Correct.Data[i][j]);
                }
            }

            return result;
        }
    }
}
