namespace CALREFEN.Driver.Spectrometer
{
    /// <summary>
    /// Names of the calibration parameters a spectrometer device keeps.
    /// </summary>
    public static class CalibrationInfo
    {
        public const string ParameterDeviceProfile = "Calib_DeviceProfile";
    }
}
