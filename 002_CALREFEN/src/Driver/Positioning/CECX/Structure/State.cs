namespace CALREFEN.Driver.Positioning.CECX.Structure
{
    /// <summary>
    /// Positioning channel states definition.
    /// </summary>
    /// <remarks>C2NetState.h Enumeration 'C2NetState'</remarks>
    public enum State : byte
    {
        /// <summary>
        /// The firmware is not configured.
        /// </summary>
        Uninitialized = 0x00,

        /// <summary>
        /// The firmware is in programming mode.
        /// </summary>
        Programming = 0x01,

        /// <summary>
        /// The firmware is configured.
        /// </summary>
        Initialized = 0x02,

        /// <summary>
        /// Automatic mode is active.
        /// </summary>
        AutomaticMode = 0x03,

        /// <summary>
        /// Stopped
        /// </summary>
        Stopped = 0x04,

        /// <summary>
        /// Processing error.
        /// </summary>
        Error = 0x0A
    }
}
