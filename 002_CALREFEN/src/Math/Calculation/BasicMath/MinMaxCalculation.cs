/*
 * Finds the lowest and the highest point of a spectrum, each inside its own wavelength window,
 * refines each with a local quadratic fit, and reports their X and Y values plus the absolute X
 * and Y distance between them. OnRefresh declares one spectrum input and six scalar outputs and
 * returns warnings for reversed or zero-width windows without blocking the calculation.
 * OnCalculate clips each window to the measured wavelengths, scans for the raw extreme sample and
 * passes its index to GetExtremValue. Each side carries its own nullable reason, which
 * AddIfEnabled attaches to the outputs. The Gaussian helpers at the end form a separate path: a
 * baseline-corrected start guess refined by a Levenberg–Marquardt fit.
 */
using System;
using System.Threading;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using MathNet.Numerics;
using MathNet.Numerics.LinearRegression;
using System.Linq;
using System.Collections.Generic;

namespace CALREFEN.Math.Calculation.BasicMath
{
    using Math = System.Math;

    [Calculation("MinMax", "Spectral")]
    public class MinMaxCalculation : CalculationBase
    {
        public static class PropertyNames
        {
            public const string Range = "Range";
            public const string MinimumRangeStart = "MinimumRangeStart";
            public const string MinimumRangeEnd = "MinimumRangeEnd";
            public const string MaximumRangeStart = "MaximumRangeStart";
            public const string MaximumRangeEnd = "MaximumRangeEnd";

        }

        const string InputName = "Spectrum";

        public const string OutputMinimumYName = "Min Y";
        public const string OutputMinimumXName = "Min X";
        public const string OutputMaximumYName = "Max Y";
        public const string OutputMaximumXName = "Max X";
        const string OutputDistanceXName = "ΔX";
        const string OutputDistanceYName = "ΔY";

        /// <summary>
        /// Half-width of the quadratic fit window, as a percentage of the wavelength of the raw
        /// extremum; with 3 at 500 the window is 485 to 515, before clipping to the search window.
        /// </summary>
        [Property(PropertyNames.Range, "fit ranges in %", "General", "range in % around the extrema", 3)]
        public double Range { get; set; }

        /// <summary>
        /// Both windows are compared directly with WavelengthArray values, so they must be given in
        /// the same unit as the spectrum.
        /// </summary>
        [Property(PropertyNames.MinimumRangeStart, "start for minimum", "General", "start of interval to search minimum", 300)]
        public double MinimumRangeStart { get; set; }

        [Property(PropertyNames.MinimumRangeEnd, "end for minimum","General", "end of interval to search minimum", 800)]
        public double MinimumRangeEnd { get; set; }

        [Property(PropertyNames.MaximumRangeStart, "start for maximum", "General", "start of interval to search maximum", 300)]
        public double MaximumRangeStart { get; set; }

        [Property(PropertyNames.MaximumRangeEnd, "end for maximum","General", "end of interval to search maximum", 800)]
        public double MaximumRangeEnd { get; set; }

        protected override bool OnInit()
        {
            return true;
        }

        protected override void OnDeInit()
        {
        }

        /// <summary>
        /// Called again on each refresh, so inputs and outputs are re-declared every time; the
        /// warnings only report problems, and OnCalculate still runs with the same values.
        /// </summary>
        protected override ModelCheckResult[] OnRefresh()
        {
            var Warnings = new List<ModelCheckResult>();

            AddInput(InputName, ResultType.Spectrum);
            // A reversed window is not swapped later: with start 800 and end 300 inside the
            // spectrum, no wavelength satisfies both bounds in OnCalculate, so the minimum becomes
            // NaN and is flagged invalid.
            if (MinimumRangeStart > MinimumRangeEnd)
            {
                Warnings.Add(
                    CreateRefreshResult("Input start range of minimum interval is behind end range.",
                        PropertyNames.MinimumRangeStart, ModelCheckResultType.Warning));
            }
            if (Math.Abs(MinimumRangeStart - MinimumRangeEnd) < 1e-11) //use tolerance for double here
            {
                Warnings.Add(
                    CreateRefreshResult("Input start range of minimum interval equals end range.",
                        PropertyNames.MinimumRangeStart, ModelCheckResultType.Warning));
            }
            if (MaximumRangeStart > MaximumRangeEnd)
            {
                Warnings.Add(
                    CreateRefreshResult("Input start range of maximum interval is behind end range.",
                        PropertyNames.MaximumRangeStart, ModelCheckResultType.Warning));
            }
            if (Math.Abs(MaximumRangeStart - MaximumRangeEnd) < 1e-11) //use tolerance for double here
            {
                Warnings.Add(CreateRefreshResult("Input start range of maximum interval equals end range.",
                    PropertyNames.MaximumRangeStart, ModelCheckResultType.Warning));
            }

            // All outputs are annotated on the input spectrum; X outputs carry the Wavelength
            // flag, Y outputs the Value flag and the two distances the Info flag.
            AddOutput(OutputMinimumXName, ResultType.Double, "Minimum", new ResultTypeScalarExtendedInfo()
            {
                SpectrumAnnotation = SpectrumAnnotationFlags.OnInput | SpectrumAnnotationFlags.Wavelength,
            }, false, ResultSourceType.ProcessController);
            AddOutput(OutputMinimumYName, ResultType.Double, "Minimum", new ResultTypeScalarExtendedInfo()
            {
                SpectrumAnnotation = SpectrumAnnotationFlags.OnInput | SpectrumAnnotationFlags.Value,
            }, false, ResultSourceType.ProcessController);
            AddOutput(OutputMaximumXName, ResultType.Double, "Maximum", new ResultTypeScalarExtendedInfo()
            {
                SpectrumAnnotation = SpectrumAnnotationFlags.OnInput | SpectrumAnnotationFlags.Wavelength,
            }, false, ResultSourceType.ProcessController);
            AddOutput(OutputMaximumYName, ResultType.Double, "Maximum", new ResultTypeScalarExtendedInfo()
            {
                SpectrumAnnotation = SpectrumAnnotationFlags.OnInput | SpectrumAnnotationFlags.Value,
            }, false, ResultSourceType.ProcessController);
            AddOutput(OutputDistanceXName, ResultType.Double, "Distance", new ResultTypeScalarExtendedInfo()
            {
                SpectrumAnnotation = SpectrumAnnotationFlags.OnInput | SpectrumAnnotationFlags.Info,
            }, false, ResultSourceType.ProcessController);
            AddOutput(OutputDistanceYName, ResultType.Double, "Distance", new ResultTypeScalarExtendedInfo()
            {
                SpectrumAnnotation = SpectrumAnnotationFlags.OnInput | SpectrumAnnotationFlags.Info,
            }, false, ResultSourceType.ProcessController);

            return Warnings.ToArray();
        }

        protected override ResultCollection OnCalculate(ResultCollection inputs, CancellationToken cancellationToken)
        {
            var results = new ResultCollection();

            // A missing or non-spectrum input returns an empty collection, so no output is
            // produced at all rather than NaN values.
            var spectrumResult = GetInput(inputs, Inputs[InputName]) as ISpectrumResult;
            if (spectrumResult == null)
            {
                // Invalid input type
                return results;
            }

            var length = spectrumResult.Value.GetLength(0);
            var wavelengthArray = spectrumResult.Value.WavelengthArray;
            var spectrumArray = spectrumResult.Value;

            //throw, invalid wavelength order
            var srMinWavelength = wavelengthArray[0];
            // Only the first and last wavelengths are compared, so ascending order is assumed for
            // the samples in between rather than checked one by one.
            var srMaxWavelength = wavelengthArray[length - 1];
            if (srMinWavelength > srMaxWavelength)
            {
                throw new CalculationException("The input spectrum must contain ascending wavelength values.");
            }    

            double maximumX = double.NaN;
            double minimumY = double.NaN;
            InvalidOrUnsafeReasonFromCalculation? minimumInvalidOrUnsafeReason = null;

            double minimumX = double.NaN;
            double maximumY = double.NaN;
            InvalidOrUnsafeReasonFromCalculation? maximumInvalidOrUnsafeReason = null;

            // The window lies wholly outside the spectrum; for a spectrum from 350 to 750, a
            // window from 800 to 900 ends here with NaN outputs.
            if (MinimumRangeEnd < srMinWavelength || MinimumRangeStart > srMaxWavelength) //we're completely outside of the range
            {
                minimumInvalidOrUnsafeReason =
                    InvalidOrUnsafeReasonFromCalculation.Invalid_MinMax_SearchRangeOutsideMeasurementRange;
            }
            else
            {
                // Clipping example: spectrum 350 to 750 and window 300 to 800 give a search from
                // 350 to 750, and the block below flags it as reduced.
                var minSearchStart = Math.Max(MinimumRangeStart, srMinWavelength); //Always inside the range
                var minSearchEnd = Math.Min(MinimumRangeEnd, srMaxWavelength); //Always inside the range

                // This reason can still be replaced: by Invalid below when no sample is found, or
                // by FitFailed inside GetExtremValue.
                if (srMinWavelength > MinimumRangeStart || srMaxWavelength < MinimumRangeEnd)
                {
                    minimumInvalidOrUnsafeReason =
                        InvalidOrUnsafeReasonFromCalculation.Unsafe_MinMax_ReducedMinimumSearchRange;
                }

                // Starting at double.MaxValue means any sample in the window replaces it; if no
                // wavelength falls in the window, minimumIndex stays -1 and the outputs are
                // flagged invalid.
                minimumY = double.MaxValue;
                var minimumIndex = -1;

                // The strict comparison keeps the first of several equal minima, and a NaN sample
                // never wins because every comparison with NaN is false.
                for (int i = 0; i < length; ++i)
                {
                    if (wavelengthArray[i] >= minSearchStart
                        && wavelengthArray[i] <= minSearchEnd // we're searching inside the range
                        && minimumY > spectrumArray[i])
                    {
                        minimumY = spectrumArray[i];
                        minimumIndex = i;
                    }
                }

                // This happens when no sample lies between the clipped bounds, for example when
                // the window is narrower than the sample spacing or reversed.
                if (minimumIndex < 0)
                {
                    minimumY = double.NaN;
                    minimumInvalidOrUnsafeReason =
                        InvalidOrUnsafeReasonFromCalculation.Invalid_MinMax_SearchRangeOutsideMeasurementRange;
                }
                else
                    GetExtremValue((double[])wavelengthArray, (double[])spectrumArray,
                        minimumIndex, Range, false,
                        minSearchStart, minSearchEnd,
                        out minimumX, out minimumY, ref minimumInvalidOrUnsafeReason);
            }

            // Same steps as the minimum side, with the comparison reversed and the maximum window
            // properties.
            if (MaximumRangeEnd < srMinWavelength || MaximumRangeStart > srMaxWavelength) //we're completely outside of the range
            {
                maximumInvalidOrUnsafeReason =
                    InvalidOrUnsafeReasonFromCalculation.Invalid_MinMax_SearchRangeOutsideMeasurementRange;
            }
            else
            {
                var maxSearchStart = Math.Max(MaximumRangeStart, srMinWavelength); //Always inside the range
                var maxSearchEnd = Math.Min(MaximumRangeEnd, srMaxWavelength); //Always inside the range

                if (srMinWavelength > MaximumRangeStart || srMaxWavelength < MaximumRangeEnd)
                {
                    maximumInvalidOrUnsafeReason =
                        InvalidOrUnsafeReasonFromCalculation.Unsafe_MinMax_ReducedMinimumSearchRange;
                }

                // double.MinValue is the most negative finite double, so any finite sample in the
                // window replaces it.
                maximumY = double.MinValue;
                var maximumIndex = -1;

                // As for the minimum, the first of equal maxima is kept and NaN samples are
                // skipped.
                for (int i = 0; i < length; ++i)
                {
                    if (wavelengthArray[i] >= maxSearchStart
                        && wavelengthArray[i] <= maxSearchEnd
                        && maximumY < spectrumArray[i])
                    {
                        maximumY = spectrumArray[i];
                        maximumIndex = i;
                    }
                }
        
                if (maximumIndex < 0)
                {
                    maximumY = double.NaN;
                    maximumInvalidOrUnsafeReason =
                        InvalidOrUnsafeReasonFromCalculation.Invalid_MinMax_SearchRangeOutsideMeasurementRange;
                }
                else
                    GetExtremValue((double[])wavelengthArray, (double[])spectrumArray,
                        maximumIndex, Range, true,
                        maxSearchStart, maxSearchEnd,
                        out maximumX, out maximumY, ref maximumInvalidOrUnsafeReason);
            }

            // If either side failed, its X or Y is NaN, so the distance is NaN too and
            // AddIfEnabled marks it with a critical error.
            var distanceX = Math.Abs(maximumX - minimumX);
            var distanceY = Math.Abs(maximumY - minimumY);

            AddIfEnabled(Outputs[OutputMinimumYName], results, spectrumResult, minimumY, minimumInvalidOrUnsafeReason);
            AddIfEnabled(Outputs[OutputMinimumXName], results, spectrumResult, minimumX, minimumInvalidOrUnsafeReason);
            AddIfEnabled(Outputs[OutputMaximumYName], results, spectrumResult, maximumY, maximumInvalidOrUnsafeReason);
            AddIfEnabled(Outputs[OutputMaximumXName], results, spectrumResult, maximumX, maximumInvalidOrUnsafeReason);
            // The larger enum value of the two reasons is taken; when exactly one side has a
            // reason, that reason is used.
            AddIfEnabled(Outputs[OutputDistanceXName], results, spectrumResult, distanceX,
                maximumInvalidOrUnsafeReason == null || minimumInvalidOrUnsafeReason > maximumInvalidOrUnsafeReason ? minimumInvalidOrUnsafeReason : maximumInvalidOrUnsafeReason);
            AddIfEnabled(Outputs[OutputDistanceYName], results, spectrumResult, distanceY,
                maximumInvalidOrUnsafeReason == null || minimumInvalidOrUnsafeReason > maximumInvalidOrUnsafeReason ? minimumInvalidOrUnsafeReason : maximumInvalidOrUnsafeReason);

            return results;
        }

        /// <summary>
        /// PostProcess a single extreme value in a spectum curves
        /// </summary>
        /// <param name="xValues"></param>
        /// <param name="yValues"></param>
        /// <param name="centerIndex">starting point of algorithm</param>
        /// <param name="rangePercentage">the algorithm searches index within this range</param>
        /// <param name="maximum">find a maximum or minimum</param>
        /// <param name="searchRangeStart">avoid algorithm wander out of this start range</param>
        /// <param name="searchRangeEnd">avoid algorithm wander of out of this end range</param>
        /// <param name="extremumX">result excact x value</param>
        /// <param name="extremumY">result exact y value</param>
        static void GetExtremValue(double[] xValues, double[] yValues, int centerIndex, double rangePercentage, bool maximum,
            double searchRangeStart, double searchRangeEnd,
            out double extremumX, out double extremumY, ref InvalidOrUnsafeReasonFromCalculation? invalidOrUnsafeReason)
        {
            // Half-width in x units, taken from the raw extremum's wavelength: a center at 500
            // with 3 % gives 15, so the fit range is 485 to 515, limited further by the search
            // window.
            var intervalStepsFromCenter = xValues[centerIndex] / 100.0 * rangePercentage;

            var valueCount = xValues.Length;
            var intervalStart = centerIndex;
            var rangeStart = Math.Max(searchRangeStart, xValues[centerIndex] - intervalStepsFromCenter); // dont go outside wavelengths

            // Walks outward one neighbour at a time while the next x still lies inside the range;
            // this relies on the x values being ascending.
            while (intervalStart > 0 && xValues[intervalStart - 1] >= rangeStart)
            {
                --intervalStart; //find the wavelengths indexes within the range
            }

            var intervalEnd = centerIndex;
            var rangeEnd = Math.Min(searchRangeEnd, xValues[centerIndex] + intervalStepsFromCenter); // dont go outside wavelengths

            while (intervalEnd < valueCount - 1 && xValues[intervalEnd + 1] <= rangeEnd)
            {
                ++intervalEnd; //for centerindex, find the wavelengths indexes within the range
            }

            // A quadratic needs at least three points; with a sample spacing of 20 and a
            // half-width of 15, only the center fits and the raw sample is returned with
            // FitFailed.
            var intervalLength = intervalEnd - intervalStart + 1;
            if (intervalLength < 3)
            {
                //not even 3 points!
                extremumX = xValues[centerIndex];
                extremumY = yValues[centerIndex];
                invalidOrUnsafeReason = InvalidOrUnsafeReasonFromCalculation.Unsafe_MinMax_FitFailed;
                return;
            }
            var tempX = new double[intervalLength];
            var tempY = new double[intervalLength];

            Array.Copy(xValues, intervalStart, tempX, 0, intervalLength);
            Array.Copy(yValues, intervalStart, tempY, 0, intervalLength);
            // Fit.Polynomial returns the coefficients lowest order first, so the parabola is p[0]
            // + p[1]·x + p[2]·x², solved here by SVD.
            var p = Fit.Polynomial(tempX, tempY, 2, DirectRegressionMethod.Svd);

            // The vertex lies where the derivative p[1] + 2·p[2]·x is zero; for p = [10, -4, 0.5]
            // this gives x = 4 and y = 10 - 16 + 8 = 2.
            extremumX = -1 * p[1] / (2.0 * p[2]);
            extremumY = p[0] + p[1] * extremumX
                + p[2] * Math.Pow(extremumX, 2);

            // A maximum is rejected when the parabola opens upward, a minimum when it opens
            // downward, and either when the vertex falls outside the first and last fitted x; the
            // raw sample is used instead and replaces any earlier reason with FitFailed.
            if ((maximum && p[2] > 0) // maximum with wrong curv
                || (!maximum && p[2] < 0) // minimum with wrong curv
                || extremumX < tempX[0] || extremumX > tempX[intervalLength - 1]) // maximum outside of fit area... 
            {
                // something wrong, use centerIndex
                extremumX = xValues[centerIndex];
                extremumY = yValues[centerIndex];
                invalidOrUnsafeReason = InvalidOrUnsafeReasonFromCalculation.Unsafe_MinMax_FitFailed;
            }
        }

        /// <summary>
        /// Shared by all six outputs; a disabled output is skipped entirely, and each result gets
        /// its own clone of the output definition.
        /// </summary>
        private static void AddIfEnabled(OutputResultDefinition outputDefinition, ResultCollection results,
            IResult referenceResult, double value,
            InvalidOrUnsafeReasonFromCalculation? invalidOrUnsafeReason)
        {
            if (!outputDefinition.IsEnabled)
            {
                return;
            }

            var doubleResult = referenceResult.CreateDoubleResult(outputDefinition.Output.Clone(), value);
            if (double.IsNaN(value))
            {
                doubleResult.Error = CALREFEN.Common.Constants.ToleranceLevel.Critical;
            }

            // A null reason is stored as the enum's default value.
            doubleResult.InvalidOrUnsafeReason = invalidOrUnsafeReason.GetValueOrDefault();

            results.Add(doubleResult);
        }

        /// <summary>
        /// The fitted center x0 (parameter index 3) is taken as the extremum X; Y is the model
        /// evaluated there, so it includes the linear baseline as well as the Gaussian amplitude.
        /// </summary>
        public static void GetExtremValueGaussFit(double[] xValues, double[] yValues, int centerIndex, int fit_width, out double extremumX, out double extremumY)
        {
            var gaussFitParams = getGaussFit(xValues, yValues, centerIndex, fit_width);
            extremumX = gaussFitParams[3];
            extremumY = GaussFunc(gaussFitParams, extremumX);
        }
        /// <summary>
        /// Gaussian function for caculating minimum and maximum values roughly with Gaussian function.
        /// </summary>
        /// <param name="x">wavelength nm</param>
        /// <param name="a">Amplitude</param>
        /// <param name="b">k</param>
        /// <param name="y0">d</param>
        /// <param name="x0">Position of center xc</param>
        /// <param name="sigma">Std</param>
        /// <returns></returns>
        public static double GaussFunc(double x, double a, double b, double y0, double x0, double sigma)
        {
            return GaussFunc(new MathNet.Numerics.LinearAlgebra.Double.DenseVector(new[] { a, b, y0, x0, sigma }), x);
        }
        /// <summary>
        /// Parameter vector layout is [a, b, y0, x0, sigma]: a Gaussian of amplitude a around x0 on
        /// top of the line y0 + b·x. This (vector, x) signature is the one the nonlinear model in
        /// getGaussFitIntern is built from.
        /// </summary>
        private static double GaussFunc(MathNet.Numerics.LinearAlgebra.Vector<double> v, double x)
        {
            var t = x - v[3];
            t *= t;
            // Sigma only appears squared, so the fit may return it with either sign.
            var s = v[4] * v[4];
            return v[2] + v[1] * x + v[0] * Math.Exp(-t / (2 * s));
        }
        /// <summary>
        /// Gets the fitting parameters of the Gaussian equation around the maximum or minimum value.
        /// </summary>
        /// <param name="input_wavelengths">wavelength input</param>
        /// <param name="input_spectrum">spectrum input</param>
        /// <param name="fit_width">Fit width</param>
        /// <returns></returns>
        private static MathNet.Numerics.LinearAlgebra.Vector<double> getGaussFit(double[] input_wavelengths, double[] input_spectrum, int centerIndex, int fit_width = 4)
        {
            // The window takes fit_width points before the center and fit_width - 1 after it,
            // clamped to the array: center 10 with width 4 gives indices 6 to 13, and center 2
            // gives 0 to 5.
            int firstIdx = Math.Max(0, centerIndex - fit_width);
            int lastIdx = Math.Min(centerIndex + fit_width - 1, input_wavelengths.Length - 1);
            var fit_length = lastIdx - firstIdx + 1;

            double[] fit_wavelengths = new double[fit_length];
            double[] fit_signal = new double[fit_length];
            for (int i = 0; i < fit_length; i++)
            {
                fit_wavelengths[i] = input_wavelengths[i + firstIdx];
                fit_signal[i] = input_spectrum[i + firstIdx];
            }
            return getGaussFitIntern(fit_wavelengths, fit_signal);
        }
        private static MathNet.Numerics.LinearAlgebra.Vector<double> getGaussFitIntern(double[] fit_wavelengths, double[] fit_signal)
        {
            var wavelengthCount = fit_wavelengths.Length;
            var wavelength_range = fit_wavelengths[wavelengthCount - 1] - fit_wavelengths[0];
            // Straight line through the first and last points: for (0, 1) and (4, 9) the slope is
            // 2 and the offset is (1·4 - 9·0) / 4 = 1.
            var linear_offset = (fit_signal[0] * fit_wavelengths[wavelengthCount - 1] - fit_signal[wavelengthCount - 1] * fit_wavelengths[0]) / wavelength_range;
            var linear_slope = (fit_signal[wavelengthCount - 1] - fit_signal[0]) / wavelength_range;
            //	The Gaussian parameters are calculated from subtracted: the reference line of x[1] an x[N] and the source data[x]
            double[] subreferenced = new double[wavelengthCount];
            double[] abs_subreferenced = new double[wavelengthCount];
            for (var i = 0; i < wavelengthCount; i++)
            {
                // Subtracting that line isolates the peak or dip, and the absolute copy lets both
                // be found the same way.
                subreferenced[i] = fit_signal[i] - linear_slope * fit_wavelengths[i] - linear_offset;
                abs_subreferenced[i] = Math.Abs(subreferenced[i]);
            }

            // The largest absolute deviation marks the center guess, taking the first index on
            // ties; center_amplitude keeps its sign, so a dip starts with a negative amplitude.
            var maxloc = Array.IndexOf(abs_subreferenced, abs_subreferenced.Max());
            
            var center_amplitude = subreferenced[maxloc];
            var position_theor_center = fit_wavelengths[maxloc];
            var diff_center = new double[wavelengthCount];
            var half_max = 0.5 * abs_subreferenced[maxloc];
            // The score is the index distance from maxloc, plus wavelengthCount for any point
            // still above half maximum, so the minimum picks the nearest point at or below half
            // maximum.
            for (var i = 0; i < wavelengthCount; i++)
            {
                diff_center[i] = Math.Abs(i - maxloc);
                if (abs_subreferenced[i] > half_max) diff_center[i] += wavelengthCount;
            }
            var Mminloc = Array.IndexOf(diff_center, diff_center.Min());
            // The distance from center to half maximum is the half width at half maximum, √(2 ln
            // 2)·σ ≈ 1.177·σ; it is capped at a quarter of the span, so span 8 with a distance of
            // 2 gives min(2, 1.70) = 1.70.
            var sigma = Math.Min(Math.Abs(fit_wavelengths[wavelengthCount - 1] - fit_wavelengths[0]) / 4, Math.Abs(fit_wavelengths[maxloc] - fit_wavelengths[Mminloc]) / Math.Sqrt(2 * Math.Log(2)));
            // Parameters for the fitting equation
            var param = new[] { center_amplitude, linear_slope, linear_offset, position_theor_center, sigma };
            var x = MathNet.Numerics.LinearAlgebra.Vector<double>.Build.Dense(fit_wavelengths);
            var signal = MathNet.Numerics.LinearAlgebra.Vector<double>.Build.Dense(fit_signal);
            var f = MathNet.Numerics.Optimization.ObjectiveFunction.NonlinearModel(GaussFunc, x, signal);
            // Levenberg–Marquardt with initial damping 0.001 and all stopping tolerances at 1e-15,
            // starting from the estimated parameters; the returned point keeps the same parameter
            // order.
            var solver = new MathNet.Numerics.Optimization.LevenbergMarquardtMinimizer(0.001, 1e-15, 1e-15, 1e-15);
            var result = solver.FindMinimum(f, param);
            return result.MinimizingPoint; //Gauss fitting result
        }
    }
}
