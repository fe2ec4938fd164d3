/*
 * Step result that also records, for each measurement type, how far interpolation had to
 * extrapolate. SetExtrapolation keeps only the largest value seen per type.
 */
using System.Collections.Generic;

namespace CALREFEN.Driver.Spectrometer.Compensation.Interpolation
{
    public class InterpolationCompensationStepResult : CompensationStepResult, IInterpolationCompensationStepResult
    {
        private readonly Dictionary<MeasurementType, double> _extrapolations;

        public InterpolationCompensationStepResult(ICompensationStep sourceStep) : base(sourceStep)
        {
            _extrapolations = new Dictionary<MeasurementType, double>();
        }

        public IReadOnlyDictionary<MeasurementType, double> Extrapolations => _extrapolations;

        public void SetExtrapolation(MeasurementType measurementType, double extrapolation)
        {
            // Example: setting Sample to 5 and then 3 leaves 5, and a later 8 replaces it. The
            // first value for a type is always stored as given.
            if (_extrapolations.ContainsKey(measurementType))
            {
                if (extrapolation > _extrapolations[measurementType])
                {
                    _extrapolations[measurementType] = extrapolation;
                }
            }
            else
            {
                _extrapolations.Add(measurementType, extrapolation);
            }
        }
    }
}
