/*
 * Computes the absolute difference between two double inputs and outputs it as one double result.
 * OnRefresh registers the two inputs and the output under fixed labels, and OnCalculate uses those
 * same labels to find which incoming results belong to which input.
 */
using CALREFEN.Babel;
using CALREFEN.Math;
using CALREFEN.Composables;
using System;
using System.Linq;
using System.Threading;

namespace CALREFEN.Math.Calculation.BasicMath
{
    /// <summary>
    /// The calculation calculates the absolute distance between two points in space.
    /// </summary>
    [Calculation("AbsoluteDistance", "Other")]

    public class AbsoluteDistanceCalculation : CalculationBase
    {
        private const string InputInfo1 = "Value 1 (x)";
        private const string InputInfo2 = "Value 2 (y)";
        private const string ResultInfo = "Absolute Distance";
        protected override bool OnInit()
        {
            return true;
        }
        protected override void OnDeInit()
        {
        }

        protected override Common.Data.ModelCheckResult[] OnRefresh()
        {
            AddInput(InputInfo1, ResultType.Double);
            AddInput(InputInfo2, ResultType.Double);
            AddOutput(ResultInfo, ResultType.Double);
            return null;
        }

        protected override ResultCollection OnCalculate(ResultCollection inputs, CancellationToken cancellationToken)
        {
            // Each input is matched by the ResultID of the output wired to that labelled input, so
            // the order of the incoming collection does not matter.
            var inputX = (IResult<double>)inputs.OfType<IDoubleResult>().FirstOrDefault(x => Inputs[InputInfo1].Output.ResultID == x.Info.ResultID);
            var inputY = inputs.OfType<IDoubleResult>().FirstOrDefault(x => Inputs[InputInfo2].Output.ResultID == x.Info.ResultID);
            // FirstOrDefault yields null when an input is absent or is not a double result.
            if (inputX == null || inputY == null)
            {
                throw new CalculationException("Input does not contain 2 double values.");
            }

            // Example: x = 2.5 and y = 7 give |2.5 - 7| = 4.5, and swapping the inputs gives the
            // same value.
            var absoluteDistance = System.Math.Abs(inputX.Value - inputY.Value);
            var resultDouble = GetInputToDeriveResultsFrom(inputs).CreateDoubleResult(
               Outputs[ResultInfo].Output.Clone(),
               absoluteDistance);

            return new ResultCollection(resultDouble);
        }
    }
}
