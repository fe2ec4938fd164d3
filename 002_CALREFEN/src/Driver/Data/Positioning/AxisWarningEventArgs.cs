/*
 * Carries one axis warning message to event handlers; only this class or subclasses can change it.
 */
using System;

namespace CALREFEN.Driver.Data.Positioning
{
    public class AxisWarningEventArgs : EventArgs
    {
        public string WarningMessage { get; protected set; }

        public AxisWarningEventArgs(string warningMessage)
        {
            WarningMessage = warningMessage;
        }
    }
}
