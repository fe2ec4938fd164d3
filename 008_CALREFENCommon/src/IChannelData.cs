using CALREFEN.Common.Constants;

namespace CALREFEN.Common
{
    /// <summary>
    /// Interface for all typed channel data classes.
    /// </summary>
    public interface IChannelData<out TType> : IChannelData, IUnique, INamedSource, ISource, ITimestamp
    {
        /// <summary>
        /// Gets the channel data.
        /// </summary>
        TType Data { get; }
    }
}
