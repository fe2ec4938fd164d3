/*
 * Takes temperature warning and shutdown limits, a delay and separate low and high enables, and
 * reads or sets the shutdown state.
 */
namespace RalsaRo.CAN
{
    public interface ITemperatureShutdownManager
    {
        void SetTemperatureShutdownLevelLow(short level);

        void SetTemperatureShutdownLevelHigh(short level);

        void SetTemperatureWarningLevelLow(short level);

        void SetTemperatureWarningLevelHigh(short level);

        void SetTemperatureShutdownDelayTime(int delay);

        void SetTemperatureShutdownLevelEnableLow(bool enabled);

        void SetTemperatureShutdownLevelEnableHigh(bool enabled);

        /// <summary>
        /// The module temperature is passed along with the new state.
        /// </summary>
        void SetShutdownState(ShutdownState state, double moduleTemperature);

        ShutdownState GetShutdownState();
    }
}
