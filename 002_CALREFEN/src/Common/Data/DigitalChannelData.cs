using System;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// A channel data object that holds digital information.
    /// </summary>
    public class DigitalChannelData: ChannelDataBase<DigitalArgument>
    {
        /// <summary>
        /// Constructs a new instance with custom initial configuration.
        /// </summary>
        /// <param name="sourceId"></param>
        /// <param name="sourceName"></param>
        /// <param name="timeStamp"></param>
        /// <param name="digitalArgument"></param>
        public DigitalChannelData(Guid sourceId, string sourceName, DateTime timeStamp, DigitalArgument digitalArgument)
            : base(sourceId, sourceName,timeStamp, digitalArgument)
        {
        }
    }
}
