using System;
using CALREFEN.Common.Utility;
using CALREFEN.Driver.Data.Positioning;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// A channel data object that holds positioning information.
    /// </summary>
    public class PositionalChannelData : ChannelDataBase<ActionPosition>
    {
        /// <summary>
        /// Constructs a new instance with custom initial configuration.
        /// </summary>
        /// <param name="sourceID"></param>
        /// <param name="sourceName"></param>
        /// <param name="timeStamp"></param>
        /// <param name="actionPosition"></param>
        public PositionalChannelData(Guid sourceID, string sourceName, DateTime timeStamp, ActionPosition actionPosition)
            : base(sourceID, sourceName, timeStamp, actionPosition)
        {
        }

        /// <summary>
        /// Constructs a new instance with custom initial configuration.
        /// </summary>
        /// <param name="sourceID"></param>
        /// <param name="sourceName"></param>
        /// <param name="actionPosition"></param>
        public PositionalChannelData(Guid sourceID, string sourceName, ActionPosition actionPosition)
            : this(sourceID, sourceName, actionPosition?.TimeStamp ?? CalrefenDateTime.UtcNow, actionPosition)
        {
        }
    }
}
