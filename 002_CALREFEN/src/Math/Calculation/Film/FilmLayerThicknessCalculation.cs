/*
 * Estimates one thickness per film layer from a measured spectrum by running an FFT-based peak
 * search with each layer's refractive-index table. OnRefresh reads every layer's material file
 * into _refractiveIndexList and registers a scalar thickness output and an FFT spectrum output per
 * layer. OnCalculate passes the input spectrum to CalculateCalrefenFft, which reuses those tables
 * by layer index, so a refresh must come before calculating. Per-layer intermediate values are
 * kept in the public LastCalculated lists, and sum-peak layers subtract the thicknesses of the
 * layers before them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Composables;
using CALREFEN.Math.Film.FFT;

namespace CALREFEN.Math.Calculation.Film
{
    /// <summary>
    /// Calculation that turns a spectrum input into per-layer thickness scalars and FFT spectra,
    /// configured through the Alpha and Layers properties.
    /// </summary>
    [Calculation("FilmLayerThickness", "Film")]
    [Common.Reflection.ReflectionKnownType(typeof(FilmLayerDefinitionCollection))]
    public class FilmLayerThicknessCalculation : CalculationBase
    {
        /// <summary>
        /// Key used both when registering the input in OnRefresh and when looking it up in
        /// OnCalculate.
        /// </summary>
        public const string InputSpectrumName = "Spectrum";
        /// <summary>
        /// All format strings are filled with the 1-based layer number; CalculateCalrefenFft looks
        /// outputs up by the same strings, so they must stay identical to the ones used in
        /// OnRefresh.
        /// </summary>
        private const string ResultNameFormatString = "Layer {0}";
        private const string GeometricalResultNameFormatString = "Thickness Layer {0}";
        private const string GeometricalResultUnitLabel = "µm";
        private const string FftSpectrumResultNameFormatString = "FFT Spectrum Layer {0}";
        public const string PropAlpha = "Alpha";
        public const string PropLayers = "Layers";
        /// <summary>
        /// Together with the next flag, lets each kind of FFT failure be thrown at most once until
        /// OnRefresh or OnDeInit clears it; later failures only stop the loop.
        /// </summary>
        private bool _errorMessageUnspecifiedDone;
        private bool _errorMessageCalculationDone;

        /// <summary>
        /// Refractive-index table of one layer, filled from its material file; X and Y stay null
        /// for layers without a material file.
        /// </summary>
        private class RefractiveIndex
        {
            public double[] X { get; set; }
            public double[] Y { get; set; }
        }

        /// <summary>
        /// Holds one entry per layer, in layer order. CalculateCalrefenFft reads it by layer index.
        /// </summary>
        readonly List<RefractiveIndex> _refractiveIndexList;

        /// <summary>
        /// Passed unchanged to every CalrefenFft instance as its angle argument.
        /// </summary>
        [Property(PropAlpha, "Alpha in °", "", "", 0)]
        public double AlphaInGrad { get; set; }

        [Property(PropLayers, "Layers")]
        public FilmLayerDefinitionCollection Layers { get; set; }


        /// <summary>
        /// Per-layer results of the last run, filled in layer order; a caught FFT failure stops the
        /// loop, so the lists can then be shorter than Layers.
        /// </summary>
        public List<double> LastCalculatedSignalNoiseRatio { get; set; }
        public List<double> LastCalculatedNoise { get; set; }
		public List<double> LastCalculatedPeakPosition { get; set; }
        public List<double> LastCalculatedThickness { get; set; }
        public List<double[]> LastCalculatedPeakPositions { get; set; }
        public List<double[]> LastCalculatedSignals { get; set; }
        public List<double[]> LastCalculatedSignalNoiseRatios { get; set; }


        public FilmLayerThicknessCalculation()
        {
            _refractiveIndexList = new List<RefractiveIndex>();
            _errorMessageCalculationDone = false;

            Layers = new FilmLayerDefinitionCollection();
        }

        protected override bool OnInit()
        {
            return true;
        }

        /// <summary>
        /// Clearing the flags here lets the next session report FFT errors again.
        /// </summary>
        protected override void OnDeInit()
        {
            _errorMessageUnspecifiedDone = false;
            _errorMessageCalculationDone = false;
        }

        /// <summary>
        /// Rebuilds inputs, outputs and refractive-index tables from the current Layers, returning
        /// configuration errors instead of throwing.
        /// </summary>
        protected override ModelCheckResult[] OnRefresh()
        {
            _errorMessageUnspecifiedDone = false;
            _errorMessageCalculationDone = false;
            // Cleared so the list is rebuilt with exactly one entry per layer below.
            _refractiveIndexList.Clear();

            AddInput(InputSpectrumName, ResultType.Spectrum);
            Options[PropAlpha].IsVisible = true;

            var modelCheckResults = new List<ModelCheckResult>();
            for (int i = 0; i < Layers.Count; ++i)
            {
                if (Layers[i].InputMaterialFile == null)
                {
                    modelCheckResults.Add(new ModelCheckResult
                    {
                        Message = "FFT_CALC_ERR_NO_MATERIAL_SET_ON_LAYER {0:LayerNumber}",
                        MessageParameters = new[]
                        {
                            $"{i + 1}"
                        },
                        Source = CalculationDescription.EncodeModelCheckResultPropertySource(Name, PropLayers),
                    });
                    // Empty placeholder keeps _refractiveIndexList aligned with layer indices; no
                    // outputs are registered for this layer.
                    _refractiveIndexList.Add(new RefractiveIndex());
                    continue;
                }

                var resultNameGeometrical = GeometricalResultNameFormatString.Format(i + 1);
                var resultUnit = ResultType.Scalar;
                // The thickness scalar is annotated with the FFT spectrum output of the same
                // layer, which is registered next.
                var outputDefinitionGeometrical = AddOutput(resultNameGeometrical, resultUnit, string.Format(ResultNameFormatString, i + 1),
                    new ResultTypeScalarExtendedInfo
                    {
                        SpectrumAnnotation = SpectrumAnnotationFlags.Wavelength | SpectrumAnnotationFlags.OnOutput,
                        AnnotatedSpectrum = FftSpectrumResultNameFormatString.Format(i + 1)
                    }
                );
                outputDefinitionGeometrical.Output.UnitLabel = GeometricalResultUnitLabel;

                AddOutput(FftSpectrumResultNameFormatString.Format(i + 1), ResultType.Spectrum, string.Format(ResultNameFormatString, i + 1));

                var refractiveIndex = new RefractiveIndex();
                // The material file is read only here, so changes to it take effect after the next
                // refresh.
                CalrefenFft.ReadRefractiveIndexFile(Layers[i].InputMaterialFile, out double[] x, out double[] y);
                refractiveIndex.X = x;
                refractiveIndex.Y = y;
                _refractiveIndexList.Add(refractiveIndex);

                // Reported as an error, but the layer's outputs and table are still registered.
                if (Layers[i].LowerWavelengthLimit > Layers[i].UpperWavelengthLimit)
                {
                    modelCheckResults.Add(CreateRefreshResult("FFT_CALC_ERR_WL_RANGE_MIN_GREATER_THAN_MAX", PropLayers, ModelCheckResultType.Error));
                }
            }
            return modelCheckResults.ToArray();
        }

        /// <summary>
        /// Returns an empty collection when the input is missing or not a spectrum, without
        /// touching the LastCalculated lists.
        /// </summary>
        protected override ResultCollection OnCalculate(ResultCollection inputs, CancellationToken cancellationToken)
        {
            var inputSpectrum = GetInput(inputs, Inputs[InputSpectrumName]) as ISpectrumResult;
            if (inputSpectrum == null || inputSpectrum.Value == null)
            {
                return new ResultCollection();
            }

            var results = new ResultCollection();
            CalculateCalrefenFft(inputSpectrum, results);
            return results;
        }

        private void CalculateCalrefenFft(ISpectrumResult input, ResultCollection results)
        {
            // Fresh lists each run, so readers see only the latest calculation.
            LastCalculatedThickness = new List<double>(Layers.Count);
            LastCalculatedPeakPosition = new List<double>(Layers.Count);
            LastCalculatedSignalNoiseRatio = new List<double>(Layers.Count);
            LastCalculatedNoise = new List<double>(Layers.Count);
            LastCalculatedPeakPositions = new List<double[]>(Layers.Count);
            LastCalculatedSignals = new List<double[]>(Layers.Count);
            LastCalculatedSignalNoiseRatios = new List<double[]>(Layers.Count);

            for (var i = 0; i < Layers.Count; ++i)
            {
                // A layer is skipped only if both of its outputs are disabled and no later
                // sum-peak layer has its thickness output enabled, because a sum-peak thickness
                // needs the thicknesses of all earlier layers.
                if (!Outputs[GeometricalResultNameFormatString.Format(i + 1)].IsEnabled
                    && !Outputs[FftSpectrumResultNameFormatString.Format(i + 1)].IsEnabled
                    && !Layers.Skip(i + 1).Any(x => x.IsSumPeak && Outputs[GeometricalResultNameFormatString.Format(Layers.IndexOf(x) + 1)].IsEnabled))
                {
                    // Nothing is enabled for the output, so no valid result and no further calculation needed.
                    LastCalculatedThickness.Add(double.NaN);
                    // NaN and empty arrays keep every list aligned with the layer index.
                    LastCalculatedPeakPosition.Add(double.NaN);
                    LastCalculatedSignalNoiseRatio.Add(double.NaN);
                    LastCalculatedNoise.Add(double.NaN);
                    LastCalculatedPeakPositions.Add(Array.Empty<double>());
                    LastCalculatedSignals.Add(Array.Empty<double>());
                    LastCalculatedSignalNoiseRatios.Add(Array.Empty<double>());

                    continue;
                }

                var layer = Layers[i];
                var spectrum = input.Value;
                // Only the first row of wavelengths and intensities is used.
                var waveLengths = spectrum.WavelengthArray.Data[0];
                var intensities = spectrum.Data[0];

                // FftXStart/FftXEnd take the layer's input limits and InputXStart/InputXEnd its
                // wavelength limits; MultiplePeaks makes Thickness and SignalNoiseRatioInDb hold
                // one entry per found peak.
                var fft = new CalrefenFft(
                    waveLengths,
                    intensities,
                    _refractiveIndexList[i].X,
                    _refractiveIndexList[i].Y,
                    AlphaInGrad)
                {
                    FftXStart = layer.InputLowerLimit,
                    FftXEnd = layer.InputUpperLimit,
                    InputXStart = layer.LowerWavelengthLimit,
                    InputXEnd = layer.UpperWavelengthLimit,
                    InputSignalNoiseBehavior = layer.InputSignalNoiseBehavior,
                    MultiplePeaks = true
                };

                try
                {
                    fft.CalcFft();
                }
                catch (CalculationException)
                {
                    // Rethrown only while some output is enabled and no calculation error has been
                    // thrown yet; otherwise the loop ends, leaving later layers without entries.
                    if (Outputs.Any(x => x.IsEnabled) && !_errorMessageCalculationDone)
                    {
                        _errorMessageCalculationDone = true;
                        throw;
                    }
                    break;
                }
                catch (Exception e) when (e.Message.StartsWith("STE_"))
                {
                    if (Outputs.Any(x => x.IsEnabled) && !_errorMessageCalculationDone)
                    {
                        _errorMessageCalculationDone = true;
                        // Messages starting with "STE_" are reported as a smoothing error carrying
                        // the 1-based layer number.
                        var exception = new CalculationException("Product_Calculation_Fft_Error_SmoothingError {0}", i + 1);
                        throw exception;
                    }
                    break;
                }
                catch (Exception e)
                {
                    if (Outputs.Any(x => x.IsEnabled) && !_errorMessageUnspecifiedDone)
                    {
                        _errorMessageUnspecifiedDone = true;
                        // Any other exception is rewrapped as CalculationException with the same
                        // message, again at most once.
                        throw new CalculationException(e.Message);
                    }
                    break;
                }

                LastCalculatedPeakPositions.Add(fft.Thickness);
                LastCalculatedSignals.Add(fft.Signal);
                LastCalculatedSignalNoiseRatios.Add(fft.SignalNoiseRatioInDb);

                if (fft.Thickness.Any())
                {
                    // Pairs each peak position with its SNR; Zip stops at the shorter array.
                    var t = fft.Thickness.Zip(fft.SignalNoiseRatioInDb, (thickness, snr) => new { thickness, snr }).ToList();

                    switch (layer.PeakFilter)
                    {
                        case FilmLayerDefinitionPeakFilter.MaxIntensity:
                            // Keeps peaks at or above the SNR threshold, ranks by SNR descending
                            // then thickness ascending, and takes the NumberOfPeak-th; e.g. peaks
                            // (2.0, 12 dB), (3.5, 8 dB), (5.0, 15 dB) with threshold 10 and
                            // NumberOfPeak 2 give 2.0. Only when NumberOfPeak is 1 and nothing
                            // passes does it fall back to the strongest peak overall; otherwise
                            // the result is NaN.
                            var maxInt = (
                                t.Where(x => x.snr >= layer.InputSignalNoiseBehavior)
                                    .OrderByDescending(x => x.snr)
                                    .ThenBy(x => x.thickness)
                                    .Skip(layer.NumberOfPeak - 1)
                                    .FirstOrDefault()
                                 ??
                                 (layer.NumberOfPeak == 1
                                  ? t.OrderByDescending(x => x.snr).ThenBy(x => x.thickness).First()
                                  : null)
                                );
                            LastCalculatedPeakPosition.Add(maxInt?.thickness ?? double.NaN);
                            LastCalculatedSignalNoiseRatio.Add(maxInt?.snr ?? double.NaN);
                            break;
                        case FilmLayerDefinitionPeakFilter.MinThickness:
                            // Same threshold and fallback rules, ranking passing peaks by
                            // thickness ascending; in the example above, NumberOfPeak 1 picks 2.0.
                            var minThikness = (
                                t.Where(x => x.snr >= layer.InputSignalNoiseBehavior)
                                .OrderBy(x => x.thickness)
                                .Skip(layer.NumberOfPeak - 1)
                                .FirstOrDefault()
                                ??
                                (layer.NumberOfPeak == 1
                                    ? t.OrderByDescending(x => x.snr).ThenBy(x => x.thickness).First()
                                    : null)
                            );
                            LastCalculatedPeakPosition.Add(minThikness?.thickness ?? double.NaN);
                            LastCalculatedSignalNoiseRatio.Add(minThikness?.snr ?? double.NaN);
                            break;
                        case FilmLayerDefinitionPeakFilter.MaxThickness:
                            // Ranks passing peaks by thickness descending; in the example above,
                            // NumberOfPeak 1 picks 5.0.
                            var maxThikness = (
                                t.Where(x => x.snr >= layer.InputSignalNoiseBehavior)
                                .OrderByDescending(x => x.thickness)
                                .Skip(layer.NumberOfPeak - 1)
                                .FirstOrDefault()
                                ??
                                (layer.NumberOfPeak == 1
                                    ? t.OrderByDescending(x => x.snr).ThenBy(x => x.thickness).First()
                                    : null)
                            );
                            LastCalculatedPeakPosition.Add(maxThikness?.thickness ?? double.NaN);
                            LastCalculatedSignalNoiseRatio.Add(maxThikness?.snr ?? double.NaN);
                            break;
                        default:
                            // Do nothing
                            break;
                    }
                }
                else
                {
                    // No peaks found: both values become NaN so the checks below mark the layer
                    // invalid.
                    LastCalculatedSignalNoiseRatio.Add(double.NaN);
                    LastCalculatedPeakPosition.Add(double.NaN);
                }

                // Any comparison with NaN is false, so a NaN SNR makes the layer invalid; a
                // fallback peak below the threshold is also rejected here.
                var isValid = LastCalculatedSignalNoiseRatio.Last() >= layer.InputSignalNoiseBehavior;
                // A sum-peak layer subtracts the sum of all earlier thicknesses, which is 0 for
                // the first layer via DefaultIfEmpty; e.g. earlier thickness 2.0 and peak 5.5 give
                // 3.5. A NaN among earlier thicknesses makes the result NaN.
                LastCalculatedThickness.Add(isValid ? layer.IsSumPeak ? LastCalculatedPeakPosition.Last() - LastCalculatedThickness.DefaultIfEmpty().Sum() : LastCalculatedPeakPosition.Last() : double.NaN);
                LastCalculatedNoise.Add(fft.Noise);


                var outputDefinition = Outputs[GeometricalResultNameFormatString.Format(i + 1)];
                if (outputDefinition.IsEnabled)
                {
                    // The definition is cloned so each result gets its own output object carrying
                    // the µm unit label set in OnRefresh.
                    var output = input.CreateDoubleResult(outputDefinition.Output.Clone(), LastCalculatedThickness.Last());
                    if (double.IsNaN(LastCalculatedThickness.Last()))
                    {
                        output.Error = ToleranceLevel.Unsafe;
                        // Invalid layers report NaN SNR or SNR below the threshold; a NaN
                        // thickness despite a valid SNR is reported as peak not found.
                        output.InvalidOrUnsafeReason = !isValid ? double.IsNaN(LastCalculatedSignalNoiseRatio.Last()) ? InvalidOrUnsafeReasonFromCalculation.FftPeakSignalNoiseRatioIsNaN : InvalidOrUnsafeReasonFromCalculation.FftPeakSignalNoiseRatioBelowThreshold : InvalidOrUnsafeReasonFromCalculation.FftPeakNotFound;
                    }
                    results.Add(output);
                }

                outputDefinition = Outputs[FftSpectrumResultNameFormatString.Format(i + 1)];
                if (outputDefinition.IsEnabled)
                {
                    // The FFT curve from CalrefenFft is emitted as a spectrum of type
                    // FilmThickness.
                    var spectrumFftOutput = input.CreateSpectrumResult(outputDefinition.Output.Clone(), new Spectrum(fft.FftY, fft.FftX));
                    spectrumFftOutput.Value.Type = SpectrumType.FilmThickness;
                    results.Add(spectrumFftOutput);
                }
            }
        }
    }
}
