using System.Collections.Generic;

namespace CALREFEN.Driver.Spectrometer.Compensation.Interpolation
{
    /// <summary>
    /// One extrapolation wavelength per measurement type, keyed by MeasurementType.
    /// </summary>
    public interface IInterpolationCompensationStepResult : ICompensationStepResult
    {
        /// <summary>
        /// Gets extrapolation Start/End wavelength info for each spectrum.
        /// </summary>
        IReadOnlyDictionary<MeasurementType, double> Extrapolations
        {
            get;
        }
    }
}
