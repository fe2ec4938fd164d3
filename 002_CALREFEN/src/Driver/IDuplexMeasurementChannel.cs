/*
 * Read-write measurement channels: the non-generic form writes an object, the generic form adds a
 * typed Write.
 */
using CALREFEN.Common;
using CALREFEN.Composables;

namespace CALREFEN.Driver
{
    public interface IDuplexMeasurementChannel : IMeasurementChannel
    {
        /// <summary>
        /// Writes the data to the channel
        /// </summary>
        void Write(object data);
    }

    /// <summary>
    /// TDataType is contravariant (in) for writes and TChannelDataType covariant (out) for reads.
    /// </summary>
    public interface IDuplexMeasurementChannel<in TDataType, out TChannelDataType> : IMeasurementChannel<TChannelDataType>, IDuplexMeasurementChannel
        where TChannelDataType : IChannelData
    {
        bool CanRead { get; set; }

        void Write(TDataType data);

    }

}
