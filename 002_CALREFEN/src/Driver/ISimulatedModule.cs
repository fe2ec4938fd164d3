/*
 * Simulation switches: a simulated measuring-time flag and an optional (nullable) check
 * wavelength.
 */
namespace CALREFEN.Driver
{
    public interface ISimulatedModule
    {
        bool SimulatedMeasuringTime { get; set; }
        double? SimulatedCheckWavelength { get; set; }
    }
}
