using CALREFEN.Driver.Spectrometer.Compensation.Certificates;
using CALREFEN.Driver.Spectrometer.Compensation.Interpolation;

namespace CALREFEN.Driver.Spectrometer.Compensation
{
    /// <summary>
    /// Parameters shared by the whole cascade, unlike the per-input sources on
    /// ICompensationCascadeInput.
    /// </summary>
    public interface ICompensationParameterSource
    {
        /// <summary>
        /// Returns the interpolation parameter source.
        /// </summary>
        IInterpolationParameter GetInterpolationParameter();

        /// <summary>
        /// Returns the certificate parameter source.
        /// </summary>
        ICertificateParameter GetCertificateParameter();
    }
}
