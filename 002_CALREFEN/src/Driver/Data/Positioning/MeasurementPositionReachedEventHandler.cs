/*
 * Delegate called with the sending axis when a measurement position is reached.
 */
namespace CALREFEN.Driver.Data.Positioning
{
    using CALREFEN.Driver.Data.PositioningSystem;

    public delegate void MeasurementPositionReachedEventHandler(IAxis sender,
        MeasurementPositionReachEventArgs args);
}
