/*
 * Message-only exception that WifiAdapterManager's constructor catches and logs during adapter
 * setup.
 */
using System;

namespace CALREFEN.Platform.Windows.Io.Wifi.API
{
    public class EnableDisableHwDeviceException : Exception
    {
        public EnableDisableHwDeviceException(string message) : base(message)
        {
        }
    }
}
