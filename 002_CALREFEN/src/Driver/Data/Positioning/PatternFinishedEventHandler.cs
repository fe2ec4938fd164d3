/*
 * Delegate for finished patterns, which receives the axis and the pattern-finished arguments.
 */
namespace CALREFEN.Driver.Data.Positioning
{
    public delegate void PatternFinishedEventHandler(IAxis axis, PatternFinishedEventArgs args);
}
