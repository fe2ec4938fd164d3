namespace CALREFEN.Composables
{
    /// <summary>
    /// Marks Components which Configuration File should not contain any hardware specific data (for example in configuration files for the service mode).
    /// </summary>
    public interface IRemoveHardwareSpecificData
    {
        /// <summary>
        /// Called before saving configurations that must not contain device-specific values.
        /// </summary>
        void RemoveHardwareSpecificData();
    }
}
