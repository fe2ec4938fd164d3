namespace CALREFEN.Driver.Spectrometer.Compensation.Certificates
{
    /// <summary>
    /// There are three certificates: maximum, minimum and reflection feedback, each with its own
    /// name getter. All depend on the configured signal type, so the same call can return different
    /// spectra after reconfiguration.
    /// </summary>
    public interface ICertificateParameter
    {
        /// <summary>
        /// Gets the maximum certificate result for configured signal type.
        /// </summary>
        ICompensationCascadeSpectrum GetMaximumCertificate();

        /// <summary>
        /// Gets the name of maximum certificate result for configured signal type.
        /// </summary>
        string GetMaximumCertificateName();

        /// <summary>
        /// Gets the minimum certificate result for configured signal type.
        /// </summary>
        ICompensationCascadeSpectrum GetMinimumCertificate();

        /// <summary>
        /// Gets the name of minimum certificate result for configured signal type.
        /// </summary>
        string GetMinimumCertificateName();

        /// <summary>
        /// Gets the reflection feedback certificate result for configured signal type.
        /// </summary>
        ICompensationCascadeSpectrum GetReflectionFeedbackCertificate();

        /// <summary>
        /// Gets the name of reflection feedback certificate result for configured signal type.
        /// </summary>
        string GetReflectionFeedbackCertificateName();
    }
}
