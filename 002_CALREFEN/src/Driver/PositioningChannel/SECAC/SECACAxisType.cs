namespace CALREFEN.Driver.PositioningChannel.SECAC
{
    /// <summary>
    /// Different axis types used for measuring calibration blocks.
    /// </summary>
    /// <remarks> C2NetAxisType.h Enumeration 'C2NetAxisType'</remarks>
    public enum SECACAxisType
    {
        /// <summary>
        /// Disabled axis.
        /// </summary>
        Disabled = 0x00,

        /// <summary>
        /// SECAC axis
        /// </summary>
        SECAC = 0x01,

        /// <summary>
        /// Passive axis.
        /// </summary>
        Passive = 0x02
    }
}
