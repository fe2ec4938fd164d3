namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia
{
    /// <summary>
    /// Codes a device reports in the low byte of the status of its application commands.
    /// </summary>
    public enum ApplicationErrorCodes
    {
        /// <summary>
        /// No error.
        /// </summary>
        NoError = 0x00,

        /// <summary>
        /// The running application does not accept a firmware update.
        /// </summary>
        NoFirmwareUpdatePossible = 0x01,
    }
}
