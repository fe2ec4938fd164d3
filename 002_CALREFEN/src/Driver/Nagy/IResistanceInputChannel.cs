#nullable enable
using CALREFEN.Common.Data;

namespace CALREFEN.Driver.Nagy
{
    /// <summary>
    /// The base resistance input channel interface.
    /// </summary>
    public interface IResistanceInputChannel : INumericalInputChannel
    {
        /// <summary>
        /// Zero calibration of instrument with closed probe feedback connector.
        /// </summary>
        /// <param name="channelNo">The channel number to handle</param>
        void DoZeroCalibration( uint channelNo );
    }
}
