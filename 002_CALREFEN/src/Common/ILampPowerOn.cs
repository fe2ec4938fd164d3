namespace CALREFEN.Common
{
    /// <summary>
    /// Interface to be implemented by UV and XENON sources.
    /// </summary>
    public interface ILampPowerOn
    {
        /// <summary>
        /// Overrides the calculated power on by changing the new power on hour. This action will effect the current and future power on hours.
        /// </summary>
        void SetPowerOnTimeInHours(uint hours);

        /// <summary>
        /// Returns the current lamp (UV/Xe) power on time in hours.
        /// </summary>
        uint GetPowerOnTimeInHours();
    }
}
