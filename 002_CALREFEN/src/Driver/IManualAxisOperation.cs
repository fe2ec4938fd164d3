/*
 * Moves an axis to a position, then raises PositioningTaskFinished.
 */
using CALREFEN.Driver.Data.Positioning;

namespace CALREFEN.Driver
{
    public interface IManualAxisOperation
    {
        void MoveToPosition(double position);
        /// <summary>
        /// Parameter order is acceleration, deceleration, then velocity.
        /// </summary>
        void MoveToPosition(double position, double acceleration, double deceleration, double velocity);

        event PositioningTaskFinishedEventHandler PositioningTaskFinished;
    }
}
