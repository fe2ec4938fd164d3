namespace CALREFEN.Driver.Spectrometer.Compensation.Certificates
{
    /// <summary>
    /// Certificate is a plain array with no wavelengths, unlike the spectra in Results.
    /// </summary>
    public interface ICertificateCompensationStepResult : ICompensationStepResult
    {
        /// <summary>
        /// Returns the name of certificate result.
        /// </summary>
        string Name
        {
            get;
        }

        /// <summary>
        /// Returns the certificate result.
        /// </summary>
        double[] Certificate
        {
            get;
        }
    }
}
