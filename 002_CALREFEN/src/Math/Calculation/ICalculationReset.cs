/*
 * Lets a calculation be reset, returning a ResultCollection from the reset.
 */
namespace CALREFEN.Math.Calculation
{
    public interface ICalculationReset
    {
        ResultCollection Reset();
    }
}
