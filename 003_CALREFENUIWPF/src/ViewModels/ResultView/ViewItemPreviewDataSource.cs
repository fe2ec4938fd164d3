/*
 * Generates preview data for the result view items from the product definition and fixed built-in
 * shapes. Result descriptions come from the product's enabled outputs and can be rewritten to
 * global ids. Evaluation descriptions supply tolerance limits, and GetEvalRange and the
 * Generate*Value helpers turn those limits into value ranges. Trends and clustered trends are
 * Akima-interpolated from short fixed shapes across that range. Spectra come from a lazily built,
 * lock-guarded cache of simulated spectra, and time range selector runs and units are placed at
 * fixed fractions of the requested interval.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;
using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Utility;
using CALREFEN.Driver.Spectrometer.Simulation;
using CALREFEN.Math;
using CALREFEN.Math.Calculation;
using CALREFEN.Math.Interpolation;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Product;
using CALREFEN.Toolkit.ResultView;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    /// <summary>
    /// Request ids, run and unit ids, point indices and product name lists passed in do not change
    /// the generated data. Results are looked up only by result id, which is global or local
    /// depending on UseGlobalIds.
    /// </summary>
    public class ViewItemPreviewDataSource : 
        IViewItemPreviewDataSource
    {
        /// <summary>
        /// Filled once by InitPreviewSpectra and null until the first spectrum request. Each inner
        /// list is a group of three simulated spectra, and groups are handed out by the position of
        /// the requested result.
        /// </summary>
        protected List<List<Spectrum>> PreviewSpectra;

        public IProductDefinition Product { get; }
        public bool UseGlobalIds { get; }
        /// <summary>
        /// Tolerance level for values that no evaluation description judges: Ok inside the process,
        /// OutsideDataDomainError otherwise. It is re-read on every access, so it follows
        /// UserInterface.IsInProcess at call time.
        /// </summary>
        public static ToleranceLevel DefaultToleranceLevel => !UserInterface.IsInProcess ? ToleranceLevel.OutsideDataDomainError : ToleranceLevel.Ok;

        /// <summary>
        /// Guards the one-time build of PreviewSpectra so that concurrent spectrum requests build
        /// it only once.
        /// </summary>
        private readonly object _initPreviewSpectraLock = new();
        /// <summary>
        /// Product must be a ProductDefinition at run time, because the result selector methods
        /// cast it. UseGlobalIds decides whether ids are matched as global or local ids in every
        /// lookup.
        /// </summary>
        public ViewItemPreviewDataSource(IProductDefinition product, bool useGlobalIds)
        {
            Product = product;
            UseGlobalIds = useGlobalIds;
        }

        /// <summary>
        /// Searches the same description list the result selector returns, so with UseGlobalIds the
        /// id must be a global one. The list is rebuilt on every call, and null is returned when
        /// nothing matches.
        /// </summary>
        protected ResultDescription GetResultDescription(Guid resultId)
        {
            return GetResultSelectorViewItemData(Guid.Empty, Guid.Empty, 10000).ResultDescriptions.FirstOrDefault(x => resultId == x.ResultID);
        }

        /// <summary>
        /// Filters the selector's description list by the given ids. The result keeps the
        /// selector's order, not the order of resultIds, and unknown ids are dropped.
        /// </summary>
        protected List<ResultDescription> GetResultDescriptions(List<Guid> resultIds)
        {
            return GetResultSelectorViewItemData(Guid.Empty, Guid.Empty, 10000).ResultDescriptions.Where(x => resultIds.Contains(x.ResultID)).ToList();
        }

        /// <summary>
        /// Returns the first evaluation description whose Result carries the id, compared as
        /// GlobalResultId or ResultID depending on UseGlobalIds. Descriptions without a Result are
        /// skipped, and null is returned when none matches.
        /// </summary>
        protected EvaluationDescription GetEvaluationDescription(Guid resultId)
        {
            var evaluationDescriptions = Product.Current.EvaluationSetting.EvaluationDescriptions;
            return UseGlobalIds ?
                evaluationDescriptions.FirstOrDefault(x => x.Result != null && x.Result.GlobalResultId == resultId) :
                evaluationDescriptions.FirstOrDefault(x => x.Result != null && x.Result.ResultID == resultId);
        }

        public void CancelRequest(Guid requestId)
        {
        }

        /// <summary>
        /// Stretches four key clusters across maxClusterCount points. The raw cluster numbers are
        /// percentages of the range from GetEvalRange, so the shape fits any tolerance band. Each
        /// interpolated point then gets a name, position, time stamp, count and tolerance state.
        /// </summary>
        public ClusteredTrendViewItemData GetClusteredTrendViewItemData(Guid requestId, Guid resultId, DateTime time, TrendClustering clustering, ClusteredTrendDataPointKind mainData, List<string> productNames = null, int maxClusterCount = 10000)
        {
            var resultDescription = GetResultDescription(resultId);
            var evalDesc = GetEvaluationDescription(resultId) as NumericalEvaluationDescription;
            GetEvalRange(evalDesc, out var min, out var max);
            // One percent of the evaluation range. With the default range 0..100, delta is 1 and
            // the raw cluster numbers pass through unchanged.
            var delta = (max - min) / 100;
            // Key clusters in percent of the range. Numbers outside 0..100, such as a Minimum of
            // -19 or a Maximum of 108, map below min or above max.
            var clusterData = new[]
            {
                new ClusterData
                {
                    First = 20,
                    Minimum = 10,
                    Average = 50,
                    Median = 55,
                    Sigma = 12,
                    Last = 70,
                    Maximum = 80
                },
                new ClusterData
                {
                    First = 60,
                    Minimum = 13,
                    Average = 52,
                    Median = 57,
                    Sigma = 13,
                    Last = 90,
                    Maximum = 108
                },
                new ClusterData
                {
                    First = 46,
                    Minimum = -19,
                    Average = 54,
                    Median = 59,
                    Sigma = 11,
                    Last = 78,
                    Maximum = 85
                },
                new ClusterData
                {
                    First = 70,
                    Minimum = 25,
                    Average = 51,
                    Median = 56,
                    Sigma = 15,
                    Last = 29,
                    Maximum = 74
                }
            };
            // Interpolation abscissae 0, 1, 2 and 3, one per key cluster.
            double[] numbers = clusterData.Select((x, i) => (double)i).ToArray();
            double[] firsts = clusterData.Select(x => min + delta * x.First).ToArray();
            double[] minimums = clusterData.Select(x => min + delta * x.Minimum).ToArray();
            double[] averages = clusterData.Select(x => min + delta * x.Average).ToArray();
            double[] medians = clusterData.Select(x => min + delta * x.Median).ToArray();
            // Sigma is a spread rather than a position, so it is scaled by delta without the min
            // offset. A Sigma of 12 over the range 20..120 stays 12 instead of becoming 32.
            double[] sigmas = clusterData.Select(x => delta * x.Sigma).ToArray();
            double[] lasts = clusterData.Select(x => min + delta * x.Last).ToArray();
            double[] maximums = clusterData.Select(x => min + delta * x.Maximum).ToArray();

            // Preallocated for exactly maxClusterCount entries. The array indices holds the
            // fractional positions at which all seven series are sampled.
            var interpolatedClusterData = new List<ClusterData>(maxClusterCount);
            var indices = new double[maxClusterCount];
            for (var i = 0; i < maxClusterCount; i++)
            {
                // Spreads the sample positions evenly from 0 to the last key index. With four
                // clusters and 10000 points, i = 0 gives 0, i = 3333 gives 1.0 and i = 9999 gives
                // 3. The clamp keeps rounding inside 0..3.
                indices[i] = System.Math.Max(0, System.Math.Min(clusterData.Length - 1, (clusterData.Length - 1) * (double)i / (maxClusterCount - 1)));
            }
            // Each series is interpolated on its own over the same positions, so the seven output
            // arrays line up index by index.
            AkimaInterpolation.Calculate(numbers, firsts, indices, out var firstValues);
            AkimaInterpolation.Calculate(numbers, minimums, indices, out var minValues);
            AkimaInterpolation.Calculate(numbers, averages, indices, out var averageValues);
            AkimaInterpolation.Calculate(numbers, medians, indices, out var medianValues);
            AkimaInterpolation.Calculate(numbers, sigmas, indices, out var sigmaValues);
            AkimaInterpolation.Calculate(numbers, lasts, indices, out var lastValues);
            AkimaInterpolation.Calculate(numbers, maximums, indices, out var maxValues);
            for (var i = 0; i < maxClusterCount; i++)
            {
                interpolatedClusterData.Add(new ClusterData
                {
                    First = firstValues[i],
                    Minimum = minValues[i],
                    Average = averageValues[i],
                    Median = medianValues[i],
                    Sigma = sigmaValues[i],
                    Last = lastValues[i],
                    Maximum = maxValues[i]
                });
            }

            // Chooses which statistic becomes the plotted Value of every point. A kind not listed
            // here leaves Value unset.
            switch (mainData)
            {
                case ClusteredTrendDataPointKind.Minimum:
                    foreach (var item in interpolatedClusterData)
                    {
                        item.Value = item.Minimum;
                    }

                    break;
                case ClusteredTrendDataPointKind.Maximum:
                    foreach (var item in interpolatedClusterData)
                    {
                        item.Value = item.Maximum;
                    }

                    break;
                case ClusteredTrendDataPointKind.Average:
                    foreach (var item in interpolatedClusterData)
                    {
                        item.Value = item.Average;
                    }

                    break;
                case ClusteredTrendDataPointKind.Median:
                    foreach (var item in interpolatedClusterData)
                    {
                        item.Value = item.Median;
                    }

                    break;
            }

            // Explicit clustering reports its own Count for each cluster. Any other mode, or a
            // null clustering, reports 50.
            var clusterCount = clustering != null && clustering.TrendClusteringMode == TrendClusteringMode.Explicit ? clustering.Count : 50;
            for (var i = 0; i < interpolatedClusterData.Count; i++)
            {
                var item = interpolatedClusterData[i];
                // Names are consecutive four-digit numbers, positions step by 100 mm and time
                // stamps by one day from a fixed base. Point i therefore lies i days and i * 100
                // mm after the first.
                item.ClusterName = $"{815 + i:D4}";
                item.PositionMm = i * 100;
                item.TimeStamp = new DateTime(2005, 12, 1) + TimeSpan.FromDays(i);
                item.Count = clusterCount;
                item.EvaluationData = evalDesc;
                // Without an evaluation description the point gets DefaultToleranceLevel. The same
                // level is also passed to Evaluate.
                item.Error = evalDesc?.Evaluate(item.Value, DefaultToleranceLevel) ?? DefaultToleranceLevel;
            }

            return new ClusteredTrendViewItemData(resultDescription, interpolatedClusterData);
        }

        /// <summary>
        /// Forwards with the current UTC time in place of the range. The generated clusters depend
        /// on neither.
        /// </summary>
        public ClusteredTrendViewItemData GetClusteredTrendViewItemData(Guid requestId, Guid resultId, DateTimeRange timeRange, TrendClustering clustering, ClusteredTrendDataPointKind mainData, List<string> productNames = null, int maxClusterCount = 10000)
        {
            return GetClusteredTrendViewItemData(requestId, resultId, CalrefenDateTime.UtcNow, clustering, mainData, productNames, maxClusterCount);
        }

        public DoubleViewItemData GetDoubleViewItemData(Guid resultId, Guid runId, string unitId, DateTime unitCreateTime, int pointIndex)
        {
            // Results without a numerical evaluation description get a fixed value tagged with
            // DefaultToleranceLevel.
            if (GetEvaluationDescription(resultId) is not NumericalEvaluationDescription evalDesc)
            {
                return new DoubleViewItemData(new DoubleResult(78.0215) { Error = DefaultToleranceLevel });
            }

            // Picks a value between the description's upper and lower limits. NaN means that no
            // limit at all was set.
            var value = GenerateValidScalarValue(evalDesc.MaxErrorValue, evalDesc.MaxWarningValue, evalDesc.NominalValue, evalDesc.MinWarningValue, evalDesc.MinErrorValue);
            // If no value could be derived, the fixed fallback is shown and marked Ok inside the
            // process, OutsideDataDomainError otherwise. A derived value is marked Ok without
            // calling Evaluate.
            var result = new DoubleResult(!double.IsNaN(value) ? value : 78.0215)
            {
                Error = !double.IsNaN(value) || UserInterface.IsInProcess ? ToleranceLevel.Ok : ToleranceLevel.OutsideDataDomainError,
                EvaluationData = evalDesc
            };

            return new DoubleViewItemData(result);
        }

        /// <summary>
        /// Takes the midpoint of an upper and a lower bound. The upper bound prefers the warning
        /// limit over the error limit. The lower bound prefers the nominal value, then the minimum
        /// warning, then the minimum error. With maxWarning 10 and nominal 6 the result is 8; with
        /// only maxError 5 it is 4; with nothing set it is NaN.
        /// </summary>
        private static double GenerateValidScalarValue(double maxError, double maxWarning, double nominal, double minWarning, double minError)
        {
            var effectiveMax = !double.IsNaN(maxWarning) ? maxWarning : !double.IsNaN(maxError) ? maxError : double.NaN;
            var effectiveMin = !double.IsNaN(nominal) ? nominal : !double.IsNaN(minWarning) ? minWarning : !double.IsNaN(minError) ? minError : double.NaN;

            // When only one bound exists, the result is one unit inside it. For example, only
            // minError 2 gives 3.
            if (double.IsNaN(effectiveMax))
            {
                if (double.IsNaN(effectiveMin))
                    return double.NaN;

                return effectiveMin + 1;
            }

            if (double.IsNaN(effectiveMin))
                return effectiveMax - 1;

            return (effectiveMax + effectiveMin) / 2;
        }

        public PolarViewItemData GetPolarViewItemData(Guid resultId, Guid runId, string unitId, DateTime unitCreateTime, int pointIndex)
        {
            // Complex results without a complex evaluation description get a fixed real value
            // tagged with DefaultToleranceLevel.
            if (GetEvaluationDescription(resultId) is not ComplexEvaluationDescription evalDesc)
            {
                return new PolarViewItemData(new ComplexResult(new Complex(7.80215, 0)) { Error = DefaultToleranceLevel });
            }

            var magnitude = GenerateValidScalarValue(evalDesc.MaxErrorMagnitudeValue, evalDesc.MaxWarningMagnitudeValue, evalDesc.NominalMagnitudeValue, evalDesc.MinWarningMagnitudeValue, evalDesc.MinErrorMagnitudeValue);
            // Phase limits are in degrees and may wrap past 360, so they go through the wrapping
            // variant of the helper.
            var phase = GenerateValidPhaseValue(evalDesc.MaxErrorPhaseValue, evalDesc.MaxWarningPhaseValue, evalDesc.NominalPhaseValue, evalDesc.MinWarningPhaseValue, evalDesc.MinErrorPhaseValue);
            // Degrees are converted to radians for Complex.FromPolarCoordinates. If magnitude or
            // phase is missing, both parts become NaN and the fallback below is used.
            var value = !double.IsNaN(magnitude) && !double.IsNaN(phase)
                ? Complex.FromPolarCoordinates(magnitude, phase * System.Math.PI / 180)
                : new Complex(double.NaN, double.NaN);
            // Testing only the real part is enough, because the missing case sets both parts to
            // NaN. The Error rule is the same as for scalar values.
            var result = new ComplexResult(!double.IsNaN(value.Real) ? value : new Complex(7.80215, 0))
            {
                Error = !double.IsNaN(value.Real) || UserInterface.IsInProcess ? ToleranceLevel.Ok : ToleranceLevel.OutsideDataDomainError,
                EvaluationData = evalDesc
            };

            return new PolarViewItemData(result);
        }

        /// <summary>
        /// Uses the same bound choice and midpoint as GenerateValidScalarValue, except that an
        /// upper bound below the lower one is moved up by 360 degrees. With maxWarning 10 and
        /// nominal 350, the upper bound becomes 370 and the result is 360.
        /// </summary>
        private static double GenerateValidPhaseValue(double maxError, double maxWarning, double nominal, double minWarning, double minError)
        {
            var effectiveMax = !double.IsNaN(maxWarning) ? maxWarning : !double.IsNaN(maxError) ? maxError : double.NaN;
            var effectiveMin = !double.IsNaN(nominal) ? nominal : !double.IsNaN(minWarning) ? minWarning : !double.IsNaN(minError) ? minError : double.NaN;

            // Any comparison with NaN is false, so the wrap only happens when both bounds exist.
            if (effectiveMax < effectiveMin)
                effectiveMax += 360;

            if (double.IsNaN(effectiveMax))
            {
                if (double.IsNaN(effectiveMin))
                    return double.NaN;

                return effectiveMin + 1;
            }

            if (double.IsNaN(effectiveMin))
                return effectiveMax - 1;

            return (effectiveMax + effectiveMin) / 2;
        }

        /// <summary>
        /// Returns a fixed product list in which some entries have no group name. The time range
        /// and the maximum count are not used.
        /// </summary>
        public ProductSelectorViewItemData GetProductSelectorViewItemData(Guid requestId, DateTimeRange timeRange, int maxProductsCount = 10000)
        {
            var products = new List<SlimProductDescription>
            {
                new SlimProductDescription(null,"1502A"),
                new SlimProductDescription(null,"1502B"),
                new SlimProductDescription(null,"1502C"),

                new SlimProductDescription("Sunglasses","Black"),
                new SlimProductDescription("Sunglasses","Gold"),
                new SlimProductDescription("Sunglasses","Pink"),
                new SlimProductDescription("Sunglasses","Green"),

                new SlimProductDescription("Panels","3500x2000"),
                new SlimProductDescription("Panels","64x100x100"),
            };
            return new ProductSelectorViewItemData(products);
        }

        public ResultSelectorViewItemData GetResultSelectorViewItemData(Guid requestId, DateTime time, List<string> productNames = null, int maxResultDescriptionsCount = 10000)
        {
            // Forwards to the run-based overload with an empty run id and a count of 10000. The
            // time and product names are not used.
            return GetResultSelectorViewItemData(requestId, Guid.Empty, 10000);
        }

        public ResultSelectorViewItemData GetResultSelectorViewItemData(Guid requestId, Guid runId, int maxResultDescriptionsCount = 10000)
        {
            // Starts from the descriptions of enabled outputs only. The cast throws
            // InvalidCastException if Product is not a ProductDefinition.
            var descriptions = ((ProductDefinition)Product).GetResultDescriptionsOfEnabledOutputs().ToList();
            if (UseGlobalIds)
            {
                // The id and input rewrite below works on the objects returned by Clone, not on
                // the listed descriptions themselves.
                descriptions = descriptions.Select(x => x.Clone()).ToList();
                var allDescriptions = ((ProductDefinition)Product).GetResultDescriptions().ToList();
                // Maps every local ResultID, disabled outputs included, to its global id for
                // translating input references. ToDictionary throws ArgumentException if two
                // descriptions share a ResultID.
                var localToGlobal = allDescriptions.ToDictionary(x => x.ResultID, x => x.GlobalResultId);
                foreach (var description in descriptions)
                {
                    // replace local ResultID by global one and replace inputs
                    description.ResultID = description.GlobalResultId;
                    // Inputs that are not known local ids are dropped instead of being left local.
                    // A null input list stays null.
                    description.Inputs = description.Inputs?.Where(x => localToGlobal.ContainsKey(x)).Select(x => localToGlobal[x]).ToList();
                }
                var resultIds = new HashSet<Guid>();
                // Several local results may share one global id. HashSet.Add returns false for
                // repeats, so only the first description per global id is kept, in the original
                // order.
                descriptions = descriptions.Where(x => resultIds.Add(x.GlobalResultId)).ToList();
            }
            // Every description is also listed as having results available.
            var vm = new ResultSelectorViewItemData
            {
                ResultDescriptions = descriptions,
                ResultDescriptionsWithResultsAvailable = descriptions
            };
            return vm;
        }

        public ResultSelectorViewItemData GetResultSelectorViewItemData(Guid requestId, DateTimeRange timeRange, List<string> productNames = null, int maxResultDescriptionsCount = 10000)
        {
            // Forwards with an empty run id, passing the requested maximum count on.
            return GetResultSelectorViewItemData(requestId, Guid.Empty, maxResultDescriptionsCount);
        }

        public ResultSelectorViewItemResultDetailsData GetResultSelectorViewItemResultDetailsData(Guid requestId, Guid resultId, DateTimeRange timeRange, List<string> productNames = null, int resolution = 50, int maxConsideredUnitsCount = 1000000)
        {
            return null;
        }

        /// <summary>
        /// Overridable factory for single spectrum results. The description is null for the
        /// fallback spectrum.
        /// </summary>
        protected virtual IResult CreatePreviewSpectrumResult(Spectrum spectrum, ResultDescription? result = null)
        {
            return new SpectrumResult(spectrum, result);
        }

        /// <summary>
        /// Overridable factory for array results built from one preview group.
        /// </summary>
        protected virtual IResult CreatePreviewSpectrumArrayResult(SpectrumCollection spectra, ResultDescription result)
        {
            return new SpectrumArrayResult(spectra, result);
        }

        /// <summary>
        /// Hands preview groups to the requested results in order: the first result gets group 0,
        /// the next group 1, and so on. A positive previousN adds that many altered variants after
        /// each result. Associated ids add random scalar markers placed on the first spectrum.
        /// </summary>
        public SpectrumViewItemData GetSpectrumViewItemData(Guid requestId, List<Guid> resultIds, GlobalMeasurementPointId point, int previousN, List<Guid> associatedResultIds, List<GlobalMeasurementPointId> additionalPoints)
        {
            // Must run before PreviewSpectra is read below.
            InitPreviewSpectra();
            var spectrumResults = GetResultDescriptions(resultIds);
            var results = new List<IResult>();
            var index = 0;
            foreach (var result in spectrumResults)
            {
                // Array results get the whole group of three spectra. Other results get only the
                // first spectrum of their group.
                results.Add(result.ResultType == ResultType.SpectrumArray
                    ? CreatePreviewSpectrumArrayResult(new SpectrumCollection(PreviewSpectra[index]), result)
                    : CreatePreviewSpectrumResult(PreviewSpectra[index][0], result));
                if (previousN > 0)
                {
                    // Variants are added directly after their result, previousN per result.
                    for (var i = 0; i < previousN; i++)
                    {
                        results.Add(result.ResultType == ResultType.SpectrumArray
                            ? CreatePreviewSpectrumArrayResult(CreatePreviousSpectra(PreviewSpectra[index], index), result)
                            : CreatePreviewSpectrumResult(CreatePreviousSpectrum(PreviewSpectra[index][0], i), result));
                    }
                }
                // Stops once every preview group has been used, so results beyond the group count
                // get no spectra.
                if (++index >= PreviewSpectra.Count)
                    break;
            }

            // When no requested result matched, one spectrum without a description is still
            // returned.
            if (results.Count == 0)
            {
                results.Add(CreatePreviewSpectrumResult(PreviewSpectra[0][0]));
            }

            List<IResult> bitmaskResults = null;
            if (associatedResultIds != null)
            {
                // The first single spectrum, or else the first spectrum of the first array, gives
                // the ranges for the markers.
                Spectrum? modelSpectrum = results.OfType<ISpectrumResult>().FirstOrDefault()?.Value ?? results.OfType<ISpectrumArrayResult>().FirstOrDefault()?.Value?.FirstOrDefault();
                if (modelSpectrum != null)
                {
                    // A fixed seed places the markers at the same values on every call.
                    var random = new Random(1234567890);
                    bitmaskResults = new List<IResult>();
                    var associatedResults = GetResultDescriptions(associatedResultIds);
                    foreach (var result in associatedResults)
                    {
                        // Only scalar results annotated on the spectrum get a marker. Flags are
                        // checked in the order wavelength, intensity, series, so a result with
                        // several flags takes the first that matches.
                        if (result.ResultTypeExtendedInfo is ResultTypeScalarExtendedInfo scalarExtendedInfo)
                        {
                            if (scalarExtendedInfo.SpectrumAnnotation.HasFlag(SpectrumAnnotationFlags.Wavelength))
                            {
                                // A random wavelength between the spectrum's minimum and maximum
                                // wavelength.
                                bitmaskResults.Add(new DoubleResult(modelSpectrum.MinWavelength + random.NextDouble() * (modelSpectrum.MaxWavelength - modelSpectrum.MinWavelength), result));
                            }
                            else if (scalarExtendedInfo.SpectrumAnnotation.HasFlag(SpectrumAnnotationFlags.Intensity))
                            {
                                // A random intensity between the spectrum's minimum and maximum
                                // value.
                                bitmaskResults.Add(new DoubleResult(modelSpectrum.Min + random.NextDouble() * (modelSpectrum.Max - modelSpectrum.Min), result));
                            }
                            else if (scalarExtendedInfo.SpectrumAnnotation.HasFlag(SpectrumAnnotationFlags.Series))
                            {
                                // A series marker is a random number from 0 up to 100.
                                bitmaskResults.Add(new DoubleResult(random.NextDouble() * 100, result));
                            }
                        }
                    }
                    // An empty marker list is passed on as null, the same as when no associated
                    // ids are given.
                    if (!bitmaskResults.Any())
                    {
                        bitmaskResults = null;
                    }
                }
            }

            return new SpectrumViewItemData(results, bitmaskResults, null);
        }

        /// <summary>
        /// Builds PreviewSpectra once. Later calls return at the null check inside the lock.
        /// </summary>
        private void InitPreviewSpectra()
        {
            lock (_initPreviewSpectraLock)
            {
                if (PreviewSpectra != null)
                    return;

                // 100 wavelengths from 400 to 895 in steps of 5.
                var waveLengths = new double[100];
                for (var i = 0; i < waveLengths.Length; i++)
                    waveLengths[i] = 400 + 5 * i;
                PreviewSpectra = new List<List<Spectrum>>();
                // The factor grows by 10 percent from 1.0 while it stays at or below 4.6, which
                // gives 17 groups (1.1 to the 16th is about 4.59). Each group holds spectra at 1,
                // 1.02 and 1.037 times the group factor, so later groups are scaled down more.
                for (var factor = 1.0; factor <= 4.6; factor *= 1.1)
                {
                    PreviewSpectra.Add(new List<Spectrum>
                    {
                        CreatePreviewSpectrum(waveLengths, factor),
                        CreatePreviewSpectrum(waveLengths, factor * 1.02),
                        CreatePreviewSpectrum(waveLengths, factor * 1.037)
                    });
                }
            }
        }

        private static Spectrum CreatePreviewSpectrum(double[] waveLengths, double factor, double offset = 0)
        {
            // Inverted, so a larger factor gives a smaller spectrum: factor 1 scales by 1/6, and
            // factor 2 scales by 1/12.
            factor = 1.0 / (6 * factor);
            // The tilt term runs from -0.5 times offset at the first point to 0.49 times offset at
            // the last of 100 points. With the default offset 0 it adds nothing.
            var previewValues = SimSpectralArgument.GetNewSimulatedSpectrum((uint)waveLengths.Length, 20, 10u, 0, 5u, 50000, false)
                .Select((v, i) => v * factor + ((i / (double)waveLengths.Length) - 0.5) * offset)
                .ToArray();

            return new Spectrum(previewValues, waveLengths)
            {
                ExtendedInfo =
                {
                    SourceType = SpectralMeasurementChannelType.Uint32
                }
            };
        }

        /// <summary>
        /// Multiplies the cloned spectrum by a straight ramp across its points, switching direction
        /// with nth and widening every second step. nth 0 runs from 1.05 down to 0.95, nth 1 from
        /// 0.95 up to 1.05, and nth 2 from 1.10 down to 0.90.
        /// </summary>
        private static Spectrum CreatePreviousSpectrum(Spectrum spectrum, int nth)
        {
            var newSpectrum = spectrum.Clone();
            var n = newSpectrum.Length;
            // Integer division pairs the steps: nth 0 and 1 give 0.05, and nth 2 and 3 give 0.10.
            var scale = (nth / 2 + 1) * 0.05;
            var scaleStart = nth % 2 == 0 ? 1 + scale : 1 - scale;
            // The step spans twice the scale over n - 1 intervals, so the last point ends at the
            // far end of the ramp. Math.Max avoids a division by zero for a single point.
            var scaleStep = (nth % 2 == 0 ? -scale : scale) * 2.0 / System.Math.Max(1, n - 1);
            for (var i = 0; i < n; ++i)
                newSpectrum[i] *= scaleStart + scaleStep * i;
            return newSpectrum;
        }

        /// <summary>
        /// Applies the same nth ramp to every spectrum of the group.
        /// </summary>
        private static SpectrumCollection CreatePreviousSpectra(List<Spectrum> spectra, int nth)
        {
            return new SpectrumCollection(spectra.Select(x => CreatePreviousSpectrum(x, nth)));
        }

        public StatusViewItemData GetStatusViewItemData(StatusChannel channel)
        {
            // Reports the channel's first flag as OK, timed at the start of the current year.
            // Enumerable.First throws if GetFlags yields nothing.
            return new StatusViewItemData((StatusChannel)channel.GetFlags().First(), new DateTime(CalrefenDateTime.Now.Year, 1, 1), "OK".ToLocalizableText());
        }

        public StringViewItemData GetStringViewItemData(Guid resultId, Guid runId, string unitId, DateTime unitCreateTime, int pointIndex)
        {
            // Always the same text, tagged with DefaultToleranceLevel.
            var stringResult = new StringResult("Text")
            {
                Error = DefaultToleranceLevel
            };

            return new StringViewItemData(stringResult);
        }

        /// <summary>
        /// Test method, create the data for a small test time range
        /// </summary>
        /// <returns>TimeRangeSelectorViewItemData</returns>
        public TimeRangeSelectorViewItemData GetTimeRangeSelectorViewItemData(Guid requestId, SelectorTimeRange timeRange, DateTime? cursorTime,
            List<string> productNames = null, int maxRunsCount = 10000, int maxUnitsCount = 1000000)
        {
            // The end is resolved first, with a fixed default for a missing end, because
            // EffectiveStart is given that end as an argument.
            var preview = new TimeRangeSelectorViewItemData
            {
                IntervalEndTime = timeRange.EffectiveEnd(new DateTime(2015, 2, 15, 12, 46, 0))
            };
            preview.IntervalStartTime = timeRange.EffectiveStart(new DateTime(2015, 1, 1, 12, 46, 0), preview.IntervalEndTime);
            // Every run and unit time below is a fraction of this span, so the layout scales with
            // any requested interval.
            var span = preview.IntervalEndTime - preview.IntervalStartTime;

            // Runs listed under the same product name share one of these two ids.
            var preliminaryId = Guid.NewGuid();

            var paulaId = Guid.NewGuid();

            // Seven runs at fixed fractions of the span, with gaps between most of them. IsEvenRun
            // is set on every second run.
            preview.Runs = new List<TimeRangeSelectorViewItemRunData>
            {
                new TimeRangeSelectorViewItemRunData
                {
                    StartTime = preview.IntervalStartTime,
                    EndTime = preview.IntervalStartTime + TimeSpan.FromSeconds(span.TotalSeconds * 0.1),
                    ProductName = "Paula",
                    RunId = paulaId
                },
                new TimeRangeSelectorViewItemRunData
                {
                    StartTime = preview.IntervalStartTime + TimeSpan.FromSeconds(span.TotalSeconds * 0.11),
                    EndTime = preview.IntervalStartTime + TimeSpan.FromSeconds(span.TotalSeconds * 0.17),
                    ProductName = "Paul",
                    RunId = preliminaryId,
                    IsEvenRun = true
                },
                new TimeRangeSelectorViewItemRunData
                {
                    StartTime = preview.IntervalStartTime + TimeSpan.FromSeconds(span.TotalSeconds * 0.2),
                    EndTime = preview.IntervalStartTime + TimeSpan.FromSeconds(span.TotalSeconds * 0.35),
                    ProductName = "Paul",
                    RunId = preliminaryId
                },
                new TimeRangeSelectorViewItemRunData
                {
                    StartTime = preview.IntervalStartTime + TimeSpan.FromSeconds(span.TotalSeconds * 0.37),
                    EndTime = preview.IntervalStartTime + TimeSpan.FromSeconds(span.TotalSeconds * 0.55),
                    ProductName = "Paula",
                    RunId = paulaId,
                    IsEvenRun = true
                },
                new TimeRangeSelectorViewItemRunData
                {
                    StartTime = preview.IntervalStartTime + TimeSpan.FromSeconds(span.TotalSeconds * 0.55),
                    EndTime = preview.IntervalStartTime + TimeSpan.FromSeconds(span.TotalSeconds * 0.63),
                    ProductName = "Paul",
                    RunId = preliminaryId
                },
                new TimeRangeSelectorViewItemRunData
                {
                    StartTime = preview.IntervalStartTime + TimeSpan.FromSeconds(span.TotalSeconds * 0.7),
                    EndTime = preview.IntervalStartTime + TimeSpan.FromSeconds(span.TotalSeconds * 0.85),
                    ProductName = "Paul",
                    RunId = preliminaryId,
                    IsEvenRun = true
                },
                new TimeRangeSelectorViewItemRunData
                {
                    StartTime = preview.IntervalStartTime + TimeSpan.FromSeconds(span.TotalSeconds * 0.86),
                    EndTime = preview.IntervalEndTime,
                    ProductName = "Paula",
                    RunId = paulaId
                },
            };
            // Reversed so that the newest run comes first, matching the descending unit order
            // below.
            preview.Runs.Reverse();

            // Note: the test data should stay sorted for OnViewItemResultReceived, in reverse order (this is required to get new units first).
            var unitDatas = new List<TimeRangeSelectorViewItemUnitData>();
            // Single units in error, warning and invalid states, ending at the fractions listed in
            // the arrays below.
            unitDatas.AddRange(TimeRangeSelectorErrors.Select(x => new TimeRangeSelectorViewItemUnitData
            {
                EndTime = preview.IntervalStartTime + TimeSpan.FromSeconds(span.TotalSeconds * x),
                Tolerance = ToleranceLevel.NotOk
            }));
            unitDatas.AddRange(TimeRangeSelectorWarnings.Select(x => new TimeRangeSelectorViewItemUnitData
            {
                EndTime = preview.IntervalStartTime + TimeSpan.FromSeconds(span.TotalSeconds * x),
                Tolerance = ToleranceLevel.Warning
            }));
            unitDatas.AddRange(TimeRangeSelectorInvalids.Select(x => new TimeRangeSelectorViewItemUnitData
            {
                EndTime = preview.IntervalStartTime + TimeSpan.FromSeconds(span.TotalSeconds * x),
                Tolerance = ToleranceLevel.Invalid
            }));

            // Ten units per run, ending at one tenth, two tenths and so on up to the run's end. A
            // run over 0.2..0.35 of a 100-minute span gets units ending at 21.5, 23, up to 35
            // minutes.
            unitDatas.AddRange(
                from run in preview.Runs
                from x in Enumerable.Range(1, 10)
                select new TimeRangeSelectorViewItemUnitData
                {
                    EndTime = run.StartTime + new TimeSpan((run.EndTime - run.StartTime).Ticks * x / 10),
                    Tolerance = ToleranceLevel.OutsideDataDomainError
                });

            // Negating the comparison sorts by end time with the newest first.
            unitDatas.Sort((x, y) => -x.EndTime.CompareTo(y.EndTime));
            // Units from position 1 on get their position, formatted with the invariant culture,
            // as load id and their end time as creation time.
            for (var i = 1; i < unitDatas.Count; i++)
            {
                unitDatas[i].LoadId = i.ToString(CultureInfo.InvariantCulture);
                unitDatas[i].CreateTime = unitDatas[i].EndTime;
            }

            preview.Units = unitDatas;

            return preview;
        }

        /// <summary>
        /// Fractions of the span, all between 0 and 1, at which NotOk units end.
        /// </summary>
        private static readonly double[] TimeRangeSelectorErrors = new double[]
        {
            0.039,
            0.041,
            0.042,
            0.043,
            0.132,
            0.133,
            0.134,
            0.135,
            0.29,
            0.291,
            0.343,
            0.558,
            0.559,
            0.56,
            0.607,
            0.99,
            0.991,
        };

        /// <summary>
        /// Fractions of the span at which Warning units end.
        /// </summary>
        private static readonly double[] TimeRangeSelectorWarnings = new double[]
        {
            0.04,
            0.07,
            0.075,
            0.077,
            0.112,
            0.113,
            0.114,
            0.115,
            0.27,
            0.271,
            0.272,
            0.344,
            0.51,
            0.551,
            0.552,
            0.553,
            0.554,
            0.555,
            0.556,
            0.557,
            0.6,
            0.71,
            0.711,
            0.712,
            0.8,
            0.9,
            0.91,
            0.94,
            0.95
        };

        /// <summary>
        /// Fractions of the span at which Invalid units end.
        /// </summary>
        private static readonly double[] TimeRangeSelectorInvalids = new double[]
        {
            0.08,
            0.2,
            0.21,
            0.4,
            0.401,
            0.402,
            0.75,
            0.88,
            0.881,
            0.882
        };

        public TimeRangeSelectorViewItemSearchPopupData GetTimeRangeSelectorViewItemSearchPopupData(Guid requestId, string searchText, DateTimeRange timeRange, List<string> productNames = null, int maxUnitsCount = 10)
        {
            return null;
        }

        public TrendViewItemData GetTrendViewItemData(Guid requestId, Guid resultId, DateTime time, TrendDuration duration, TrendFilter filter, List<string> productNames = null, int maxResultsCount = 100000)
        {
            // A single trend at full scale. The time and product names are not used.
            return new TrendViewItemData(null, CreateTrendResult(resultId, duration, filter, 1), true);
        }

        /// <summary>
        /// Interpolates eleven fixed shape values, given as fractions of the evaluation range and
        /// multiplied by scale, to a point count taken from the duration and filter. The points are
        /// then mapped into the range and evaluated.
        /// </summary>
        private TrendResult CreateTrendResult(Guid resultId, TrendDuration duration, TrendFilter filter, double scale)
        {
            var evalDesc = GetEvaluationDescription(resultId) as NumericalEvaluationDescription;
            GetEvalRange(evalDesc, out var min, out var max);
            var delta = max - min;

            // Values above 1 or below 0 land outside the evaluation limits.
            var data = new[] { 0.55, 0.6, 0.7, 0.85, 1.07, 0.78, 0.11, -0.05, 0.25, 0.32, 0.48 };
            data = data.Select(x => x * scale).ToArray();

            var indices = filter?.ToPointIndices();
            var d = 10;
            // Points per millimetre follow the number of the filter's point indices, clamped to
            // 1..10, and are 10 without a filter.
            var effectiveNumberOfPointsPerMm = System.Math.Min(10, System.Math.Max(1, indices?.Length ?? 10));
            int count;
            // Fixed uses the value count directly, and FixedPlates multiplies plates by points per
            // mm. Other modes take whole minutes of the duration times points per mm, which also
            // becomes the time divisor d. One hour with no filter gives 60 * 10 = 600 points.
            switch (duration.TrendDurationMode)
            {
                case TrendDurationMode.Fixed:
                    count = duration.FixedValueCount;
                    break;
                case TrendDurationMode.FixedPlates:
                    count = duration.FixedPlateCount * effectiveNumberOfPointsPerMm;
                    break;
                default:
                    d = effectiveNumberOfPointsPerMm;
                    count = (int)duration.ToTimeSpan().GetValueOrDefault().TotalMinutes * d;
                    break;
            }
            // The lower limit of 2 keeps count - 1 non-zero in the divisions below. A duration
            // without a time span yields 0 minutes and so 2 points.
            count = System.Math.Min(100000, System.Math.Max(2, count));
            var numbers = data.Select((x, i) => (double)i).ToArray();
            var numbers2 = new double[count];
            for (var i = 0; i < count; i++)
            {
                // Spreads the positions evenly over the shape indices 0..10, as in the clustered
                // trend.
                numbers2[i] = System.Math.Max(0, System.Math.Min(data.Length - 1, (data.Length - 1) * (double)i / (count - 1)));
            }
            AkimaInterpolation.Calculate(numbers, data, numbers2, out var positions);
            var elements = new TrendElementCollection();
            for (var i = 0; i < positions.Length; i++)
            {
                // Time stamps run from a fixed base to count / d minutes at the last point: 600
                // points with d = 10 span 60 minutes. Labels advance by one every
                // effectiveNumberOfPointsPerMm points, and positions by 1000 divided by that
                // number mm per point.
                var element = new DoubleTrendElement
                {
                    Data = min + delta * positions[i],
                    Timestamp = new DateTime(2005, 12, 1) + TimeSpan.FromMinutes(i * (double)count / d / System.Math.Max(1, count - 1)),
                    EvaluationData = evalDesc,
                    Label = $"{815 + (int)(i / (double)effectiveNumberOfPointsPerMm):D4}",
                    PositionMm = i * 1000.0 / effectiveNumberOfPointsPerMm
                };
                // Without an evaluation description the element gets DefaultToleranceLevel.
                element.Tolerance = evalDesc?.Evaluate(element.Data, DefaultToleranceLevel) ?? DefaultToleranceLevel;
                elements.Add(element);
            }
            var trend = new Trend(ResultType.DoubleTrendElement) { Elements = elements };
            // Without an evaluation description, a bare description carrying only the requested id
            // is attached.
            return new TrendResult(trend, evalDesc?.Result ?? new ResultDescription { ResultID = resultId });
        }

        /// <summary>
        /// Gives the min..max band that generated data is spread over. On each side the error limit
        /// wins over the warning limit. With one side only, the band is mirrored about the nominal
        /// value, or made 100 wide without one. With maxError 10 and nominal 6 the band is 2..10;
        /// with minWarning 0 and nominal 5 it is 0..10.
        /// </summary>
        protected static void GetEvalRange(NumericalEvaluationDescription evalDesc, out double min, out double max)
        {
            if (evalDesc == null)
            {
                min = 0;
                max = 100;
                return;
            }
            var evalMax = !double.IsNaN(evalDesc.MaxErrorValue) ?
                    evalDesc.MaxErrorValue :
                    !double.IsNaN(evalDesc.MaxWarningValue) ?
                        evalDesc.MaxWarningValue :
                        double.NaN;
            var evalMin = !double.IsNaN(evalDesc.MinErrorValue) ?
                    evalDesc.MinErrorValue :
                    !double.IsNaN(evalDesc.MinWarningValue) ?
                        evalDesc.MinWarningValue :
                        double.NaN;
            // Both sides are set, so the band is exactly the outermost limits.
            if (!double.IsNaN(evalMax) && !double.IsNaN(evalMin))
            {
                min = evalMin;
                max = evalMax;
                return;
            }
            if (!double.IsNaN(evalMax) && double.IsNaN(evalMin))
            {
                if (!double.IsNaN(evalDesc.NominalValue))
                {
                    max = evalMax;
                    // Mirrors the upper limit about the nominal value.
                    min = evalDesc.NominalValue - (evalMax - evalDesc.NominalValue);
                    return;
                }
                max = evalMax;
                min = max - 100;
                return;
            }
            if (double.IsNaN(evalMax) && !double.IsNaN(evalMin))
            {
                if (!double.IsNaN(evalDesc.NominalValue))
                {
                    min = evalMin;
                    // Mirrors the lower limit about the nominal value.
                    max = evalDesc.NominalValue + evalDesc.NominalValue - evalMin;
                    return;
                }
                min = evalMin;
                max = min + 100;
                return;
            }
            // With no limits, a band of width 100 is centred on the nominal, so nominal 20 gives
            // -30..70.
            if (!double.IsNaN(evalDesc.NominalValue))
            {
                min = evalDesc.NominalValue - 50;
                max = min + 100;
                return;
            }
            // Neither limits nor a nominal value: the same band as having no description.
            min = 0;
            max = 100;
        }

        public TrendViewItemData GetTrendViewItemData(Guid requestId, Guid resultId, DateTimeRange timeRange, TrendFilter filter, List<string> productNames = null, int maxResultsCount = 100000)
        {
            // Uses a default TrendDuration in place of the range, and its mode decides the point
            // count in CreateTrendResult.
            return GetTrendViewItemData(requestId, resultId, CalrefenDateTime.UtcNow, new TrendDuration(), filter, productNames, maxResultsCount);
        }

        /// <summary>
        /// Builds at most ten trends, and an empty id list yields one trend for Guid.Empty. Each
        /// further trend is scaled 0.05 lower, so the tenth runs at 0.55 of the shape.
        /// </summary>
        public MultiTrendViewItemData GetMultiTrendViewItemData(Guid requestId, List<Guid> resultIds, DateTime time, TrendDuration duration, TrendFilter filter, List<string> productNames = null, int maxResultsCount = 100000)
        {
            var trendResults = new List<ITrendResult>();
            if (!resultIds.Any())
            {
                resultIds = new List<Guid> { Guid.Empty };
            }
            var factor = 1.0;
            foreach (var resultId in resultIds.Take(10))
            {
                trendResults.Add(CreateTrendResult(resultId, duration, filter, factor));
                factor -= 0.05;
            }
            return new MultiTrendViewItemData(trendResults, true);
        }

        public MultiTrendViewItemData GetMultiTrendViewItemData(Guid requestId, List<Guid> resultIds, DateTimeRange timeRange, TrendFilter filter, List<string> productNames = null, int maxResultsCount = 100000)
        {
            // Forwards with the current UTC time and a default duration in place of the range.
            return GetMultiTrendViewItemData(requestId, resultIds, CalrefenDateTime.UtcNow, new TrendDuration(), filter, productNames, maxResultsCount);
        }
    }
}
