/*
 * Extension checks that tell whether a ShutdownState carries any of the four temperature flags,
 * split into too high, too low, and either.
 */
namespace RalsaRo.CAN
{
    internal static class ShutdownStateExtensions
    {
        public static bool IsTemperatureTooHigh(this ShutdownState state)
        {
            // True when at least one of the device or module flags is set, alone or combined with
            // other flags.
            return (state & (ShutdownState.DeviceTemperatureTooHigh | ShutdownState.ModuleTemperatureTooHigh)) != 0;
        }

        public static bool IsTemperatureTooLow(this ShutdownState state)
        {
            return (state & (ShutdownState.DeviceTemperatureTooLow | ShutdownState.ModuleTemperatureTooLow)) != 0;
        }

        public static bool IsTemperatureExceeded(this ShutdownState state)
        {
            // The four single flags return directly; combined values reach default, where the
            // bitwise checks still find any temperature flag.
            switch (state)
            {
                case ShutdownState.DeviceTemperatureTooHigh:
                case ShutdownState.DeviceTemperatureTooLow:
                case ShutdownState.ModuleTemperatureTooHigh:
                case ShutdownState.ModuleTemperatureTooLow:
                    return true;
                default:
                    return state.IsTemperatureTooHigh() || state.IsTemperatureTooLow();
            }
        }
    }
}
