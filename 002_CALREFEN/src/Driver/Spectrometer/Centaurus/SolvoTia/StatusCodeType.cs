namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia
{
    /// <summary>
    /// Status codes a device reports in the low byte of a command's status.
    /// </summary>
    public enum StatusCodeType
    {
        /// <summary>
        /// The command succeeded.
        /// </summary>
        Ok = 0x00,

        /// <summary>
        /// A previous pending result was fetched from the device.
        /// </summary>
        WarningFrameReceived = 0x01,

        /// <summary>
        /// A measurement was already running when the command arrived.
        /// </summary>
        ErrorMeasurementAlreadyRunning = 0x80,
    }
}
