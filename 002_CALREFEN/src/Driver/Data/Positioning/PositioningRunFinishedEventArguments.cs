using System;
using CALREFEN.Common;

namespace CALREFEN.Driver.Data.Positioning
{
    /// <summary>
    /// Event data for a finished run. Both properties can be set publicly after construction.
    /// </summary>
    public class PositioningRunFinishedEventArguments : EventArgs, ITimestamp, IUnique
    {
        public PositioningRunFinishedEventArguments()
        {
        }

        public PositioningRunFinishedEventArguments(DateTime timeStamp, Guid guid)
        {
            TimeStamp = timeStamp;
            UniqueID = guid;
        }

        /// <summary>
        /// Time stamp of event
        /// </summary>
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Unique ID of the path
        /// </summary>
        public Guid UniqueID { get; set; }
    }
}
