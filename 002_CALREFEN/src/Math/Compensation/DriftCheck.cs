/*
 * Measures how far a band feature has shifted in wavelength between an original and a current
 * spectrum. Each spectrum is first put on a 950–1650 nm grid with 2 nm steps; cubic interpolation
 * is skipped if it already lies on that grid. The 1332–1444 nm stretch is then bridged by a
 * straight baseline, and the spectrum is divided by that baseline. A grid index of the feature is
 * picked and refined with a three-point parabola, and DriftCheckResult subtracts the two refined
 * wavelengths. DriftCheckOld keeps an earlier variant that finds the minimum inside 1372–1392 nm
 * itself, and it fills the same result types.
 */
using System.Linq;

using CALREFEN.Common.Data;
using CALREFEN.Math.Interpolation;

namespace CALREFEN.Math.Compensation
{
    public static class DriftCheck
    {
        /// <summary>
        /// Every wavelength equality test uses this tolerance, both the grid check and the search
        /// for 1332 and 1444 nm, so grid values must match almost exactly.
        /// </summary>
        private const double FloatingPointComparisonTolerance = 0.001d;
        /// <summary>
        /// With 950 to 1650 nm in 2 nm steps the grid has 351 points, and index i sits at 950 + 2i.
        /// For example, 1332 nm is index 191 and 1444 nm is index 247.
        /// </summary>
        private const double InterpolationStartLambda = 950d;
        private const double InterpolationEndLambda = 1650d;
        private const double InterpolationStepWidth = 2d;
        /// <summary>
        /// This is passed to WaveTrace.GetH2OPeakIndex as its width argument; it is not used
        /// anywhere else in this class.
        /// </summary>
        private const double DeltaLambdaH2o = 10d;

        /// <summary>
        /// Both spectra are resampled here, so GetH2oPosition is called with false to avoid a
        /// second pass. A null spectrum yields a null position, which makes Drift NaN.
        /// </summary>
        public static DriftCheckResult CheckH2oDrift(Spectrum originalSpectrum, Spectrum currentSpectrum)
        {
            var lOriginal = InterpolateSpectrum(originalSpectrum);
            var lCurrent = InterpolateSpectrum(currentSpectrum);

            var drift = new DriftCheckResult
            {
                OriginalSpectrumH2oPosition = GetH2oPosition(lOriginal, false),
                CurrentSpectrumH2oPosition = GetH2oPosition(lCurrent, false),
            };

            return drift;
        }

        private static Spectrum InterpolateSpectrum(Spectrum spectrum)
        {
            if (spectrum == null) return null;

            // This is the fast path: a spectrum whose ends already match the grid is only checked
            // point by point and is not resampled.
            if (System.Math.Abs(spectrum.StartWavelength - InterpolationStartLambda) < FloatingPointComparisonTolerance
                && System.Math.Abs(spectrum.EndWavelength - InterpolationEndLambda) < FloatingPointComparisonTolerance)
            {
                bool firstXIsMatch = true;
                // Each wavelength except the last is compared with 950 + 2i, and a single mismatch
                // forces full interpolation.
                for (int i = 0; i < spectrum.WavelengthArray.Data[0].Length - 1; i++)
                {
                    if (System.Math.Abs(spectrum.WavelengthArray[i] - (InterpolationStartLambda + (i * InterpolationStepWidth))) > FloatingPointComparisonTolerance)
                    {
                        firstXIsMatch = false;
                    }
                }

                if (firstXIsMatch)
                {
                    // The same instance is returned, not a copy. The baseline step clones before
                    // writing, so the caller's data stays untouched.
                    return spectrum;
                }
            }

            // The spectrum is resampled onto the fixed grid with cubic interpolation, and a new
            // Spectrum is built from the algorithm's outputs.
            var interpol = new PrepareSpectrumAlgorithm
            (
                spectrum,
                InterpolationStartLambda,
                InterpolationEndLambda,
                InterpolationStepWidth,
                InterpolationType.Cubic
            );

            interpol.Calculate();

            return new Spectrum(interpol.OutputSpectrum, interpol.OutputWavelengthArray);
        }

        public static DriftCheckH2oPositionCalculationResult GetH2oPosition(double[] xValues, double[] yValues)
        {
            // The Spectrum constructor takes the y values first and the x values second. This
            // overload always interpolates, because the default of interpolateInput is true.
            return GetH2oPosition(new Spectrum(yValues, xValues));
        }

        public static DriftCheckH2oPositionCalculationResult GetH2oPosition(Spectrum spectrum, bool interpolateInput = true)
        {
            if (spectrum == null) return null;

            var tInterpolatedSpectrum = interpolateInput ? InterpolateSpectrum(spectrum) : spectrum;

            var result = new DriftCheckH2oPositionCalculationResult
            {
                InputSpectrum = tInterpolatedSpectrum,
            };

            // The input is divided by its own copy with the band region bridged by a straight
            // line. Outside 1332–1444 nm both operands hold the same values, so the band is
            // compared against that line.
            result.InterpolatedSpectrumWithoutH2o = GetInterpolatedSpectrumWithoutH2o(result.InputSpectrum);
            result.H2oReflectionSpectrum = result.InputSpectrum / result.InterpolatedSpectrumWithoutH2o;

            // Only the first row of wavelengths and values is used.
            var x = result.H2oReflectionSpectrum.WavelengthArray.Data.First();
            var y = result.H2oReflectionSpectrum.Data.First();

            int length = x.GetLength(0);
            // A negative index means no feature was found, and the result is returned with only
            // RPInt set.
            int index = WaveTrace.GetH2OPeakIndex(x, y, length, DeltaLambdaH2o);

            // In this class RPInt holds the grid index. DriftCheckOld stores the minimum value in
            // the same property.
            result.RPInt = index;
            if (index < 0)
            {
                return result;
            }

            result.LambdaInt = x[index];
            // Index 0 has no left neighbour for the parabola. Both early returns leave LambdaExtr
            // at 0, which Drift rejects through its <= 0 test.
            if (index < 1)
            {
                return result;
            }

            // A parabola through the index and its two neighbours gives the vertex offset h(y[i-1]
            // - y[i+1]) / (2 · second difference). For example, with h = 2 and values 0.98, 0.95,
            // 0.97, Deriv2 = 0.05/4 = 0.0125 and LambdaExtr = LambdaInt + 0.01/0.05 = LambdaInt +
            // 0.2 nm.
            double h = result.H2oReflectionSpectrum.WavelengthArray[index] - result.H2oReflectionSpectrum.WavelengthArray[index - 1];
            result.Deriv2 = (result.H2oReflectionSpectrum[index - 1] - (2 * result.H2oReflectionSpectrum[index]) + result.H2oReflectionSpectrum[index + 1]) / System.Math.Pow(h, 2);
            result.LambdaExtr = result.LambdaInt + ((result.H2oReflectionSpectrum[index - 1]) - result.H2oReflectionSpectrum[index + 1]) / (2 * h * result.Deriv2);

            return result;
        }

        private static Spectrum GetInterpolatedSpectrumWithoutH2o(Spectrum input)
        {
            // GetWavelengthPosition returns -1 when a wavelength is not on the grid, so this step
            // relies on the input holding exact 1332 and 1444 nm points.
            var idx1 = GetWavelengthPosition(input, 1332);
            var idx2 = GetWavelengthPosition(input, 1444);

            var start = input[idx1];
            // The name notwithstanding, step is the total rise between the two anchors; it is
            // divided by the index span inside the loop.
            var step = (input[idx2] - start);

            var output = input.Clone();

            // Only points strictly between the anchors are replaced. For example, with idx1 191,
            // idx2 247, start 0.9 and end 0.8, index 219 becomes 0.9 + 28 · (-0.1) / 56 = 0.85.
            for (int i = idx1 + 1; i < idx2; i++)
            {
                output[i] = start + ((i - idx1) * step / (idx2 - idx1));
            }

            return output;
        }

        private static int GetWavelengthPosition(Spectrum spectrum, double wavelength)
        {
            // The search is a linear scan that returns the first position within tolerance, or -1
            // if there is none.
            for (int lambdaPos = 0; lambdaPos < spectrum.Length; lambdaPos++)
            {
                if (System.Math.Abs(spectrum.WavelengthArray[lambdaPos] - wavelength) < DriftCheck.FloatingPointComparisonTolerance)
                {
                    return lambdaPos;
                }
            }
            return -1;
        }
    }

    /// <summary>
    /// This holds the intermediate spectra and band estimates for one spectrum. LambdaExtr is the
    /// value DriftCheckResult compares.
    /// </summary>
    public class DriftCheckH2oPositionCalculationResult
    {
        public Spectrum InputSpectrum { get; set; }
        public Spectrum InterpolatedSpectrumWithoutH2o { get; set; }
        public Spectrum H2oReflectionSpectrum { get; set; }
        public double RPInt { get; set; }
        public double LambdaInt { get; set; }
        /// <summary>
        /// Deriv2 is the central second difference at the chosen index; it is also the divisor of
        /// the vertex correction.
        /// </summary>
        public double Deriv2 { get; set; }
        public double LambdaExtr { get; set; }
    }

    /// <summary>
    /// Prevent code removal
    /// </summary>
    [System.Obsolete("This old implementation of the waterband detection algorithm remains only for implementation comparisons!")]
    public static class DriftCheckOld
    {
        /// <summary>The floating point comparison tolerance</summary>
        private const double FloatingPointComparisonTolerance = 0.001;

        /// <summary>The interpolation start lambda nm</summary>
        private const double InterpolationStartLambda = 950;

        /// <summary>The interpolation end lambda nm</summary>
        private const double InterpolationEndLambda = 1650;

        /// <summary>The interpolation step width</summary>
        private const double InterpolationStepWidth = 2;

        /// <summary>The delta lambda h2o</summary>
        private const double DeltaLambdaH2o = 10;

        /// <summary>The lambda h2o</summary>
        private const double LambdaH2o = 1382;

        /// <summary>
        /// Checks for water band drift.
        /// </summary>
        /// <param name="originalSpectrum">The original spectrum.</param>
        /// <param name="currentSpectrum">The current spectrum.</param>
        /// <returns></returns>
        public static DriftCheckResult CheckH2oDrift(Spectrum originalSpectrum, Spectrum currentSpectrum)
        {
            var lOriginal = InterpolateSpectrum(originalSpectrum);
            var lCurrent = InterpolateSpectrum(currentSpectrum);

            var drift = new DriftCheckResult
            {
                OriginalSpectrumH2oPosition = GetH2oPosition(lOriginal, false),
                CurrentSpectrumH2oPosition = GetH2oPosition(lCurrent, false),
            };

            return drift;
        }

        /// <summary>
        /// Interpolates the spectrum.
        /// </summary>
        /// <param name="spectrum">The spectrum.</param>
        /// <returns></returns>
        private static Spectrum InterpolateSpectrum(Spectrum spectrum)
        {
            if (spectrum == null) return null;

            if (System.Math.Abs(spectrum.StartWavelength - InterpolationStartLambda) < FloatingPointComparisonTolerance
                && System.Math.Abs(spectrum.EndWavelength - InterpolationEndLambda) < FloatingPointComparisonTolerance)
            {
                // in this case we only have to make sure that we have all lambda values stepping by 2 (and we do NOT interpolate!!!)
                bool firstXIsMatch = true;
                for (int i = 0; i < spectrum.WavelengthArray.Data[0].Length - 1; i++)
                {
                    if (System.Math.Abs(spectrum.WavelengthArray[i] - (InterpolationStartLambda + (i * InterpolationStepWidth))) > FloatingPointComparisonTolerance)
                    {
                        firstXIsMatch = false;
                    }
                }

                if (firstXIsMatch)
                {
                    return spectrum;
                }
            }

            var interpol = new PrepareSpectrumAlgorithm
            (
                spectrum,
                InterpolationStartLambda,
                InterpolationEndLambda,
                InterpolationStepWidth,
                InterpolationType.Cubic
            );

            interpol.Calculate();

            return new Spectrum(interpol.OutputSpectrum, interpol.OutputWavelengthArray);
        }

        /// <summary>
        /// Gets the h2o position.
        /// </summary>
        /// <param name="xValues">The x values.</param>
        /// <param name="yValues">The y values.</param>
        /// <returns>The h2o position</returns>
        public static DriftCheckH2oPositionCalculationResult GetH2oPosition(double[] xValues, double[] yValues)
        {
            return GetH2oPosition(new Spectrum(yValues, xValues));
        }

        /// <summary>
        /// Gets the h2o position.
        /// </summary>
        /// <param name="spectrum">The spectrum.</param>
        /// <param name="interpolateInput">if set to <c>true</c> [interpolate input].</param>
        /// <returns>The h2o position</returns>
        public static DriftCheckH2oPositionCalculationResult GetH2oPosition(Spectrum spectrum, bool interpolateInput = true)
        {
            if (spectrum == null) return null;

            var tInterpolatedSpectrum = interpolateInput ? InterpolateSpectrum(spectrum) : spectrum;

            var result = new DriftCheckH2oPositionCalculationResult
            {
                InputSpectrum = tInterpolatedSpectrum,
            };

            result.InterpolatedSpectrumWithoutH2o = GetInterpolatedSpectrumWithoutH2o(result.InputSpectrum);
            result.H2oReflectionSpectrum = result.InputSpectrum / result.InterpolatedSpectrumWithoutH2o;

            var x = result.H2oReflectionSpectrum.WavelengthArray.Data.First();

            // The search window is the grid points from 1372 to 1392 nm, which is LambdaH2o ±
            // DeltaLambdaH2o. First and Last throw InvalidOperationException if no grid point
            // falls inside it.
            var lowerLimit = x.First(p => p >= 1372);
            var upperLimit = x.Last(p => p <= 1392); ;

            var lowerPosition = GetWavelengthPosition(result.H2oReflectionSpectrum, lowerLimit);
            var upperPosition = GetWavelengthPosition(result.H2oReflectionSpectrum, upperLimit);

            int index = 0;
            double minValue = double.MaxValue;
            // The strict comparison keeps the earliest index when several points share the
            // minimum.
            for (int i = lowerPosition; i <= upperPosition; i++)
            {
                if (result.H2oReflectionSpectrum[i] < minValue)
                {
                    minValue = result.H2oReflectionSpectrum[i];
                    index = i;
                }
            }

            // Here RPInt receives the minimum quotient value rather than an index.
            result.RPInt = minValue;
            result.LambdaInt = result.H2oReflectionSpectrum.WavelengthArray[index];
            double h = result.H2oReflectionSpectrum.WavelengthArray[index] - result.H2oReflectionSpectrum.WavelengthArray[index - 1];
            result.Deriv2 = (result.H2oReflectionSpectrum[index - 1] - (2 * result.RPInt) + result.H2oReflectionSpectrum[index + 1]) / System.Math.Pow(h, 2);
            result.LambdaExtr = result.LambdaInt + ((result.H2oReflectionSpectrum[index - 1]) - result.H2oReflectionSpectrum[index + 1]) / (2 * h * result.Deriv2);

            return result;
        }

        private static Spectrum GetInterpolatedSpectrumWithoutH2o(Spectrum input)
        {
            var idx1 = GetWavelengthPosition(input, 1332);
            var idx2 = GetWavelengthPosition(input, 1444);

            var start = input[idx1];
            var step = (input[idx2] - start);

            var output = input.Clone();

            for (int i = idx1 + 1; i < idx2; i++)
            {
                output[i] = start + ((i - idx1) * step / (idx2 - idx1));
            }

            return output;
        }

        private static int GetWavelengthPosition(Spectrum spectrum, double wavelength)
        {
            for (int lambdaPos = 0; lambdaPos < spectrum.Length; lambdaPos++)
            {
                if (System.Math.Abs(spectrum.WavelengthArray[lambdaPos] - wavelength) < DriftCheckOld.FloatingPointComparisonTolerance)
                {
                    return lambdaPos;
                }
            }
            return -1;
        }
    }

    /// <summary>
    /// The drift check result.
    /// </summary>
    public class DriftCheckResult
    {
        /// <summary>
        /// Gets the drift.
        /// </summary>
        public double Drift
        {
            get
            {
                // A missing position on either side makes the drift undefined.
                if (this.OriginalSpectrumH2oPosition == null || this.CurrentSpectrumH2oPosition == null)
                {
                    return double.NaN;
                }

                // Non-positive wavelengths come from the early returns that leave LambdaExtr at 0.
                // A NaN refinement passes this test but still yields NaN in the subtraction.
                if (this.Orig <= 0 || this.Current <= 0)
                {
                    return double.NaN;
                }

                // The result is positive when the band in the current spectrum lies at a longer
                // wavelength than in the original.
                return this.Current - this.Orig;
            }
        }

        /// <summary>
        /// Gets the orig.
        /// </summary>
        public double Orig
        {
            get
            {
                // This is NaN only when no position was stored; otherwise it is the refined
                // wavelength, which can be 0 after an early return.
                return this.OriginalSpectrumH2oPosition?.LambdaExtr ?? double.NaN;
            }
        }

        /// <summary>
        /// Gets the current.
        /// </summary>
        public double Current
        {
            get
            {
                return this.CurrentSpectrumH2oPosition?.LambdaExtr ?? double.NaN;
            }
        }

        /// <summary>
        /// Gets or sets the original spectrum h2o position.
        /// </summary>
        public DriftCheckH2oPositionCalculationResult OriginalSpectrumH2oPosition { get; set; }

        /// <summary>
        /// Gets or sets the current spectrum h2o position.
        /// </summary>
        public DriftCheckH2oPositionCalculationResult CurrentSpectrumH2oPosition { get; set; }
    }
}
