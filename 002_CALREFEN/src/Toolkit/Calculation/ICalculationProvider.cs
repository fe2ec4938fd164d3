using CALREFEN.Math.Calculation;

namespace CALREFEN.Toolkit.Calculation
{
    /// <summary>
    /// Provider interface for calculation service.
    /// </summary>
    public interface ICalculationProvider
    {
        /// <summary>
        /// Adds the calculation factory.
        /// </summary>
        /// <param name="factory">The factory.</param>
        void AddCalculationFactory(ICalculationFactory factory);

        /// <summary>
        /// Creates the calculation.
        /// </summary>
        /// <param name="calculationType">Name of the type.</param>
        /// <returns>Corresponding calculation or null</returns>
        ICalculation CreateCalculation(string calculationType);

        /// <summary>
        /// Gets the available calculations.
        /// </summary>
        /// <returns>Collection of all available calculations.</returns>
        CalculationDescriptionCollection GetAvailableCalculations();

        /// <summary>
        /// Refresh calculationDescription and return the new description.
        /// </summary>
        /// <param name="calculationDescription">The calculation description.</param>
        CalculationDescriptionRefreshResult RefreshDescription(CalculationDescription calculationDescription);
    }
}
