/*
 * Raises ManualLampStateChanged with its own event args type.
 */
using System;

namespace CALREFEN.Driver
{

    public interface IManualLampControl
    {
        event EventHandler<ManualLampStateChangedEventArgs> ManualLampStateChanged;
    }
}
