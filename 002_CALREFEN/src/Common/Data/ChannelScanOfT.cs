using System;
using CALREFEN.Common.Utility;
using CALREFEN.Driver.Data.Positioning;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Represents a channel scan with a specific argument type. This should lead to a more gentle way storing stuff in a channelscan.
    /// </summary>
    /// <typeparam name="TType">The type of the data.</typeparam>
    [Serializable]
    public class ChannelScan<TType> : ChannelScanBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelScan{TType}"/> class.
        /// </summary>
        public ChannelScan()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelScan{TType}"/> class.
        /// </summary>
        /// <param name="argument">The data.</param>
        ///  <param name="sourceEntityID">Source entity id.</param>
        /// <param name="stamp">Timestamp of the scan.</param>
        public ChannelScan(TType argument, Guid sourceEntityID, DateTime stamp):this(argument, sourceEntityID, stamp, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelScan{TType}"/> class.
        /// </summary>
        /// <param name="argument">The data.</param>
        /// <param name="sourceEntityID">Source entity id.</param>
        /// <param name="stamp">Timestamp of the scan.</param>
        /// <param name="position">Optional stage position of the scan.</param>
        public ChannelScan(TType argument, Guid sourceEntityID, DateTime stamp, Driver.Data.Positioning.ActionPosition position)
        {
            // Position can be null when the shorter constructor is used, so readers must check it.
            ArgumentData = argument;
            SourceEntityID = sourceEntityID;
            // The timestamp comes from the caller and is not derived from the argument.
            TimeStamp = stamp;
            Position = position;
        }

        /// <summary>
        /// Gets or sets the argument data.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public TType ArgumentData { get; set; }


    }
}
