/*
 * Computes film layer thicknesses from one input spectrum by running an FFT for each configured
 * layer. OnRefresh registers the spectrum input and, for every layer, a thickness output and an
 * FFT spectrum output. It also loads that layer's refractive index file into a list kept in Layers
 * order and reports layers whose lower wavelength limit exceeds the upper one. OnCalculate takes
 * the spectrum and passes it to CalculateCalrefenFft, which fills the LastCalculated lists layer
 * by layer and adds results only for enabled outputs. Refresh has to run before calculation so the
 * refractive index list lines up with Layers, and the two error flags it resets limit rethrowing
 * to once per cycle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CALREFEN.Collections;
using CALREFEN.Common.Composables;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Reflection;
using CALREFEN.Composables;
using CALREFEN.Math.Film.FFT;

namespace CALREFEN.Math.Calculation.Film
{
    [Calculation("FilmLayerThickness", "General")]
    [ReflectionKnownType(typeof(FilmLayerDefinitionCollection))]
    public class FilmLayerThicknessCalculation : CalculationBase
    {
        #region Const, readonly fields

        public const string InputSpectrumName = "Spectrum";
        private const string ResultNameFormatString = "Layer {0}";
        private const string GeometricalResultNameFormatString = "Thickness Layer {0}";
        private const string GeometricalResultUnitLabel = "µm";
        private const string FftSpectrumResultNameFormatString = "FFT Spectrum Layer {0}";
        public const string PropAlpha = "Alpha";
        public const string PropLayers = "Layers";

        #endregion

        #region Fields

        /// <summary>
        /// Set once an unexpected exception has been rethrown as a CalculationException; while it
        /// is set, later such failures only stop the layer loop. Cleared again by OnRefresh and
        /// OnDeInit.
        /// </summary>
        private bool _errorMessageUnspecifiedDone;
        /// <summary>
        /// Shared by the CalculationException and smoothing-error catch blocks, so only the first
        /// of either kind is thrown per refresh cycle.
        /// </summary>
        private bool _errorMessageCalculationDone;
        /// <summary>
        /// One entry per layer, filled by OnRefresh in Layers order and read by layer index during
        /// calculation.
        /// </summary>
        private readonly List<RefractiveIndex> _refractiveIndexList;

        #endregion

        #region Properties

        /// <summary>
        /// Angle in degrees, handed straight to the CalrefenFft constructor.
        /// </summary>
        [Property(PropAlpha, "Alpha in °", "", "", 0)]
        // ReSharper disable once InconsistentNaming
        public double AlphaInGrad { get; set; }

        [Property(PropLayers, "Layers", "")]
        public FilmLayerDefinitionCollection Layers { get; set; }

        /// <summary>
        /// Rebuilt on each calculation; index i belongs to layer i for every layer the loop
        /// reached, and skipped layers hold NaN.
        /// </summary>
        public List<double> LastCalculatedSignalNoiseRatio { get; set; }
        public List<double> LastCalculatedNoise { get; set; }
        public List<double> LastCalculatedPeakPosition { get; set; }
        public List<double> LastCalculatedThickness { get; set; }

        #endregion

        #region Construction

        /// <inheritdoc />
        public FilmLayerThicknessCalculation()
        {
            _refractiveIndexList = new List<RefractiveIndex>();
            _errorMessageCalculationDone = false;
            Layers = new FilmLayerDefinitionCollection();
        }

        #endregion

        #region Init/DeInit/Refresh

        /// <inheritdoc />
        protected override bool OnInit() => true;

        /// <inheritdoc />
        protected override void OnDeInit()
        {
            _errorMessageUnspecifiedDone = false;
            _errorMessageCalculationDone = false;
        }

        /// <inheritdoc />
        protected override ModelCheckResult[] OnRefresh()
        {
            _errorMessageUnspecifiedDone = false;
            _errorMessageCalculationDone = false;

            AddInput(InputSpectrumName, ResultType.Algorithm);
            Options[PropAlpha].IsVisible = true;

            var errors = new List<ModelCheckResult>();
            _refractiveIndexList.Clear();

            // Output names are 1-based: layer index 0 gets "Thickness Layer 1" and "FFT Spectrum
            // Layer 1", both shown under "Layer 1".
            for (var i = 0; i < Layers.Count; i++)
            {
                var resultNameFormat = FftSpectrumResultNameFormatString.Format(i + 1);
                // The thickness output annotates the same layer's FFT spectrum output with peak
                // marks and smoothing.
                var geometricalOutput = AddOutput(GeometricalResultNameFormatString.Format(i + 1),
                    ResultType.SimpleDoubleWithTolerance, string.Format(ResultNameFormatString, i + 1),
                    new ResultTypeScalarExtendedInfo
                    {
                        SpectrumAnnotation = SpectrumAnnotationFlags.PeakMarks | SpectrumAnnotationFlags.Smoothed,
                        AnnotatedSpectrum = resultNameFormat
                    }, true);
                geometricalOutput.Output.UnitLabel = GeometricalResultUnitLabel;
                AddOutput(resultNameFormat,
                    ResultType.Algorithm, string.Format(ResultNameFormatString, i + 1), true);

                // Refractive index data is loaded here and read by layer index in the calculation.
                // The list is cleared at the start of each refresh, so index i matches layer i.
                var refractiveIndex = new RefractiveIndex();
                CalrefenFft.ReadRefractiveIndexFile(Layers[i].InputMaterialFile, out var xVal, out var yVal);

                refractiveIndex.X = xVal;
                refractiveIndex.Y = yVal;

                _refractiveIndexList.Add(refractiveIndex);

                // A reversed wavelength range is reported but does not stop the loop, so outputs
                // and refractive index data are still added for that layer.
                if (Layers[i].LowerWavelengthLimit > Layers[i].UpperWavelengthLimit)
                {
                    errors.Add(CreateRefreshResult("FFT_CALC_ERR_WL_RANGE_MIN_GREATER_THAN_MAX", PropLayers, ModelCheckResultType.Error));
                }
            }

            return errors.ToArray();
        }

        /// <inheritdoc />
        protected override ResultCollection OnCalculate(ResultCollection inputs, CancellationToken cancellationToken)
        {
            // A missing input or a null spectrum value returns an empty collection and leaves the
            // LastCalculated lists from the previous run untouched.
            if (!(GetInput(inputs, Inputs[InputSpectrumName]) is ISpectrumResult spectrumResult) || spectrumResult.Value == null)
            {
                return new ResultCollection();
            }
            var results = new ResultCollection();

            CalculateCalrefenFft(spectrumResult, results);

            return results;
        }

        private void CalculateCalrefenFft(ISpectrumResult input, ResultCollection results)
        {
            // New lists on each run, so values from an earlier calculation never mix with the
            // current one.
            LastCalculatedThickness = new List<double>(Layers.Count);
            LastCalculatedPeakPosition = new List<double>(Layers.Count);
            LastCalculatedSignalNoiseRatio = new List<double>(Layers.Count);
            LastCalculatedNoise = new List<double>(Layers.Count);
            OutputResultDefinition output;
            for (var i = 0; i < Layers.Count; i++)
            {
                // A layer is skipped only when both of its outputs are disabled and no later
                // sum-peak layer has its thickness output enabled, because a sum-peak layer
                // subtracts all earlier thicknesses. Example: if layer 2 is a sum peak with
                // thickness enabled, layer 1 is still computed even with both of its own outputs
                // off.
                if (!Outputs[GeometricalResultNameFormatString.Format(i + 1)].IsEnabled &&
                    !Outputs[FftSpectrumResultNameFormatString.Format(i + 1)].IsEnabled
                    && !Layers
                        .Skip(i + 1)
                        .Any(x => x.IsSumPeak && Outputs[GeometricalResultNameFormatString.Format(Layers.IndexOf(x) + 1)].IsEnabled))
                {
                    // NaN placeholders keep list index i aligned with layer i.
                    LastCalculatedThickness.Add(double.NaN);
                    LastCalculatedPeakPosition.Add(double.NaN);
                    LastCalculatedSignalNoiseRatio.Add(double.NaN);
                    LastCalculatedNoise.Add(double.NaN);
                    continue;
                }
                var layer = Layers[i];
                var spec = input.Value;
                // Only the first wavelength row and the first data row of the spectrum are used.
                var xData = spec.WavelengthArray.Data[0];
                var yData = spec.Data[0];
                // The FFT window comes from InputLowerLimit/InputUpperLimit and the input
                // wavelength window from the layer's wavelength limits. With MultiplePeaks and a
                // 10 percent peak level, several candidate peaks can be returned.
                var fft = new CalrefenFft(xData, yData, _refractiveIndexList[i].X, _refractiveIndexList[i].Y, AlphaInGrad)
                {
                    FftXStart = layer.InputLowerLimit,
                    FftXEnd = layer.InputUpperLimit,
                    InputXStart = layer.LowerWavelengthLimit,
                    InputXEnd = layer.UpperWavelengthLimit,
                    MultiplePeaks = true,
                    PeakLevelInPercent = 10d
                };
                // Failures throw only when some output is enabled and that kind of error has not
                // yet been thrown this cycle; otherwise break ends the loop, leaving the
                // LastCalculated lists shorter than Layers.
                try
                {
                    fft.CalcFft();
                }
                catch (CalculationException)
                {
                    // ReSharper disable once AccessToModifiedClosure
                    if (Outputs.Any(x => x.IsEnabled) && !_errorMessageCalculationDone)
                    {
                        _errorMessageCalculationDone = true;
                        throw;
                    }
                    break;
                }
                catch (Exception ex) when (ex.Message.StartsWith("STE_"))
                {
                    // ReSharper disable once AccessToModifiedClosure
                    if (Outputs.Any(x => x.IsEnabled) && !_errorMessageCalculationDone)
                    {
                        _errorMessageCalculationDone = true;
                        throw new CalculationException("Product_Calculation_Fft_Error_SmoothingError {0}",
                            i + 1);
                    }
                    break;
                }
                catch (Exception ex)
                {
                    // ReSharper disable once AccessToModifiedClosure
                    if (Outputs.Any(x => x.IsEnabled) && !_errorMessageUnspecifiedDone)
                    {
                        _errorMessageUnspecifiedDone = true;
                        throw new CalculationException(ex.Message);
                    }
                    break;
                }

                // Thicknesses and SNR values are paired by position, and Zip stops at the shorter
                // sequence.
                if (fft.Thickness.Any())
                {
                    var zipList =
                        fft.Thickness.Zip(fft.SignalNoiseRatioInDb, (thickness, snr) => new { thickness, snr })
                            .ToList();

                    switch (layer.PeakFilter)
                    {
                        case FilmLayerDefinitionPeakFilter.MaxIntensity:
                            // Highest SNR wins, and ties go to the smaller thickness. Example:
                            // peaks (5, 20 dB), (8, 20 dB) and (3, 12 dB) give thickness 5.
                            var data = zipList.OrderByDescending(x => x.snr).ThenBy(x => x.thickness).First();
                            LastCalculatedPeakPosition.Add(data.thickness);
                            LastCalculatedSignalNoiseRatio.Add(data.snr);
                            break;
                        case FilmLayerDefinitionPeakFilter.MinThickness:
                            // Picks the thinnest peak whose SNR reaches InputSignalNoiseBehavior,
                            // or falls back to the highest-SNR choice if none does. Example with
                            // threshold 15: peaks (3, 12), (5, 20) and (8, 18) give 5.
                            var datamin = zipList.Any(x => x.snr >= layer.InputSignalNoiseBehavior)
                                ? zipList.Where(x => x.snr >= layer.InputSignalNoiseBehavior).OrderBy(x => x.thickness).First()
                                : zipList.OrderByDescending(x => x.snr).ThenBy(x => x.thickness).First();
                            LastCalculatedPeakPosition.Add(datamin.thickness);
                            LastCalculatedSignalNoiseRatio.Add(datamin.snr);
                            break;
                        case FilmLayerDefinitionPeakFilter.MaxThickness:
                            // Picks the thickest peak that reaches the threshold, with the same
                            // fallback; the example above gives 8.
                            var datamax = zipList.Any(x => x.snr >= layer.InputSignalNoiseBehavior)
                                ? zipList.Where(x => x.snr >= layer.InputSignalNoiseBehavior).OrderByDescending(x => x.thickness).First()
                                : zipList.OrderByDescending(x => x.snr).ThenBy(x => x.thickness).First();
                            LastCalculatedPeakPosition.Add(datamax.thickness);
                            LastCalculatedSignalNoiseRatio.Add(datamax.snr);
                            break;
                    }
                }
                else
                {
                    // With no peaks, NaN SNR later marks the thickness result as NoPeakFound.
                    LastCalculatedSignalNoiseRatio.Add(double.NaN);
                    LastCalculatedPeakPosition.Add(double.NaN);
                }

                // ReSharper disable once PossibleMultipleEnumeration
                LastCalculatedThickness.Add(layer.IsSumPeak
                    ? LastCalculatedPeakPosition.Last() - LastCalculatedThickness.DefaultIfEmpty().Sum()
                    : LastCalculatedPeakPosition.Last());
                // The thickness just appended is the peak position itself, or for a sum-peak layer
                // the position minus the sum of all earlier thicknesses (0 when none). Example:
                // position 12 after earlier thicknesses 5 and 4 gives 3.
                LastCalculatedNoise.Add(fft.Noise);
                // Written as a negated >= so that a NaN SNR also counts as invalid, since any
                // comparison with NaN is false.
                var isInvalid = !(LastCalculatedSignalNoiseRatio.Last() >= layer.InputSignalNoiseBehavior);
                //Only if enabled AND calculation finishes without errors the result reseult sould be added
                output = Outputs[GeometricalResultNameFormatString.Format(i + 1)];
                // An invalid layer still produces a thickness result, with value NaN, tolerance
                // Invalid and a reason of NoPeakFound for NaN SNR or SnrTooLow otherwise.
                if (output.IsEnabled)
                {
                    var thicknessResult = input.CreateDoubleResult(output.Output.Clone(),
                        !isInvalid ? LastCalculatedThickness.Last() : double.NaN);
                    if (isInvalid)
                    {
                        thicknessResult.Error = ToleranceLevel.Invalid;
                        thicknessResult.InvalidOrUnsafeReason = double.IsNaN(LastCalculatedSignalNoiseRatio.Last())
                            ? InvalidOrUnsafeReasonFromCalculation.NoPeakFound
                            : InvalidOrUnsafeReasonFromCalculation.SnrTooLow;
                    }
                    results.Add(thicknessResult);
                }
                output = Outputs[FftSpectrumResultNameFormatString.Format(i + 1)];
                if (output.IsEnabled)
                {
                    var resultFft = input.CreateSpectrumResult(output.Output.Clone(),
                        new Spectrum(fft.FftY, fft.FftX));
                    // Marks the spectrum built from FftY and FftX as an FFT spectrum rather than a
                    // measured one.
                    resultFft.Value.Type = SpectrumType.FftSpectrum;
                    results.Add(resultFft);
                }
            }
        }

        #endregion

        /// <summary>
        /// Holds the arrays read by ReadRefractiveIndexFile, passed unchanged to the CalrefenFft
        /// constructor.
        /// </summary>
        private class RefractiveIndex
        {
            // ReSharper disable once UnusedAutoPropertyAccessor.Local
            public double[] X { set; get; }
            public double[] Y { set; get; }
        }
    }
}
