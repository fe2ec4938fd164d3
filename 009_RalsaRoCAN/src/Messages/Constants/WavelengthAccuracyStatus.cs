namespace RalsaRo.CAN.Messages.Constants
{
    /// <summary>
    /// Wavelength accuracy status of the sensor.
    /// </summary>
    public enum WavelengthAccuracyStatus
    {
        /// <summary>
        /// Default (Undefined).
        /// </summary>
        Default = 0,

        /// <summary>
        /// The wavelength accuracy is valid.
        /// </summary>
        Valid = 1,

        /// <summary>
        /// The wavelength accuracy is close to a pre-error.
        /// </summary>
        Warning = 2,

        /// <summary>
        /// The wavelength accuracy is out of range.
        /// </summary>
        Error = 3,
    }

    /// <summary>
    /// Wavelength accuracy status of the sensor (CAN).
    /// </summary>
    internal enum WavelengthAccuracyStatusCan : byte
    {
        /// <summary>
        /// Default (Undefined).
        /// </summary>
        Default = 0,

        /// <summary>
        /// The wavelength accuracy is valid.
        /// </summary>
        Valid = 1,

        /// <summary>
        /// The wavelength accuracy is close to a pre-error.
        /// </summary>
        Warning = 2,

        /// <summary>
        /// The wavelength accuracy is out of range.
        /// </summary>
        Error = 3,
    }
}
