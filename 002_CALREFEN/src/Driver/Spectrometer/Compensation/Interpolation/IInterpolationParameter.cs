namespace CALREFEN.Driver.Spectrometer.Compensation.Interpolation
{
    /// <summary>
    /// Defines a grid in nm. If both ends are included, 400 to 700 with a step of 10 gives 31
    /// points.
    /// </summary>
    public interface IInterpolationParameter
    {
        /// <summary>
        /// Gets the start wavelength of interpolation range in NM.
        /// </summary>
        double StartWavelength
        {
            get;
        }

        /// <summary>
        /// Gets the end wavelength of interpolation range in NM.
        /// </summary>
        double EndWavelength
        {
            get;
        }

        /// <summary>
        /// Gets the wavelength step in NM.
        /// </summary>
        double WavelengthStep
        {
            get;
        }
    }
}
