/*
 * Positioning-system channel that runs patterns and reports readiness and property changes. It
 * raises events for a finished pattern, a received trigger, warnings and errors.
 */
using CALREFEN.Common;
using CALREFEN.Composables;
using CALREFEN.Driver.Data.PositioningSystem;
using System.ComponentModel;

namespace CALREFEN.Driver
{
    public interface IPositioningSystemChannel : IAutomaticPositioningOperation, IComposable, IInitializable, INotifyPropertyChanged
    {
        bool IsReady { get; }

        event PositioningSystemChannelPatternFinishedEventHandler PatternFinished;

        event PositioningSystemChannelTriggerReceivedEventHandler TriggerReceived;

        event PositioningSystemChannelWarningEventHandler Warning;

        event PositioningSystemChannelErrorEventHandler Error;
    }
}
