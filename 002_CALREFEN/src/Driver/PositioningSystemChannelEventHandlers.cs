/*
 * Delegates for events of a positioning system channel, namely errors, finished patterns, received
 * triggers and warnings, each handed the channel and an arguments object specific to that event.
 */
namespace CALREFEN.Driver
{
    public delegate void PositioningSystemChannelErrorEventHandler(IPositioningSystemChannel positioningSystemChannel, PositioningSystemChannelErrorEventArgs args);

    public delegate void PositioningSystemChannelPatternFinishedEventHandler(IPositioningSystemChannel axis, PositioningSystemChannelPatternFinishedEventArgs args);

    public delegate void PositioningSystemChannelTriggerReceivedEventHandler(IPositioningSystemChannel axis, PositioningSystemChannelTriggerReceivedEventArgs args);

    public delegate void PositioningSystemChannelWarningEventHandler(IPositioningSystemChannel axis, PositioningSystemChannelWarningEventArgs args);
}
