/*
 * Declares an internal, empty subclass of MathCalculationFactory that adds no members of its own.
 */
namespace CALREFEN.Math
{
    using CALREFEN.Math.Calculation;

    internal class Win32CalculationFactory : MathCalculationFactory
    {

    }
}
