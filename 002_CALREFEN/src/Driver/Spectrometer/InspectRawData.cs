using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;

namespace CALREFEN.Driver.Spectrometer
{
    /// <summary>
    /// Delegate to inspect RawData when initial readings are retrieved.
    ///
    /// Return True if your tests passed and the initial readings are valid.
    /// Return False if initial measurement failed to degenerated measurement plan
    /// or acceptance criteria and you want to cancel readings acquisition. CALREFEN will call
    /// your method again if measurement results are unusable to give you a chance to check the
    /// hardware status or other resources if your inspection failed.
    /// </summary>
    public delegate bool InspectRawData(ISpectralMeasurementUnit spectralMeasurementUnit, SpectralOperationBehavior behavior, ChannelScan scan);
}
