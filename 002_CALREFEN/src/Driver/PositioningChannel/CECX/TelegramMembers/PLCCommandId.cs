namespace CALREFEN.Driver.PositioningChannel.CECX.TelegramMembers
{
    /// <summary>
    /// These commands are valid functions for the positioning channel
    /// </summary>
    public enum PLCCommandId : short
    {
        /// <summary>
        /// Calls SyncTimeStamp.
        /// </summary>
        SyncTimeStamp = 0x000,

        /// <summary>
        /// Calls GetFirmwareVersion.
        /// </summary>
        GetFirmwareVersion = 0x001,

        /// <summary>
        /// Calls CloseSockets.
        /// </summary>
        CloseSockets = 0x00A,

        /// <summary>
        /// Calls SetStateRequest.
        /// </summary>
        SetStateRequest = 0x064,

        /// <summary>
        /// Calls ReadPosition.
        /// </summary>
        ReadPosition = 0x0C8,

        /// <summary>
        /// Calls WritePosition.
        /// </summary>
        WritePosition = 0x12C,

        /// <summary>
        /// Calls SetPatternRepeatCount.
        /// </summary>
        SetPatternRepeatCount = 0x12D,

        /// <summary>
        /// Calls GetPatternRepeatCount.
        /// </summary>
        GetPatternRepeatCount = 0x12E,

        /// <summary>
        /// Calls SetPatternSkipAfterAirReadingCount.
        /// </summary>
        SetPatternSkipAfterAirReadingCount = 0x12F,

        /// <summary>
        /// Calls GetPatternSkipAfterAirReadingCount.
        /// </summary>
        GetPatternSkipAfterAirReadingCount = 0x130,

        /// <summary>
        /// Calls SetPatternSkipAfterGapInMm.
        /// </summary>
        SetPatternSkipAfterGapMm = 0x131,

        /// <summary>
        /// Calls GetPatternSkipAfterGapInMm
        /// </summary>
        GetPatternSkipAfterGapMm = 0x132,

        /// <summary>
        /// Calls AcknowledgeAxisPositionReached.
        /// </summary>
        AcknowledgeAxisPositionReached = 0x190,

        /// <summary>
        /// Calls old method: ReadDigitalInput.
        /// </summary>
        ReadDigitalIn = 0x1F4,

        /// <summary>
        /// Calls old method: WriteDigitalOutput.
        /// </summary>
        WriteDigitalOut = 0x1F5,

        /// <summary>
        /// Calls old method: ReadDigitalOutput.
        /// </summary>
        ReadDigitalOut= 0x1F6,

        /// <summary>
        /// Calls SetLineSpeed.
        /// </summary>
        SetLineSpeed = 0x258,

        /// <summary>
        /// Calls GetLineSpeed.
        /// </summary>
        GetLineSpeed = 0x259,

        /// <summary>
        /// Calls SetConveyorOffset.
        /// </summary>
        SetConveyorOffset = 0x25A,

        /// <summary>
        /// Calls GetConveyorOffset.
        /// </summary>
        GetConveyorOffset = 0x25B,

        /// <summary>
        /// Calls GetAxisPosition.
        /// </summary>
        GetAxisPosition = 0x2BC
    }
}
