/*
 * Delegate for finished referencing, which receives the axis and its referencing arguments.
 */
namespace CALREFEN.Driver.Data.Positioning
{
    public delegate void ReferencingFinishedEventHandler(IAxis axis, ReferencingEventArgs args);
}
