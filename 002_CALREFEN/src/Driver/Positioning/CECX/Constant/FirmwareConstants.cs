namespace CALREFEN.Driver.Positioning.CECX.Constant
{
    /// <summary>
    /// Firmware constants.
    /// </summary>
    public static class FirmwareConstants
    {
        /// <summary>
        /// Maximum number of axes that are handled by the firmware.
        /// </summary>
        public const int MaxAxes = 10;

        /// <summary>
        /// Required firmware version.
        /// </summary>
        public const int FirmwareVersion = 3000;

        /// <summary>
        /// Control socket server port.
        /// </summary>
        public const int ControlServerPort = 30815;

        /// <summary>
        /// Event socket server port.
        /// </summary>
        public const int EventServerPort = 30816;
    }
}
