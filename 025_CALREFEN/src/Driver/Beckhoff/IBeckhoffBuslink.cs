using System;
using CALREFEN.Common;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Beckhoff
{
    /// <summary>
    /// Contract of a Beckhoff bus coupler.
    /// </summary>
    public interface IBeckhoffBuslink : IBuslink, IComposable, IUnique, IDisposable
    {
        /// <summary>
        /// Gets whether the AMS/ADS watchdog is used.
        /// </summary>
        bool UseWatchdogAmsAds { get; }

        /// <summary>
        /// Gets the AMS/ADS watchdog value.
        /// </summary>
        ushort WatchdogAmsAds { get; }

        /// <summary>
        /// Gets or sets the IP address of the bus coupler.
        /// </summary>
        string IPAddress { get; set; }
    }
}
