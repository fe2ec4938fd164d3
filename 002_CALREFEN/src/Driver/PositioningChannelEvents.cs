using CALREFEN.Common.Data;
using CALREFEN.Driver.Data.Positioning;
using CALREFEN.Driver.Data.PositioningSystem;
using System;

namespace CALREFEN.Driver
{
    /// <summary>
    /// Represents information about a warning that occurred in positioning system axis.
    /// </summary>
    public class PositioningSystemChannelWarningEventArgs : AxisWarningEventArgs
    {
        /// <summary>
        /// Axis raised this event.
        /// </summary>
        public IAxis Axis { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PositioningSystemChannelWarningEventArgs"/> class.
        /// </summary>
        /// <param name="axisWarningEventArgs"><see cref="AxisWarningEventArgs"/> from axis</param>
        /// <param name="axis"><see cref="IAxis"/> raised the event.</param>
        public PositioningSystemChannelWarningEventArgs(AxisWarningEventArgs axisWarningEventArgs, IAxis axis)
            : base(axisWarningEventArgs.WarningMessage)
        {
            // The warning text is copied from the axis event; the axis itself is kept so handlers
            // can tell which axis raised it.
            Axis = axis;
        }
    }

    /// <summary>
    /// Represents information about an error that occurred in positioning system axis.
    /// </summary>
    public class PositioningSystemChannelErrorEventArgs : AxisErrorEventArgs
    {
        /// <summary>
        /// Axis raised this event.
        /// </summary>
        public IAxis Axis { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PositioningSystemChannelErrorEventArgs"/> class.
        /// </summary>
        /// <param name="axisErrorEventArgs"><see cref="AxisErrorEventArgs"/> from axis</param>
        /// <param name="axis"><see cref="IAxis"/> raised the event.</param>
        public PositioningSystemChannelErrorEventArgs(AxisErrorEventArgs axisErrorEventArgs, IAxis axis)
            : base(axisErrorEventArgs.ErrorCode, axisErrorEventArgs.ErrorMessage, axisErrorEventArgs.Exception)
        {
            // Error code, message and exception are forwarded unchanged from the axis event.
            Axis = axis;
        }
    }

    /// <summary>
    /// Represents information about a pattern that finished execution.
    /// </summary>
    public class PositioningSystemChannelPatternFinishedEventArgs
    {
        /// <summary>
        /// Represents the pattern that has finished execution.
        /// </summary>
        public Pattern Pattern { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PositioningSystemChannelPatternFinishedEventArgs"/> class.
        /// </summary>
        /// <param name="pattern">The <see cref="Pattern"/> represents the pattern.</param>
        public PositioningSystemChannelPatternFinishedEventArgs(Pattern pattern)
        {
            // Stored as given; null is not rejected.
            Pattern = pattern;
        }
    }

    /// <summary>
    /// Represents data about a trigger start condition being received.
    /// </summary>
    public class PositioningSystemChannelTriggerReceivedEventArgs
    {
        /// <summary>
        /// The <see cref="MoveStartCondition"/> that has been received.
        /// </summary>
        public MoveStartCondition Condition { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PositioningSystemChannelTriggerReceivedEventArgs"/> class.
        /// </summary>
        /// <param name="condition">The <see cref="MoveStartCondition"/> that has been received.</param>
        public PositioningSystemChannelTriggerReceivedEventArgs(MoveStartCondition condition)
        {
            // Stored as given; the receiver decides how to react to the condition.
            this.Condition = condition;
        }
    }
    
}
