using CALREFEN.Data;

namespace CALREFEN.Driver
{
    /// <summary>
    /// Implemented by components that support a user calibration; call GetUserCalibrationInfo to
    /// learn its parameters before ExecuteUserCalibration.
    /// </summary>
    public interface ISupportUserCalibration
    {
        /// <summary>
        /// Returns information about parameters of user calibration
        /// </summary>
        UserCalibrationInfo GetUserCalibrationInfo();

        /// <summary>
        /// Executes user calibration
        /// </summary>
        void ExecuteUserCalibration();
    }
}
