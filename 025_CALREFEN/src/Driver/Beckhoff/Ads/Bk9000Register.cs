namespace CALREFEN.Driver.Beckhoff.Ads
{
    /// <summary>
    /// Represents the registers of the BK9000 bus coupler.
    /// </summary>
    public enum Bk9000Register : uint
    {
        /// <summary>
        /// Explicit register numbers, so member order has no effect on their values.
        /// </summary>
        OutputAtBusError = 0x3,
        BusCopplerCode = 0x90000,
        ClampCodes = 0x90001,
        IpAddress1And2 = 0x640000,
        IpAddress3And4 = 0x640001,
        WatchdogAmsAds = 0x64000E,
        LifeTimeAdsConnection = 0x64001B
    }
}
