/*
 * Provides a temperature reading as a whole-number int.
 */
namespace RalsaRo.CAN
{
    public interface ITemperatureSource
    {
        int GetTemperature();
    }
}
