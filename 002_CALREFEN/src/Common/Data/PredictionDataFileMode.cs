using CALREFEN.Babel;

namespace CALREFEN.Common.Data
{
  /// <summary>
  /// Describes the mode used to parse/handle prediction data files (XML, text, encrypted). 
  /// Must always correspond with license of prediction
  /// </summary>
  public enum PredictionDataFileMode
  {
    /// <summary>
    /// No validation, used for testing only
    /// </summary>
    [LocalizedDescription("No check")]
    NoCheck = 0,
    /// <summary>
    /// Preferred option, for use with fleet manager
    /// </summary>
    [LocalizedDescription("License for prediction name")]
    LicenseForPredictionName = 1,
    /// <summary>
    /// Numeric values may be persisted with a prediction, so existing numbers must not change.
    /// </summary>
    [LocalizedDescription("License for prediction name and specific device")]
    LicenseForPredictionNameAndDeviceSerialNumber = 2,
    /// <summary>
    /// Modes 3 to 5 read their check data from the encrypted file itself rather than from a
    /// license.
    /// </summary>
    [LocalizedDescription("Check device serial number from encrypted file")]
    CheckDeviceSerialNumber = 3,
    /// <summary>
    /// Same source as mode 3, but only the expiration date is checked.
    /// </summary>
    [LocalizedDescription("Check expiration date from encrypted file")]
    CheckExpirationDate = 4,
    /// <summary>
    /// Checks both conditions: mode 3 combined with mode 4.
    /// </summary>
    [LocalizedDescription("Check device serial number and expiration date from encrypted file")]
    CheckDeviceSerialNumberAndExpirationDate = 5
  }
}
