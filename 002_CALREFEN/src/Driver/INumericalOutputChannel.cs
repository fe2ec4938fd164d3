using CALREFEN.Common.Data;

namespace CALREFEN.Driver
{
    /// <summary>
    /// Numerical channel that can be written, e.g. a set voltage; it is also a numerical input
    /// channel, so its value can be read back where CanRead allows it.
    /// </summary>
    public interface INumericalOutputChannel : IDuplexMeasurementChannel<double, NumericalChannelData>, INumericalInputChannel
    {
    }
}
