namespace CALREFEN.Driver.Spectrometer.Compensation.WavelengthWaterband
{
    /// <summary>
    /// Shift is in nm, positive to the right. There are two qualities, one for the factory
    /// reference and one for the measured spectrum.
    /// </summary>
    public interface IWavelengthWaterbandDetectionResult
    {
        /// <summary>
        /// Gets the wavelenght shift in NM. Positive values means a shift to the right, negative values means a left shift.
        /// </summary>
        double Shift
        {
            get;
        }

        /// <summary>
        /// Gets the factory detection quality.
        /// </summary>
        double FactoryDetectionQuality
        {
            get;
        }

        /// <summary>
        /// Gets the current detection quality.
        /// </summary>
        double CurrentDetectionQuality
        {
            get;
        }
    }
}
