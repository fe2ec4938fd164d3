namespace CALREFEN.Common.Utility
{
    /// <summary>
    /// External interface for locking a system (shared) configuration.
    /// </summary>
    public interface IMutexUtility
    {
        /// <summary>
        /// Gets access to a system configuration file.
        /// </summary>
        /// <param name="configFile">The config file.</param>
        /// <returns>True when lock was respected by all applications</returns>
        bool TryLockSystemConfiguration(string configFile);
        /// <summary>
        /// Checks for a locked resource and whether that Mutex can be opened
        /// </summary>
        /// <param name="configFile">The config file.</param>
        /// <returns>True when an external instance has locked the resource</returns>
        bool IsAppSpecificSystemConfigurationLockedExternally(string configFile);
        /// <summary>
        /// Unlocks the locked system configuration.
        /// </summary>
        void UnlockLockedSystemConfiguration();
    }
}
