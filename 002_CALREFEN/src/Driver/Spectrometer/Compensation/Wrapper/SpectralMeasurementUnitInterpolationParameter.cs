/*
 * Gives the interpolation start, end and step width of a measurement unit, read from it on every
 * access.
 */
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Spectrometer.Compensation.Interpolation;

namespace CALREFEN.Driver.Spectrometer.Compensation.Wrapper
{
    public class SpectralMeasurementUnitInterpolationParameter : IInterpolationParameter
    {
        #region Fields
        private readonly IInterpolationSettings _measurementUnit;
        #endregion

        #region Constructors
        public SpectralMeasurementUnitInterpolationParameter(ISpectralMeasurementUnit measurementUnit)
        {
            // This assignment compiles because ISpectralMeasurementUnit extends
            // IInterpolationSettings; only those settings are kept.
            _measurementUnit = measurementUnit;
        }
        #endregion

        #region Public Methods
        public double StartWavelength
        {
            get { return _measurementUnit.InterpolatedStartWave; }
        }

        public double EndWavelength
        {
            get { return _measurementUnit.InterpolatedEndWave; }
        }

        public double WavelengthStep
        {
            get { return _measurementUnit.InterpolatedStepWidth; }
        }
        #endregion
    }
}
