using System;

namespace CALREFEN.Driver.Spectrometer.Simulation
{
    /// <summary>
    /// Builds the synthetic raw spectra of the simulation spectrometers from their settings: a
    /// lamp-like bell-shaped profile over the pixels whose height follows the signal level, the
    /// integration time and the ADC range, on top of the dark offset, with a little noise that
    /// averaging reduces.
    /// </summary>
    public static class SimSpectralArgument
    {
        /// <summary>
        /// Integration time in ms at which the signal peak reaches the given level.
        /// </summary>
        public const double ReferenceIntegrationTimeMs = 100.0;

        private static readonly Random NoiseSource = new Random();

        /// <summary>
        /// Returns a new simulated raw spectrum in counts.
        /// </summary>
        /// <param name="pixelCount">Number of pixels.</param>
        /// <param name="integrationTimeMs">Integration time in ms (times the gain); the signal grows linearly with it.</param>
        /// <param name="average">Number of averaged scans; the noise falls with its square root.</param>
        /// <param name="darkOffset">Dark offset in counts, present in every pixel.</param>
        /// <param name="levelPercent">Signal peak in percent of <paramref name="adcMax"/> at <see cref="ReferenceIntegrationTimeMs"/>.</param>
        /// <param name="adcMax">Maximum ADC value; no pixel exceeds it.</param>
        /// <param name="isDark">True for a dark measurement: only the dark offset and noise.</param>
        public static double[] GetNewSimulatedSpectrum(uint pixelCount, double integrationTimeMs, uint average, double darkOffset, uint levelPercent, double adcMax, bool isDark)
        {
            var spectrum = new double[pixelCount];
            double peak = isDark ? 0.0 : adcMax * levelPercent / 100.0 * integrationTimeMs / ReferenceIntegrationTimeMs;
            double noise = 2.0 / System.Math.Sqrt(System.Math.Max(1u, average));
            double center = (pixelCount - 1) / 2.0;
            double sigma = System.Math.Max(1.0, pixelCount / 4.0);

            lock (NoiseSource)
            {
                for (int pixel = 0; pixel < pixelCount; pixel++)
                {
                    double distance = (pixel - center) / sigma;
                    double value = darkOffset + peak * System.Math.Exp(-0.5 * distance * distance) + noise * (NoiseSource.NextDouble() - 0.5);
                    spectrum[pixel] = System.Math.Min(adcMax, System.Math.Max(0.0, value));
                }
            }

            return spectrum;
        }

        /// <summary>
        /// Returns a simulated spectrum in percent (e.g. a transmission): the same bell-shaped
        /// profile over the pixels, peaking at <paramref name="levelPercent"/>, no value outside 0 to 100.
        /// </summary>
        /// <param name="pixelCount">Number of pixels.</param>
        /// <param name="levelPercent">Peak value in percent.</param>
        public static double[] GetSimulatedBetween0And100Spectrum(uint pixelCount, uint levelPercent)
        {
            var spectrum = new double[pixelCount];
            double center = (pixelCount - 1) / 2.0;
            double sigma = System.Math.Max(1.0, pixelCount / 4.0);

            for (int pixel = 0; pixel < pixelCount; pixel++)
            {
                double distance = (pixel - center) / sigma;
                spectrum[pixel] = System.Math.Min(100.0, levelPercent * System.Math.Exp(-0.5 * distance * distance));
            }

            return spectrum;
        }
    }
}
