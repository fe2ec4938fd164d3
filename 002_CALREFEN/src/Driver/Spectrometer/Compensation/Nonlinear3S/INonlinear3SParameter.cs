namespace CALREFEN.Driver.Spectrometer.Compensation.Nonlinear3S
{
    /// <summary>
    /// Coefficients is a jagged array, one inner array per row. Degree is given separately.
    /// </summary>
    public interface INonlinear3SParameter
    {
        /// <summary>
        /// Returns the 3s coefficients.
        /// </summary>
        double[][] Coefficients
        {
            get;
        }

        /// <summary>
        /// Returns the degree.
        /// </summary>
        int Degree
        {
            get;
        }
    }
}
