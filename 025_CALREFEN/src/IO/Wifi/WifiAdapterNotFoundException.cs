/*
 * Thrown when no WLAN interface exists; several manager methods catch and log it.
 */
using System;

namespace CALREFEN.IO.Wifi
{
    internal class WifiAdapterNotFoundException : Exception
    {
        public WifiAdapterNotFoundException(string message)
            : base(message)
        {
        }
    }
}
