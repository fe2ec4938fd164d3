using System;
using CALREFEN.Common;
using CALREFEN.Common.Utility;

namespace CALREFEN.Driver.Data.Positioning
{
    /// <summary>
    /// Invoked when an <see cref="AxisPosition"/> has been reached.
    /// </summary>
    public class AxisPositionReachedEventArguments : EventArgs, ITimestamp
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AxisPositionReachedEventArguments"/> class.
        /// </summary>
        /// <param name="axisPosition">The ap.</param>
        public AxisPositionReachedEventArguments(AxisPosition axisPosition) : this(axisPosition, CalrefenDateTime.Now) {}

        /// <summary>
        /// Initializes a new instance of the <see cref="AxisPositionReachedEventArguments"/> class.
        /// </summary>
        /// <param name="axisPosition">The ap.</param>
        /// <param name="timeStamp">The time stamp.</param>
        public AxisPositionReachedEventArguments(AxisPosition axisPosition, DateTime timeStamp)
        {
            // The single-argument constructor stamps the current time, not AxisPosition.TimeStamp.
            // This differs from the ActionPosition event.
            AxisPosition = axisPosition;
            TimeStamp = timeStamp;
        }

        /// <summary>
        /// Public setter, so handlers can replace the position being reported.
        /// </summary>
        public AxisPosition AxisPosition { get; set; }

        public DateTime TimeStamp { get; protected set; }
    }
}
