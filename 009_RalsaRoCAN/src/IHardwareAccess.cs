using RalsaRo.CAN.Core;

namespace RalsaRo.CAN
{
    /// <summary>
    /// The device board as the CAN controller uses it: initialized with the controller, it keeps
    /// the real-time clock, the temperature shutdown limits and state, and the operating hours.
    /// </summary>
    public interface IHardwareAccess : IInitializable, IRealTimeClock, ITemperatureShutdownManager, ITemperatureSource, IOperatingHoursSource
    {
    }
}
