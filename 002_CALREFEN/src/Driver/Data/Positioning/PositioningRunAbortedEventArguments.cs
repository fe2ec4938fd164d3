/*
 * Event data for an aborted positioning run, holding a timestamp and a unique id. The setters are
 * protected, so outside code can fill them only through the two-argument constructor; the
 * parameterless one leaves the DateTime and Guid defaults.
 */
using System;
using CALREFEN.Common;

namespace CALREFEN.Driver.Data.Positioning
{
    public class PositioningRunAbortedEventArguments : EventArgs, ITimestamp, IUnique
    {
        public PositioningRunAbortedEventArguments()
        {
        }

        public PositioningRunAbortedEventArguments(DateTime timeStamp, Guid guid)
        {
            TimeStamp = timeStamp;
            UniqueID = guid;
        }

        /// <summary>
        /// Uniqueidentifier
        /// </summary>
        public Guid UniqueID { get; protected set; }

        /// <summary>
        /// Timestamp of occurance
        /// </summary>
        public DateTime TimeStamp { get; protected set; }
    }
}
