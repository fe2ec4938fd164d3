using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
    /// <summary>
    /// Interface for temperature source.
    /// </summary>
    public interface IDeviceTemperatureSource
    {
        /// <summary>
        /// Gets the temperature in °C.
        /// </summary>
        Nullable<double> GetDeviceTemperature();
    }
}
