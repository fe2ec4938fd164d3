/*
 * Thrown when no WLAN interface exists for the configured adapter lookup.
 */
using System;

namespace CALREFEN.Platform.Windows.Io.Wifi
{
    internal class WifiAdapterNotFoundException : Exception
    {
        public WifiAdapterNotFoundException(string message) : base(message)
        {
        }
    }
}
