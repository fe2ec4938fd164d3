/*
 * Holds minimum, maximum and Rfb certificate data as settable named byte data.
 */
using CALREFEN.Common.Data;

namespace CALREFEN.Driver
{
    public interface IReflectionMeasurementUnit
    {
        NamedByteData MinimumCertificateData { get; set; }
        NamedByteData MaximumCertificateData { get; set; }
        NamedByteData RfbCertificateData { get; set; }
    }
}
