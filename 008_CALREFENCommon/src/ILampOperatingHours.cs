namespace CALREFEN.Common
{
    /// <summary>
    /// Provides methods for
    /// - writing and reading the lamp operating hours
    /// </summary>
    public interface ILampOperatingHours
    {
        /// <summary>
        /// Sets the Lamp`s power on time in hours.
        /// </summary>
        /// <param name="hours">The amount of hours.</param>
        void SetPowerOnTimeInHours(uint hours);

        /// <summary>
        /// Gets the Lamp`s power on time in hours.
        /// </summary>
        /// <returns>The amount of hours since the last lamp replacement.</returns>
        uint GetPowerOnTimeInHours();
    }
}
