/*
 * Declares a spectral measurement channel carrying SpectralChannelData, adding its measurement
 * channel type and its spectral channel parameters, both tagged for use in all domains.
 */
using CALREFEN.Common;
using CALREFEN.Common.Attributes;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Driver.Data;

namespace CALREFEN.Driver
{
    public interface ISpectralInputChannel : IMeasurementChannel<SpectralChannelData>
    {
        [Usage(UsageDomains.All, Tags = new[] { "CALREFEN", "CrystalBall" })]
        SpectralMeasurementChannelType MeasurementType { get; }

        [Usage(UsageDomains.All, Tags = new[] { "CALREFEN", "CrystalBall" })]
        SpectralChannelParameter GetSpectralChannelParameter();
    }
}
