namespace CALREFEN.Driver.Beckhoff.Ads
{
    /// <summary>
    /// Multiple Marshaling/ADS settings in relation to the Beckhoff BK9000: Setting register offsets
    /// </summary>
    public enum Bk9000Register : uint
    {
        /// <summary>
        /// Register address of the output behaviour which enables explicit instructions in case of bus errors
        /// </summary>
        OutputAtBusError = 3,

        /// <summary>
        /// Register address of the bus coupler and the possibility to read out attached clamp classes (Beckhoff: KS2000 Konfigurations-Software, KS2000_V4.7_31daysTrial_V2.0_DE.pdf, S. 36 ff)
        /// </summary>
        BusCopplerCode = 0x09_0000,

        /// <summary>
        /// Register address of the clamp configuration and the possibility to read out attached clamp classes (Beckhoff: KS2000 Konfigurations-Software, KS2000_V4.7_31daysTrial_V2.0_DE.pdf, S. 36 ff)
        /// </summary>
        ClampCodes = 0x09_0001,

        /// <summary>
        /// Register address of the IP-address
        /// </summary>
        IpAddress1And2 = 0x64_0000,

        /// <summary>
        /// Register address of the IP-address
        /// </summary>
        IpAddress3And4 = 0x64_0001,

        /// <summary>
        /// Register address of the setting the ADS-connection watchdog
        /// </summary>
        WatchdogAmsAds = 0x64_000E,

        /// <summary>
        /// Register address of the setting of the maximum ADS-connection service life
        /// </summary>
        LifeTimeAdsConnection = 0x64_001B,
    }
}
