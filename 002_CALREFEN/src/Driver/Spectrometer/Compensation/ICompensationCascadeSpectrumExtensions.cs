/*
 * Arithmetic and conversion helpers for cascade spectra. Each arithmetic method clones the
 * spectrum and changes only the clone's values, point by point. The input is left unchanged as
 * long as its Clone copies the values array, as CompensationCascadeSpectrum.Clone does. The loops
 * run over this spectrum's length, so the other operand must have at least as many points, and
 * points are matched by index, not by wavelength.
 */
using CALREFEN.Common.Data;
using CALREFEN.Driver.Spectrometer.Compensation.Wrapper;
using CALREFEN.Math.Compensation;

namespace CALREFEN.Driver.Spectrometer.Compensation
{
    public static class ICompensationCascadeSpectrumExtensions
    {
        #region Public Methods
        public static Spectrum ToSpectrum(this ICompensationCascadeSpectrum spectrum)
        {
            return new Spectrum(spectrum.Values, spectrum.Wavelengths);
        }

        public static ICompensationCascadeSpectrum SubstractBy(this ICompensationCascadeSpectrum spectrum, ICompensationCascadeSpectrum other)
        {
            var newSpectrum = spectrum.Clone();
            // Example: values 5 and 7 minus 1 and 2 give 4 and 5.
            for (int n = 0; n < newSpectrum.Values.Length; n++)
            {
                newSpectrum.Values[n] -= other.Values[n];
            }

            return newSpectrum;
        }

        public static ICompensationCascadeSpectrum DivideBy(this ICompensationCascadeSpectrum spectrum, double value)
        {
            var newSpectrum = spectrum.Clone();
            for (int n = 0; n < newSpectrum.Values.Length; n++)
            {
                // Double division never throws: dividing by zero gives infinity, or NaN where the
                // value is also zero.
                newSpectrum.Values[n] /= value;
            }

            return newSpectrum;
        }

        public static ICompensationCascadeSpectrum DivideBy(this ICompensationCascadeSpectrum spectrum, ICompensationCascadeSpectrum other)
        {
            var newSpectrum = spectrum.Clone();
            for (int n = 0; n < newSpectrum.Values.Length; n++)
            {
                // This is a per-point ratio; a zero in other yields infinity or NaN at that point.
                newSpectrum.Values[n] /= other.Values[n];
            }
            return newSpectrum;
        }

        public static ICompensationCascadeSpectrum MultiplyBy(this ICompensationCascadeSpectrum spectrum, double factor)
        {
            var newSpectrum = spectrum.Clone();
            for (int n = 0; n < newSpectrum.Values.Length; n++)
            {
                newSpectrum.Values[n] *= factor;
            }
            return newSpectrum;
        }

        public static ICompensationCascadeSpectrum MultiplyBy(this ICompensationCascadeSpectrum spectrum, double[] other)
        {
            var newSpectrum = spectrum.Clone();
            for (int n = 0; n < newSpectrum.Values.Length; n++)
            {
                newSpectrum.Values[n] *= other[n];
            }
            return newSpectrum;
        }

        public static ICompensationCascadeSpectrum Add(this ICompensationCascadeSpectrum spectrum, double[] other)
        {
            var newSpectrum = spectrum.Clone();
            for (int n = 0; n < newSpectrum.Values.Length; n++)
            {
                newSpectrum.Values[n] += other[n];
            }
            return newSpectrum;
        }

        public static ICompensationCascadeSpectrum Add(this ICompensationCascadeSpectrum spectrum, ICompensationCascadeSpectrum other)
        {
            var newSpectrum = spectrum.Clone();
            for (int n = 0; n < newSpectrum.Values.Length; n++)
            {
                newSpectrum.Values[n] += other.Values[n];
            }
            return newSpectrum;
        }

        public static ICompensationCascadeSpectrum InterpolateTo(this ICompensationCascadeSpectrum spectrum, double[] wavelengths)
        {
            // The wavelengths become the target grid, and the values for that grid are computed by
            // AdaptSpectrumToTargetLambdas.CalculateCubic from the current values and wavelengths.
            return spectrum.Clone(
                wavelengths,
                AdaptSpectrumToTargetLambdas.CalculateCubic(spectrum.Values, spectrum.Wavelengths, wavelengths));
        }

        public static ICompensationCascadeSpectrum ChangeTo(this ICompensationCascadeSpectrum spectrum, SignalType signalType)
        {
            // The method works on a clone, so the input keeps its signal type; the result is that
            // clone as SpectrumCompensationCascadeSpectrum, with only SignalType changed.
            var wrapper = (spectrum.Clone() as SpectrumCompensationCascadeSpectrum);
            wrapper.SignalType = signalType;
            return wrapper;
        }
        #endregion
    }
}
