namespace CALREFEN.Driver.Beckhoff.Ads
{
    /// <summary>
    /// ADS-specific enumeration for the different IndexGroups (Beckhoff, KS2000_ADS_Development_V1.5_EN.pdf, S.17 Tabelle 7)
    /// </summary>
    public enum AdsIdxGroup : uint
    {
        /// <summary>
        /// Read or write from/to a register, indexOffset is the offset id (Beckhoff, KS2000_ADS_Development_V1.5_EN.pdf, S.17 Tabelle 2)
        /// </summary>
        Register = 0x00000000,

        /// <summary>
        /// Read from I/O-points directly, indexOffset is the nth I/O-point (Beckhoff, KS2000_ADS_Development_V1.5_EN.pdf, S.17 Tabelle 7)
        /// </summary>
        Read = 0xF020, // 61472

        /// <summary>
        /// Write to I/O-points directly, indexOffset is the nth I/O-point (Beckhoff, KS2000_ADS_Development_V1.5_EN.pdf, S.17 Tabelle 7)
        /// </summary>
        Write = 0xF030, // 61488
    }
}
