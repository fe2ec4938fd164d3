using System.Collections.Generic;

namespace CALREFEN.Driver.Spectrometer.Compensation.WavelengthWaterband
{
    /// <summary>
    /// CurrentResults describe the measured spectrum and UsedResults the shift applied to the
    /// result, so the two may differ. IsFactoryReferenceAvailable shows whether a factory spectrum
    /// was present.
    /// </summary>
    public interface IWavelengthWaterbandCompensationStepResult : ICompensationStepResult
    {
        /// <summary>
        /// Gets the results of wavelength detection for current spectrum result by measurement type.
        /// </summary>
        IReadOnlyDictionary<MeasurementType, IWavelengthWaterbandDetectionResult> CurrentResults
        {
            get;
        }

        /// <summary>
        /// Gets the results of wavelength detection for result spectrum by measurement type. Results maybe shifted.
        /// </summary>
        IReadOnlyDictionary<MeasurementType, IWavelengthWaterbandDetectionResult> UsedResults
        {
            get;
        }

        /// <summary>
        /// Gets whether factory spectrum was available to calculate wavelength shift.
        /// </summary>
        bool IsFactoryReferenceAvailable
        {
            get;
        }
    }
}
