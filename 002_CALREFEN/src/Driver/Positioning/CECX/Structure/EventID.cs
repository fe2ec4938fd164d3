namespace CALREFEN.Driver.Positioning.CECX.Structure
{
    /// <summary>
    /// Event identifier.
    /// </summary>
    /// <remarks> C2NetEventID.h Enumeration 'C2NetEventID'</remarks>
    public enum EventID : byte
    {
        /// <summary>
        /// None.
        /// </summary>
        None = 0x00,

        /// <summary>
        /// Run started.
        /// </summary>
        RunStarted = 0x01,

        /// <summary>
        /// Run finished.
        /// </summary>
        RunFinished = 0x02,

        /// <summary>
        /// Run aborted.
        /// </summary>
        RunAborted = 0x03,

        /// <summary>
        /// Action position reached.
        /// </summary>
        ActionPositionReached = 0x04,

        /// <summary>
        /// Axis position reached.
        /// </summary>
        AxisPositionReached = 0x05
    }
}
