/*
 * Contract for a CAN link: sending and polling raw frames, setters for the same bit rate,
 * register, identifier and filter values that the J1939 configuration holds, and bus init and
 * deinit.
 */
namespace RalsaRo.CAN
{
    public interface ICanConnection
    {
        bool SendMessage(byte[] message);
        bool TryReceiveMessage(out byte[] message);

        void SetCANBaudrate(int baudRate);
        void SetCANModeRegister(byte mode);
        void SetCANErrorWarningLimitRegister(byte errorWarningLimit);
        void SetCANSleepClearRegister(byte sleepClear);
        void SetCANWakeUpFlagsRegister(byte wakeUpFlags);
        void SetCANIdentifier(byte[] identifier);
        void SetCANAcceptanceFilterMode(byte acceptanceFilterMode);
        void SetCANAcceptanceFilter(byte[] acceptanceFilter);
        void InitCAN();
        void DeInitCAN();
    }
}
