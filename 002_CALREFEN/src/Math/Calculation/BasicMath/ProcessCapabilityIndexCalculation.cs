/*
 * Computes the process capability indices Cp and Cpk over a rolling window of the most recent
 * input values. OnInit creates the queue that holds the window, and OnDeInit clears it, so
 * OnCalculate only works between those two calls. Each call adds one value, trims the window to
 * ElementCount, then derives the mean and standard deviation of the window and compares them with
 * the specification limits.
 */
using System;
using System.Threading;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.Babel;
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.Math.Calculation.BasicMath
{
    using Math = System.Math;

    [Calculation("ProcessCababilityIndex", "Other")]
    public class ProcessCapabilityIndexCalculation : CalculationBase
    {
        public static class PropertyNames
        {
            public const string ElementCount = "ElementCount";
            public const string UpperLimit = "UpperLimit";
            public const string LowerLimit = "LowerLimit";

            public const string DistributionMode = "DistributionMode";
        }

        const string InputScalar = "Value";
        const string ResultCpk = "Cpk";
        const string ResultCp = "Cp";

        /// <summary>
        /// Holds the window between calls; oldest values sit at the front, so Dequeue drops them
        /// first.
        /// </summary>
        Queue<double> _queue;

        [Property(PropertyNames.ElementCount, "Number of elements", "General", DefaultValue = 200)]
        public int ElementCount { get; set; }

        
        [Property(PropertyNames.UpperLimit, "Upper specification limit", "General", DefaultValue = 100)]
        public double UpperLimit { get; set; }

        [Property(PropertyNames.LowerLimit, "Lower specification limit", "General", DefaultValue = 50)]
        public double LowerLimit { get; set; }

        protected override bool OnInit()
        {
            _queue = new Queue<double>();
            return true;
        }

        protected override void OnDeInit()
        {
            _queue.Clear();
            _queue = null;
        }

        protected override ModelCheckResult[] OnRefresh()
        {
            var warnings = new List<ModelCheckResult>();
            // These checks only warn; a count of zero or less still reaches OnCalculate, where
            // trimming empties the queue and the mean becomes 0 / 0, which is NaN.
            if (ElementCount <= 0)
            {
                warnings.Add(CreateRefreshResult("Number of elements to average must be higher than zero.".Localize(), PropertyNames.ElementCount, ModelCheckResultType.Warning));
            }

            if (Math.Abs(UpperLimit - LowerLimit) < 1e-10)
            {
                warnings.Add(CreateRefreshResult("USL - LSL shall differ at least by 0.0000000001.".Localize(), PropertyNames.UpperLimit, ModelCheckResultType.Warning));
            }
            if (UpperLimit < LowerLimit)
            {
                warnings.Add(CreateRefreshResult("USL shall be greater as LSL.".Localize(), PropertyNames.UpperLimit, ModelCheckResultType.Warning));
            }

            AddInput(InputScalar, ResultType.Double);
            AddOutput(ResultCp, ResultType.Double, InputScalar, true);
            AddOutput(ResultCpk, ResultType.Double, InputScalar, true);

            return warnings.ToArray();
        }

        protected override ResultCollection OnCalculate(ResultCollection inputs, CancellationToken cancellationToken)
        {
            ResultCollection results = new ResultCollection();

            if (!(GetInput(inputs, Inputs[InputScalar]) is IDoubleResult value))
            {
                return results;
            }

            _queue.Enqueue(value.Value);

            // The window keeps only the newest ElementCount values; with 200, the 201st call
            // removes the first value.
            while (_queue.Count > ElementCount)
            {
                _queue.Dequeue();
            }

            var mean = _queue.Sum() / _queue.Count;

            // Population standard deviation, dividing by the count: for 60, 70 and 80 the mean is
            // 70 and σ = √(200 / 3) ≈ 8.165.
            var standardDeviation = Math.Sqrt(_queue.Sum((elem) =>
            {
                return Math.Pow((elem - mean), 2);
            }) / _queue.Count);
            // With USL 100 and LSL 50 that gives Cp = 50 / 48.99 ≈ 1.02 and Cpk = min(20, 30) /
            // 24.49 ≈ 0.82; a single value gives σ = 0, so the division yields infinity or NaN.
            var cp = (UpperLimit - LowerLimit) / (6 * standardDeviation);
            var cpk = Math.Min((mean - LowerLimit), (UpperLimit - mean)) / (3 * standardDeviation);

            results.Add(value.CreateDoubleResult(Outputs[ResultCp].Output, cp));
            results.Add(value.CreateDoubleResult(Outputs[ResultCpk].Output, cpk));
            return results;
        }
    }
}
