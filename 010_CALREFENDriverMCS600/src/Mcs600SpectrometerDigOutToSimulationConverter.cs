using CALREFEN.Composables;
using CALREFEN.Driver.Actions;

namespace CALREFEN.Driver.MCS600
{
    /// <summary>
    /// MCS600 spectrometer digital out simulation converter.
    /// </summary>
    [ComposableToSimulationConverter(ComposableKind.DigitalOutputChannel, "MCS600|CORONA PLUS Digital Out")]
    public class Mcs600SpectrometerDigOutToSimulationConverter : CentaurusDigitalOutputChannelToSimulationConverter
    {
    }
}
