namespace CALREFEN.Driver.Positioning.CECX.Constant
{
    /// <summary>
    /// In SpectralTestSuite positioning errors are communicated via proxy exceptions
    /// with custom error codes added as prefix to the message string.
    ///
    /// This class provides methods for formatting error codes.
    /// </summary>
    public enum PositioningError
    {
        /// <summary>
        /// Positioning channel was not able to read the firmware version.
        /// </summary>
        UnableToGetFirmwareVersion,

        /// <summary>
        /// Firmware version does not match.
        /// </summary>
        FirmwareVersionDoesNotMatch,

        /// <summary>
        /// Positioning channel was not able to send the new configuration.
        /// </summary>
        UnableToSetConfiguration
    }
}
