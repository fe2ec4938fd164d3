/*
 * An internal subclass that adds no members to MathCalculationFactory.
 */
using CALREFEN.Math.Calculation;

namespace CALREFEN.Toolkit.Calculation
{
   internal class ToolkitCalculationFactory : MathCalculationFactory
   {
   }
}
