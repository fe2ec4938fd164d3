/*
 * Carries a WifiConnectionState, fixed at construction and read-only, as the payload of
 * WifiAdapterManager's ConnectionStateEvent.
 */
using System;

namespace CALREFEN.Platform.Windows.Io.Wifi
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
