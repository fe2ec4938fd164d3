using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
    /// <summary>
    /// Interface for operating time source.
    /// </summary>
    public interface IOperatingTimeSource
    {
        /// <summary>
        /// Gets the operating time.
        /// </summary>
        Nullable<TimeSpan> GetOperatingTime();

        /// <summary>
        /// Sets the operating time.
        /// </summary>
        /// <param name="operatingTime">Operating time to set</param>
        /// <returns>true if successful, false otherwise</returns>
        bool SetOperatingTime(TimeSpan operatingTime);
    }
}
