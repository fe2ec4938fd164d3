namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
    /// <summary>
    /// Interface for battery status LED.
    /// </summary>
    public interface IBatteryStatusLed
    {
        /// <summary>
        /// Sets the battery state on the battery status LED.
        /// </summary>
        /// <param name="batteryLevel">The value for the battery level.</param>
        /// <param name="isBatteryCharging">Flag if the battery is currently charging.</param>
        void SetBatteryState(double batteryLevel, bool isBatteryCharging);
    }
}
