/*
 * Holds one waterband detection and cannot be changed: the shift to subtract from the wavelength
 * axis, and the Deriv2 qualities of the current and factory detections that produced it.
 */
namespace CALREFEN.Driver.Spectrometer.Compensation.WavelengthWaterband
{
    public class WavelengthWaterbandDetectionResult : IWavelengthWaterbandDetectionResult
    {
        public WavelengthWaterbandDetectionResult(double shift, double currentDetectionQuality, double factoryDetectionQuality)
        {
            Shift = shift;
            CurrentDetectionQuality = currentDetectionQuality;
            FactoryDetectionQuality = factoryDetectionQuality;
        }
        
        public double Shift { get; }
        
        public double FactoryDetectionQuality { get; }
        
        public double CurrentDetectionQuality { get; }
    }
}
