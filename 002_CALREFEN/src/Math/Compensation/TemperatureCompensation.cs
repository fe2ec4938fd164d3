using System;
using CALREFEN.Common.Data;

namespace CALREFEN.Math.Compensation
{
    /// <summary>
    /// Detector temperature compensation. The relative sensitivity of the detector changes by
    /// eps per kelvin of deviation from <see cref="ReferenceTemperatureInC"/>. eps is eps0 up to
    /// lambdaMax and rises linearly by a2Eg up to lambdaLim (the band edge, where the sensitivity
    /// depends most on the temperature); beyond lambdaLim it stays at eps0 + a2Eg. Each value is
    /// divided by 1 + eps * (temperature - reference temperature).
    /// </summary>
    public class TemperatureCompensation
    {
        /// <summary>
        /// Detector temperature in °C at which no correction is applied.
        /// </summary>
        public const double ReferenceTemperatureInC = 25.0;

        /// <summary>
        /// Compensates every row. A null input gives null.
        /// </summary>
        /// <param name="values">The values, one row per scan.</param>
        /// <param name="wavelengths">The wavelength of each pixel in nm.</param>
        /// <param name="eps0">Relative sensitivity change per kelvin below lambdaMax.</param>
        /// <param name="lambdaMax">Wavelength up to which eps0 applies.</param>
        /// <param name="lambdaLim">Wavelength at which the rise of the coefficient ends; greater than lambdaMax.</param>
        /// <param name="a2Eg">Rise of the coefficient from lambdaMax to lambdaLim.</param>
        /// <param name="temperatureInC">The detector temperature in °C.</param>
        /// <param name="preserveSource">If set, the source stays untouched and a copy is returned.</param>
        public static SpectralArgument Calculate(SpectralArgument values, double[] wavelengths, double eps0, double lambdaMax,
            double lambdaLim, double a2Eg, double temperatureInC, bool preserveSource)
        {
            if (values?.Data == null)
            {
                return null;
            }

            var result = preserveSource ? values.Clone() : values;
            double deltaT = temperatureInC - ReferenceTemperatureInC;
            for (int i = 0; i < result.Data.Length; i++)
            {
                var row = result.Data[i];
                if (row.Length != wavelengths.Length)
                {
                    throw new ArgumentOutOfRangeException(nameof(wavelengths), string.Format("TemperatureCompensation: Column numbers are not equal in row {0} ({1} != {2})", i, row.Length, wavelengths.Length));
                }

                for (int k = 0; k < row.Length; k++)
                {
                    double eps = eps0;
                    if (wavelengths[k] > lambdaMax)
                    {
                        eps += a2Eg * System.Math.Min(1.0, (wavelengths[k] - lambdaMax) / (lambdaLim - lambdaMax));
                    }

                    row[k] /= 1.0 + eps * deltaT;
                }
            }

            return result;
        }
    }
}
