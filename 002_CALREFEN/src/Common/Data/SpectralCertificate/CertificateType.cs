/*
 * Names the verification a spectral certificate is for, or Unknown.
 */
namespace CALREFEN.Common.Data.SpectralCertificate
{
    public enum CertificateType
    {
        Unknown,
        PhotometricVerification,
        WavelengthVerification
    }
}
