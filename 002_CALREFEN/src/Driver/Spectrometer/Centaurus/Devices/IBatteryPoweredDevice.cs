namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
    /// <summary>
    /// Interface for battery powered device.
    /// </summary>
    public interface IBatteryPoweredDevice
    {
        /// <summary>
        /// Gets a flag if the battery is in critical state
        /// </summary>
        bool GetIsBatteryStateCritical();
    }
}
