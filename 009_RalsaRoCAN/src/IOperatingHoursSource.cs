/*
 * Supplies an operating-hours count as an unsigned integer.
 */
namespace RalsaRo.CAN
{
    public interface IOperatingHoursSource
    {
        uint GetOperatingHours();
    }
}
