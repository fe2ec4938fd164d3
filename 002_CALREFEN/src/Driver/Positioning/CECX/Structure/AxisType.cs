namespace CALREFEN.Driver.Positioning.CECX.Structure
{
    /// <summary>
    /// Different axis types.
    /// </summary>
    /// <remarks>C2NetAxisType.h Enumeration 'C2NetAxisType'</remarks>
    public enum AxisType : byte
    {
        /// <summary>
        /// Disabled axis.
        /// </summary>
        Disabled = 0x00,

        /// <summary>
        /// CMMS axis.
        /// </summary>
        CMMS_AS = 0x01,

        /// <summary>
        /// Passive axis.
        /// </summary>
        Passive = 0x02,

        /// <summary>
        /// Encoder axis.
        /// </summary>
        Encoder = 0x03,

        /// <summary>
        /// Simulated encoder axis.
        /// </summary>
        SimulatedEncoder = 0x04
    }
}
