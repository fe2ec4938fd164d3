namespace CALREFEN.Driver.Positioning.CECX.Structure
{
    /// <summary>
    /// Command identifier.
    /// </summary>
    /// <remarks>C2NetCommandID.h Enumeration 'C2NetCommandID'</remarks>
    public enum CommandID : byte
    {
        /// <summary>
        /// Synchronize times.
        /// </summary>
        SyncTimeStamp = 0x00,

        /// <summary>
        /// Get firmware version.
        /// </summary>
        GetFirmwareVersion = 0x01,

        /// <summary>
        /// Close sockets.
        /// </summary>
        CloseSockets = 0x02,

        /// <summary>
        /// Set state machine request.
        /// </summary>
        SetStateRequest = 0x03,

        /// <summary>
        /// Read position.
        /// </summary>
        ReadPosition = 0x04,

        /// <summary>
        /// Write position.
        /// </summary>
        WritePosition = 0x05,

        /// <summary>
        /// SetPatternRepeatCount
        /// </summary>
        SetPatternRepeatCount = 0x06,

        /// <summary>
        /// GetPatternRepeatCount
        /// </summary>
        GetPatternRepeatCount = 0x07,

        /// <summary>
        /// Acknowledge axis position reached.
        /// </summary>
        AcknowledgeAxisPositionReached = 0x0C,

        /// <summary>
        /// Read digital inputs.
        /// </summary>
        ReadDigitalIn = 0x0D,

        /// <summary>
        /// Set line speed in mm/s.
        /// </summary>
        SetLineSpeed = 0x0E,

        /// <summary>
        /// Get line speed in mm/s.
        /// </summary>
        GetLineSpeed = 0x0F,

        /// <summary>
        /// Set the offset to the conveyor.
        /// </summary>
        SetConveyorOffset = 0x10,

        /// <summary>
        /// Get the offset to the conveyor.
        /// </summary>
        GetConveyorOffset = 0x11,

        /// <summary>
        /// Configure positioning channel
        /// </summary>
        SetConfiguration = 0x12
    }
}
