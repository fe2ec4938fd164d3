/*
 * Extends the step result with waterband data per measurement type: this run's candidate
 * detection, the detection actually applied, and whether factory references existed for every
 * type. The waterband step fills CurrentResults only for types that have a bypass spectrum. It
 * then fills UsedResults for every type and sets the availability flag before the result enters
 * the history.
 */
using System.Collections.Generic;

namespace CALREFEN.Driver.Spectrometer.Compensation.WavelengthWaterband
{
    public class WavelengthWaterbandCompensationStepResult : CompensationStepResult, IWavelengthWaterbandCompensationStepResult
    {
        private readonly Dictionary<MeasurementType, IWavelengthWaterbandDetectionResult> _currentResults;
        private readonly Dictionary<MeasurementType, IWavelengthWaterbandDetectionResult> _usedResults;

        public WavelengthWaterbandCompensationStepResult(ICompensationStep sourceStep)
            : base(sourceStep)
        {
            _currentResults = new Dictionary<MeasurementType, IWavelengthWaterbandDetectionResult>();
            _usedResults = new Dictionary<MeasurementType, IWavelengthWaterbandDetectionResult>();
        }

        public IReadOnlyDictionary<MeasurementType, IWavelengthWaterbandDetectionResult> CurrentResults => _currentResults;

        public IReadOnlyDictionary<MeasurementType, IWavelengthWaterbandDetectionResult> UsedResults => _usedResults;

        public bool IsFactoryReferenceAvailable { get; private set; }

        public void AddCurrentResult(MeasurementType measurementType, IWavelengthWaterbandDetectionResult result)
        {
            // Dictionary.Add throws on a repeated type, so each type can be added only once per
            // result here and in AddUsedResult.
            _currentResults.Add(measurementType, result);
        }

        public void AddUsedResult(MeasurementType measurementType, IWavelengthWaterbandDetectionResult result)
        {
            _usedResults.Add(measurementType, result);
        }

        public void SetIsFactoryReferenceAvailable(bool isAvailable)
        {
            IsFactoryReferenceAvailable = isAvailable;
        }
    }
}
