/*
 * Serves the cascade's interpolation and certificate parameters from one spectral measurement
 * unit. Each call creates a new wrapper over the same unit, so values are read from the unit when
 * the wrapper is used, not when it is made.
 */
using CALREFEN.Driver.Spectrometer.Compensation.Certificates;
using CALREFEN.Driver.Spectrometer.Compensation.Interpolation;

namespace CALREFEN.Driver.Spectrometer.Compensation.Wrapper
{
    public class SpectralMeasurementUnitCompensationParameterSource : ICompensationParameterSource
    {
        #region Fields
        private readonly ISpectralMeasurementUnit _measurementUnit;
        #endregion
        
        #region Constructors
        public SpectralMeasurementUnitCompensationParameterSource(ISpectralMeasurementUnit measurementUnit)
        {
            _measurementUnit = measurementUnit;
        }
        #endregion

        #region Public Methods
        public IInterpolationParameter GetInterpolationParameter()
        {
            return new SpectralMeasurementUnitInterpolationParameter(_measurementUnit);
        }

        public ICertificateParameter GetCertificateParameter()
        {
            return new SpectralMeasurementUnitCertificateParameter(_measurementUnit);
        }
        #endregion
    }
}
