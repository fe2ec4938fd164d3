using System;
namespace RalsaRo.CAN
{
    /// <summary>
    /// Temperature shutdown state.
    /// </summary>
    [Flags]
    public enum ShutdownState : byte
    {
        /// <summary>
        /// No shutdown encountered.
        /// </summary>
        NoShutdown = 0,

        /// <summary>
        /// A permenant shutdown by ignition.
        /// </summary>
        Ignition = 1,

        /// <summary>
        /// Device temperature is too high.
        /// </summary>
        DeviceTemperatureTooHigh = 2,

        /// <summary>
        /// Device temperature is too low.
        /// </summary>
        DeviceTemperatureTooLow = 4,

        /// <summary>
        /// Module temperature is too high.
        /// </summary>
        ModuleTemperatureTooHigh = 8,

        /// <summary>
        /// Module temperature is too low.
        /// </summary>
        ModuleTemperatureTooLow = 16,
    }
}
