/*
 * Exception carrying only a message; the adapter manager's Initialize catches and logs it.
 */
using System;

namespace CALREFEN.IO.Wifi.API
{
    public class EnableDisableHwDeviceException : Exception
    {
        public EnableDisableHwDeviceException(string message)
            : base(message)
        {
        }
    }
}
