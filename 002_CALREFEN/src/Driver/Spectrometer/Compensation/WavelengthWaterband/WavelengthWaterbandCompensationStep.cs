/*
 * Detects a wavelength shift by comparing the water-band position in the current bypass bright
 * spectra with the same position in factory reference spectra, then shifts the wavelength axis of
 * every spectrum by it. OnAssign runs a side cascade over factory-wrapped inputs through
 * reference-cache, revision-pixel, nonlinear 3S and dark steps. It stores one factory H2O position
 * per measurement type. OnProcess computes the current position per type and accepts a new shift
 * only when both detection qualities exceed the threshold; otherwise it keeps the earlier shift or
 * falls back to another type's detection. Accepted shifts persist in _currentResults between calls
 * and can be read or overridden through the public methods.
 */
using System;
using System.Linq;
using CALREFEN.Driver.Spectrometer.Compensation.Dark;
using CALREFEN.Driver.Spectrometer.Compensation.Nonlinear3S;
using CALREFEN.Driver.Spectrometer.Compensation.ReferenceCache;
using CALREFEN.Driver.Spectrometer.Compensation.RevisionPixel;
using CALREFEN.Math.Compensation;

namespace CALREFEN.Driver.Spectrometer.Compensation.WavelengthWaterband
{
    public class WavelengthWaterbandCompensationStep : CompensationStepBase, IWavelengthWaterbandCompensationStep
    {
        private const double DefaultShiftValue = 0;
        private const double DefaultQualityValue = 0;
        private const double DefaultDetectionTreshold = 0.0005;

        /// <summary>
        /// Every measurement type value; both dictionaries are pre-filled with one entry per value,
        /// so the indexer lookups below never miss for a defined type.
        /// </summary>
        private static readonly MeasurementType[] _measurementTypes = Enum.GetValues(typeof(MeasurementType)).OfType<MeasurementType>().ToArray();

        /// <summary>
        /// Factory H2O position per measurement type; an entry stays null when OnAssign finds no
        /// factory bypass bright spectrum for that type.
        /// </summary>
        private readonly System.Collections.Generic.IDictionary<MeasurementType, DriftCheckH2oPositionCalculationResult> _factoryDetectionResults;
        /// <summary>
        /// Shift last accepted per measurement type. It starts at zero shift and zero qualities and
        /// carries over from one OnProcess call to the next.
        /// </summary>
        private readonly System.Collections.Generic.IDictionary<MeasurementType, IWavelengthWaterbandDetectionResult> _currentResults;
        private Guid _bypassSourceID;
        /// <summary>
        /// Minimum Deriv2 a detection needs to count as reliable; defaults to 0.0005.
        /// </summary>
        private double _detectionThreshold;
        private bool _isEnabled = true;

        public WavelengthWaterbandCompensationStep()
        {
            _factoryDetectionResults = new System.Collections.Generic.Dictionary<MeasurementType, DriftCheckH2oPositionCalculationResult>(_measurementTypes.Length);
            _currentResults = new System.Collections.Generic.Dictionary<MeasurementType, IWavelengthWaterbandDetectionResult>(_measurementTypes.Length);
            
            foreach (var measurementType in _measurementTypes)
            {
                _factoryDetectionResults.Add(measurementType, null);
                _currentResults.Add(measurementType, new WavelengthWaterbandDetectionResult(DefaultShiftValue, DefaultQualityValue, DefaultQualityValue));
            }
            _detectionThreshold = DefaultDetectionTreshold;
        }

        protected override void OnAssign()
        {
            // Single throws unless exactly one input is of bypass type.
            _bypassSourceID = Cascade.Inputs.Single(x => x.Type == SpectralType.Bypass).ID;
            // Because every input is wrapped, the side cascade reads factory references instead of
            // live ones.
            ICompensationCascade wrappedCascade = new CompensationCascade(Cascade.Inputs.Select(x => new CompensationCascadeInputFactoryWrapper(x)), Cascade.Parameter);
            
            wrappedCascade.Add<ReferenceCacheCompensationStep>();
            wrappedCascade.Add<RevisionPixelCompensationStep>();
            wrappedCascade.Add<Nonlinear3SCompensationStep>();
            wrappedCascade.Add<DarkCompensationStep>();
            
            // The last history entry of the side cascade serves as the factory-compensated
            // spectra.
            var results = wrappedCascade.Pop().Last;
            
            foreach (var measurementType in _measurementTypes)
            {
                var result = results.Results.FirstOrDefault(x => x.SourceID == _bypassSourceID && x.SignalType == SignalType.Bright && x.MeasurementType == measurementType);
                // A type with no factory bypass bright spectrum keeps a null factory result, which
                // later makes IsFactoryReferenceAvailable false.
                if(result == null) continue;

                _factoryDetectionResults[measurementType] = DriftCheck.GetH2oPosition(result.Wavelengths, result.Values);
            }
        }
        
        protected override void OnProcess(ICompensationCascadeHistory history)
        {
            var last = history.Last;
            if (last == null) return;

            var result = new WavelengthWaterbandCompensationStepResult(this);

            // Raw H2O positions from this call are kept apart, so the fallback below can read the
            // Deriv2 of types other than the one being updated.
            var currentResults = new System.Collections.Generic.Dictionary<MeasurementType, DriftCheckH2oPositionCalculationResult>();

            foreach (var measurementType in _measurementTypes)
            {
                var bypassSpectrum = last.Results.FirstOrDefault(x => x.SourceID == _bypassSourceID && x.SignalType == SignalType.Bright && x.MeasurementType == measurementType);
                if(bypassSpectrum == null) continue;
                    
                currentResults[measurementType] = DriftCheck.GetH2oPosition(bypassSpectrum.Wavelengths, bypassSpectrum.Values);
                // CurrentResults reports each type's candidate shift from this call, whether or
                // not it is accepted.
                result.AddCurrentResult(measurementType, CalculateResult(currentResults[measurementType], _factoryDetectionResults[measurementType]));
            }
            
            foreach (var measurementType in _measurementTypes)
            {
                // A type without a bypass spectrum in this call gets a candidate with zero shift
                // and zero qualities, which fails the test below unless the threshold is negative.
                var currentResult = result.CurrentResults.TryGetValue(measurementType, out var added) ? added : CalculateResult(null, null);
                // Example: with threshold 0.0005, current Deriv2 0.002 and factory Deriv2 0.001,
                // the candidate replaces the stored shift. A rejected candidate leaves a nonzero
                // stored shift unchanged.
                if (currentResult.CurrentDetectionQuality > _detectionThreshold && currentResult.FactoryDetectionQuality > _detectionThreshold)
                {
                    _currentResults[measurementType] = currentResult;
                }
                else if (_currentResults[measurementType].Shift == 0)
                {
                    // Runs only while no shift is stored for this type. Each side uses this type's
                    // own detection if it is reliable, otherwise the first reliable non-Sample
                    // type. The current and factory sides may therefore come from different types,
                    // and a shift is accepted only if both sides are found.
                    var currentDetectionResult = currentResults.ContainsKey(measurementType) && currentResults[measurementType].Deriv2 > _detectionThreshold ? currentResults[measurementType] : currentResults.FirstOrDefault(x => x.Key != MeasurementType.Sample && x.Value.Deriv2 > _detectionThreshold).Value;
                    // With ?., a null factory entry compares as false against the threshold, so it
                    // is skipped and not dereferenced.
                    var factoryDetectionResult = _factoryDetectionResults[measurementType]?.Deriv2 > _detectionThreshold ? _factoryDetectionResults[measurementType] : _factoryDetectionResults.FirstOrDefault(x => x.Key != MeasurementType.Sample && x.Value?.Deriv2 > _detectionThreshold).Value;

                    if (currentDetectionResult != null && factoryDetectionResult != null)
                    {
                        _currentResults[measurementType] = CalculateResult(currentDetectionResult, factoryDetectionResult);
                    }
                }
            }

            foreach (var measurementType in _measurementTypes)
            {
                // When disabled, the reported used result is zero shift. _currentResults is still
                // updated above, so enabling the step again applies the latest accepted shift.
                result.AddUsedResult(measurementType, _isEnabled ? _currentResults[measurementType] : new WavelengthWaterbandDetectionResult(DefaultShiftValue, DefaultQualityValue, DefaultQualityValue));
            }

            foreach (var spectrum in last.Results)
            {
                // A spectrum with no measurement type gets no shift, and neither does any spectrum
                // while the step is disabled.
                var shift = spectrum.MeasurementType != null && _isEnabled ? _currentResults[spectrum.MeasurementType.Value].Shift : DefaultShiftValue;
                
                // A zero shift passes the same spectrum object through, not a clone.
                if (shift == 0)
                {
                    result.AddResult(spectrum);
                    continue;
                }
                
                var lambdas = new double[spectrum.Wavelengths.Length];

                for (var i = 0; i < lambdas.Length; i++)
                {
                    // Only the wavelength axis moves and the values stay the same. Example: shift
                    // 0.5 turns 1450.0 into 1449.5.
                    lambdas[i] = spectrum.Wavelengths[i] - shift;
                }
                
                result.AddResult(spectrum.Clone(lambdas, spectrum.Values));
            }

            // True only if OnAssign found a factory H2O position for every measurement type.
            result.SetIsFactoryReferenceAvailable(_factoryDetectionResults.All(x => x.Value != null));
            
            history.Add(result);
        }

        public void SetEnabled(bool value)
        {
            _isEnabled = value;
        }

        public bool GetEnabled()
        {
            return _isEnabled;
        }

        public double GetShiftValue(MeasurementType measurementType)
        {
            return _currentResults[measurementType].Shift;
        }

        public void SetShiftValue(MeasurementType measurementType, double value)
        {
            // A manual shift carries zero qualities. Unless the value is zero, only a later
            // candidate that passes the threshold replaces it, because the fallback branch runs
            // only for a zero stored shift.
            _currentResults[measurementType] = new WavelengthWaterbandDetectionResult(value, DefaultQualityValue, DefaultQualityValue);
        }

        public double GetDetectionQuality(MeasurementType measurementType)
        {
            return _currentResults[measurementType].CurrentDetectionQuality;
        }

        public double GetDetectionThresholdValue()
        {
            return _detectionThreshold;
        }
        
        public void SetDetectionThresholdValue(double value)
        {
            _detectionThreshold = value;
        }

        /// <summary>
        /// The shift is the current extremum wavelength minus the factory one, and zero if either
        /// side is null. A null side also counts as zero quality. Example: current LambdaExtr
        /// 1452.3 and factory 1452.0 give a shift of about 0.3.
        /// </summary>
        private static IWavelengthWaterbandDetectionResult CalculateResult(DriftCheckH2oPositionCalculationResult currentResult, DriftCheckH2oPositionCalculationResult factoryResult)
        {
            var currentQuality = currentResult?.Deriv2 ?? 0;
            var factoryQuality = factoryResult?.Deriv2 ?? 0;
            
            var shift = currentResult == null || factoryResult == null ? DefaultShiftValue : currentResult.LambdaExtr - factoryResult.LambdaExtr;
            
            return new WavelengthWaterbandDetectionResult(shift, currentQuality, factoryQuality);
        }
    }
}
