/*
 * Adds a trigger input to the random number calculation, so a value is drawn each time a spectrum
 * or double arrives and the result is created from that trigger, while the trigger's own value is
 * ignored.
 */
using CALREFEN.Common.Data;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Math.Calculation.BasicMath
{
    [Calculation("RandomNumberWithTrigger", "Other")]
    [ReflectionKnownType(typeof(RandomNumberDistribution))]
    public class RandomNumberCalculationWithTriggerInput : RandomNumberCalculation
    {
        private static class InputNames
        {
            public const string Trigger = "Trigger";
        }

        protected override ModelCheckResult[] OnRefresh()
        {
            AddInput(InputNames.Trigger, ResultType.Spectrum, ResultType.Double);

            return base.OnRefresh();
        }

        protected override ResultCollection OnCalculate(ResultCollection inputs, System.Threading.CancellationToken cancellationToken)
        {
            // The trigger is read before the enabled check; the new result is built from it
            // through CreateDoubleResult, while the number itself still comes from CalculateValue.
            var trigger = inputs[0];

            if (!Outputs[0].IsEnabled)
            {
                return null;
            }

            return new ResultCollection
            {
                trigger.CreateDoubleResult(Outputs[0].Output, CalculateValue())
            };
        }
    }
}
