/*
 * Collects calculation factories, creates calculations by type name, lists the available
 * calculation descriptions and refreshes a single description with an idCacheId.
 */
namespace CALREFEN.Toolkit.Calculation
{
    using CALREFEN.Math.Calculation;

    public interface ICalculationProvider
    {
        void AddCalculationFactory(ICalculationFactory factory);

        ICalculation CreateCalculation(string calculationType);

        CalculationDescriptionCollection GetAvailableCalculations();

        CalculationDescriptionRefreshResult RefreshDescription(CalculationDescription calculationDescription, string idCacheId);
    }
}
