using System;

namespace CALREFEN.Math.Compensation
{
    /// <summary>
    /// Kubelka-Munk reflectance, ratio of reflectance to lightscatering, or reflectance variance
    /// represents reflectance of a sample with zero thickness (sametimes called $S/K$ - value,
    /// or $K/S$ if the inverse of the above displayed value).
    /// Kubelka-Munk reflectance can be used for instance as attribute in futher multivariate calibration.
    /// </summary>
    public class KubelkaMunk
    {
        /// <summary>
        /// Calculate de Kubelka-Munk Reflectance. 
        /// </summary>
        /// <param name="data2Correct">measurements in reflection, data or source.</param>
        /// <returns></returns>
        public static Common.Data.SpectralArgument Calculate(Common.Data.SpectralArgument data2Correct, bool overWrite)
        {
            // With overWrite true the input is changed and returned.
            var result = overWrite ? data2Correct : data2Correct.Clone();

            double toCorrect;
            for (int i = 0; i < result.Data.Length; i++)
            {
                for (int j = 0; j < result.Data[i].Length; j++)
                {
                    toCorrect = 1 - result.Data[i][j];
                    toCorrect *= toCorrect;
                    // Computes (1 - R)² / (2R). For R = 0.5 this is 0.25 / 1 = 0.25. R = 0 gives
                    // positive infinity, and R = 1 gives 0.
                    result.Data[i][j] = (toCorrect) / 2 / result.Data[i][j];
                }
            }

            return result;
        }
    }
}
