using System;
using CALREFEN.Common.Utility;
using CALREFEN.Driver.Data.Positioning;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Base class for ChannelScan.
    /// </summary>
    [Serializable]
    public class ChannelScanBase : IUnique, ITimestamp
    {
        /// <summary>
        /// Stage position of scan.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public Driver.Data.Positioning.ActionPosition Position { get; set; }

        /// <summary>
        /// Timestamp of the ScanItem
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Source entity id.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public Guid SourceEntityID { get; set; }

        /// <summary>
        /// Unique Id for a scan that is also used to group channel data, DO NOT USE!.
        /// </summary>
        public Guid UniqueID => SourceEntityID;

        /// <summary>
        /// Source of the containing channel scan.
        /// </summary>
        public CALREFEN.Composables.IComposable Source { get; set; }
    }
}
