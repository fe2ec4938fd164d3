/*
 * Digital output that is also readable as an input; Write and RegisterOutputBits take a source
 * Guid.
 */
using CALREFEN.Common.Data;
using CALREFEN.Common;

namespace CALREFEN.Driver
{
    public interface IDigitalOutputChannel : IDuplexMeasurementChannel<DigitalArgument, DigitalChannelData>, IDigitalInputChannel
    {
        void Write(DigitalArgument values, System.Guid sourceID);
        bool RegisterOutputBits(System.Guid sourceID, ByteBitMask usedBits);
    }
}
