using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Data;
using CALREFEN.Common.Data;
using CALREFEN.Common;

namespace CALREFEN.Driver
{
    /// <summary>
    /// Defines interface for numerical input channel,
    /// which measures one value, e.g. Intensity, temperature, Voltage.
    /// </summary>
    public interface INumericalInputChannel: IMeasurementChannel<NumericalChannelData>
    {
        /// <summary>
        /// Gets the measurement type.
        /// </summary>
        NumericalMeasurementType MeasurementType { get; }

        /// <summary>
        /// Gets the parameters of the numerical input channel
        /// </summary>
        /// <returns>parameters of the numerical channel</returns>
        NumericalChannelParameter GetNumericalChannelParameter();
    }
}
