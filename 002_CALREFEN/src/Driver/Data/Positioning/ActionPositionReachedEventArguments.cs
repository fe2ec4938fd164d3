using System;

using CALREFEN.Common;

namespace CALREFEN.Driver.Data.Positioning
{
    /// <summary>
    /// Invoked when an action position has been reached.
    /// </summary>
    public class ActionPositionReachedEventArguments : EventArgs, ITimestamp
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ActionPositionReachedEventArguments"/> class.
        /// </summary>
        /// <param name="acp">The ap.</param>
        public ActionPositionReachedEventArguments(ActionPosition acp) : this(acp, acp.TimeStamp) {}

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionPositionReachedEventArguments"/> class.
        /// </summary>
        /// <param name="acp">The ap.</param>
        /// <param name="timeStamp">The time stamp.</param>
        public ActionPositionReachedEventArguments(ActionPosition acp, DateTime timeStamp)
        {
            // The single-argument constructor takes the timestamp from the action position itself,
            // not from the time the event is raised. acp must not be null there.
            ActionPosition = acp;
            TimeStamp = timeStamp;
        }

        public ActionPosition ActionPosition { get; }

        /// <summary>
        /// Settable by handlers, separately from ActionPosition.IsHandled.
        /// </summary>
        public bool IsHandled { get; set; }

        public DateTime TimeStamp { get; protected set; }
    }
}
