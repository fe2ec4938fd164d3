using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
    /// <summary>
    /// Both getters return nullable doubles. A null result must be told apart from a measured 0.
    /// </summary>
    public interface IDevicePowerSource
    {
        /// <summary>
        /// Gets the voltage that the device measured.
        /// </summary>
        Nullable<double> GetVoltage();

        /// <summary>
        /// Gets the current that the device measured.
        /// </summary>
        Nullable<double> GetCurrent();
    }
}
