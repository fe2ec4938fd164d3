/*
 * Event arguments holding one read-only connection state, raised for ACM notifications and for
 * rejected profiles.
 */
using System;

namespace CALREFEN.IO.Wifi
{
    public class WifiConnectionStateEventArgs : EventArgs
    {
        public WifiConnectionStateEventArgs(WifiConnectionState state)
        {
            ConnectionState = state;
        }

        public WifiConnectionState ConnectionState { get; }
    }
}
