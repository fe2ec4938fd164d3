/*
 * Supplies certificate spectra read from the measurement unit's maximum, minimum and reflection
 * feedback certificate data, each with its name. ReadCertificateFile and the certificate data are
 * reached through SpectralMeasurementUnitBase, so the unit is kept as that type. Each getter reads
 * the file again on every call and returns null when nothing was read.
 */
using CALREFEN.Driver.Spectrometer.Compensation.Certificates;

namespace CALREFEN.Driver.Spectrometer.Compensation.Wrapper
{
    public class SpectralMeasurementUnitCertificateParameter : ICertificateParameter
    {
        #region Fields
        private readonly SpectralMeasurementUnitBase _measurementUnit;
        #endregion

        #region Constructors
        public SpectralMeasurementUnitCertificateParameter(ISpectralMeasurementUnit measurementUnit)
        {
            _measurementUnit = measurementUnit as SpectralMeasurementUnitBase;
        }
        #endregion

        #region Public Methods
        public ICompensationCascadeSpectrum GetMaximumCertificate()
        {
            var certificate = _measurementUnit.ReadCertificateFile(_measurementUnit.MaximumCertificateData);
            if (certificate == null) return null;
            // The same percent rule applies as for the minimum certificate: a certificate with a
            // maximum of 95 is divided by 100, while one peaking at 1.2 is kept as it is.
            if(certificate.Max > 1.5) certificate /= 100d;
            return new SpectrumCompensationCascadeSpectrum(System.Guid.Empty, certificate);
        }

        public string GetMaximumCertificateName()
        {
            // Null when no maximum certificate data is set.
            return _measurementUnit.MaximumCertificateData?.Name;
        }

        public ICompensationCascadeSpectrum GetMinimumCertificate()
        {
            var certificate = _measurementUnit.ReadCertificateFile(_measurementUnit.MinimumCertificateData);
            if (certificate == null) return null;
            // A maximum above 1.5 is taken as percent and scaled to a fraction.
            if (certificate.Max > 1.5) certificate /= 100d;
            return new SpectrumCompensationCascadeSpectrum(System.Guid.Empty, certificate);
        }

        public string GetMinimumCertificateName()
        {
            return _measurementUnit.MinimumCertificateData?.Name;
        }

        public ICompensationCascadeSpectrum GetReflectionFeedbackCertificate()
        {
            var certificate = _measurementUnit.ReadCertificateFile(_measurementUnit.RfbCertificateData);
            // No percent scaling is applied to this certificate.
            if (certificate == null) return null;
            return new SpectrumCompensationCascadeSpectrum(System.Guid.Empty, certificate);
        }

        public string GetReflectionFeedbackCertificateName()
        {
            return _measurementUnit.RfbCertificateData?.Name;
        }
        #endregion
    }
}
