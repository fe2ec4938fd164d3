/*
 * Delegate for finished positioning tasks, which receives the axis and the task arguments.
 */
namespace CALREFEN.Driver.Data.Positioning
{
    public delegate void PositioningTaskFinishedEventHandler(IAxis axis,
        PositioningTaskFinishedEventArgs args);
}
