/*
 * Reports the end of a positioning task: the position reached, the target position and whether it
 * timed out. The constructor takes current before target, and both are doubles, so swapped
 * arguments still compile.
 */
using System;

namespace CALREFEN.Driver.Data.Positioning
{
    public class PositioningTaskFinishedEventArgs : EventArgs
    {
        public PositioningTaskFinishedEventArgs(double currentPosition, double targetPosition, bool timedOut)
        {
            CurrentPosition = currentPosition;
            TimedOut = timedOut;
            TargetPosition = targetPosition;
        }

        public double CurrentPosition { get; protected set; }

        public double TargetPosition { get; protected set; }

        public bool TimedOut { get; protected set; }
    }
}
