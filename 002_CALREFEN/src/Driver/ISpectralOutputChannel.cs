using CALREFEN.Common.Data;

namespace CALREFEN.Driver
{
    /// <summary>
    /// Spectral channel that can also be written; CanRead tells whether it still delivers data as an input.
    /// </summary>
    public interface ISpectralOutputChannel : IDuplexMeasurementChannel<SpectralChannelData, SpectralChannelData>, ISpectralInputChannel
    {
    }
}
