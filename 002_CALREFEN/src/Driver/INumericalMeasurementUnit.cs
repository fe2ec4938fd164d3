using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;

namespace CALREFEN.Driver
{
    /// <summary>
    /// Defines interface for numerical measurement units,
    /// which measures one value, e.g. Intensity, temperature, Voltage.
    /// </summary>
    public interface INumericalMeasurementUnit : IMeasurementUnit
    {
        /// <summary>
        /// The main channel of the unit; NumericalChannels lists all of its channels.
        /// </summary>
        INumericalInputChannel MeasurementChannel { get; }
        IComposableCollection<INumericalInputChannel> NumericalChannels { get; set; }
    }
}
