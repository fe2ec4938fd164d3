/*
 * Lists the available calculations as descriptions and creates one either from a calculation type
 * string or from a full description.
 */
namespace CALREFEN.Math.Calculation
{
    public interface ICalculationFactory
    {
        CalculationDescriptionCollection GetAvailableCalculations();

        ICalculation CreateCalculation(string calculationType);

        ICalculation CreateCalculation(CalculationDescription calculationInfo);
    }
}
