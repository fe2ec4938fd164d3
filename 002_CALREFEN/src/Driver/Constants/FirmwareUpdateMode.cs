namespace CALREFEN.Driver.Constants
{
    /// <summary>
    ///     Indicates whether it is a first time install of firmware or an update
    /// </summary>
    public enum FirmwareUpdateMode
    {
        /// <summary>
        ///     Initial installation of firmware
        /// </summary>
        Initial,

        /// <summary>
        ///     Only update firmware, maybe add new modules
        /// </summary>
        Update,

        /// <summary>
        ///     Full installation of all components, as the easy mode of the configuration program starts it
        /// </summary>
        EasyModeFull,

        /// <summary>
        ///     Installation in production, a first time install
        /// </summary>
        Production = Initial
    }
}
