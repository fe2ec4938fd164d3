using CALREFEN.Babel;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// File  mode of raw data file.
    /// </summary>
    public enum PredictionDataFileMode
    {
        /// <summary>
        /// No check.
        /// </summary>
        [LocalizedDescription("No check")]
        NoCheck,
        
        /// <summary>
        /// License for prediction name.
        /// </summary>
        [LocalizedDescription("License for prediction name")]
        LicenseForPredictionName,

        /// <summary>
        /// License for prediction name and device serialnumber.
        /// </summary>
        [LocalizedDescription("License for prediction name and specific device")]
        LicenseForPredictionNameAndDeviceSerialNumber,

        /// <summary>
        /// Check device serial number only from encrypted file.
        /// </summary>
        [LocalizedDescription("Check device serial number from encrypted file")]
        CheckDeviceSerialNumber,

        /// <summary>
        /// Check expiration date only from encrypted file.
        /// </summary>
        [LocalizedDescription("Check expiration date from encrypted file")]
        CheckExpirationDate,

        /// <summary>
        /// Check device serial number and expiration date from encrypted file.
        /// </summary>
        [LocalizedDescription("Check device serial number and expiration date from encrypted file")]
        CheckDeviceSerialNumberAndExpirationDate,

        // A plain (not encrypted) file carries nothing to check.
        [LocalizedDescription("No check")]
        Plain = NoCheck
    }
}
