using CALREFEN.Common;
using CALREFEN.Composables;
using System;

namespace CALREFEN.Driver.Beckhoff
{
    /// <summary>
    /// Describes beckhoff buslink. Needs to implement IUnique to make endpoint identification possible when handling datasets. 
    /// </summary>
    public interface IBeckhoffBuslink : IBuslink, IComposable, IUnique, IDisposable
    {
        /// <summary>
        /// Flag for determining if the watchdog should be used to monitor connection to the BK9000
        /// </summary>
        bool UseWatchdogAmsAds { get; }

        /// <summary>
        /// Watchdog clamping time in 100ms steps (4000 ms by default = 40 (0x0028)).
        /// </summary>
        ushort WatchdogAmsAds { get; }

        /// <summary>
        /// Gets or sets the IPAdress
        /// </summary>
        string IPAddress { get; set; }
    }
}
