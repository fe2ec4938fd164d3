namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement
{
    /// <summary>
    /// Values of the mode byte of ModuleResetCmd (0 = Hardware reset; 1 = Software reset; 2 = Subbus reset).
    /// </summary>
    public static class ModuleResetMode
    {
        /// <summary>
        /// Hardware reset: the module restarts completely.
        /// </summary>
        public const byte Reset = 0;
    }
}
