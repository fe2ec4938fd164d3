/*
 * Passes a spectrum or double input through unchanged after blocking for a random time between Min
 * and Max milliseconds, and also reports the delay actually measured. The input description
 * recorded by UpdateCalculationBeforeRefresh lets OnRefresh give the Value output the same result
 * type as the input that feeds it. OnInit creates a generator seeded from Seed, and OnCalculate
 * draws one delay from it on each call.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using CALREFEN.Common.Data;
using CALREFEN.Composables;

namespace CALREFEN.Math.Calculation.BasicMath
{
    [Calculation("RandomDelay", "Other")]
    public class RandomDelayCalculation : CalculationBase
    {
        CalculationDescription _refreshCalculationDescription;

        private static class InputNames
        {
            public const string Value = "Value";
        }

        private static class OutputNames
        {
            public const string Value = "Value";
            public const string Delay = "Delay";
        }

        private static class PropertyNames
        {
            public const string Min = "Min";
            public const string Max = "Max";
            public const string Seed = "Seed";
        }

        [Property(PropertyNames.Min, PropertyNames.Min, "General", "The minimum number of milliseconds delay", 100)]
        public int Min { get; set; }

        [Property(PropertyNames.Max, PropertyNames.Max, "General", "The maximum number of milliseconds delay", 2000)]
        public int Max { get; set; }

        [Property(PropertyNames.Seed, PropertyNames.Seed, "General", "The seed for the pseudo random number generator", 0x1F123BB5u)]
        public int Seed { get; set; }

        RandomNumberGenerator _rng;

        protected override void UpdateCalculationBeforeRefresh(CalculationDescription calculationDescription)
        {
            base.UpdateCalculationBeforeRefresh(calculationDescription);
            // Kept only until the next OnRefresh, which reads the input's result type from it.
            _refreshCalculationDescription = calculationDescription;
        }

        protected override bool OnInit()
        {
            _rng = new RandomNumberGenerator();
            _rng.SetSeed((uint)Seed);

            return true;
        }

        protected override void OnDeInit()
        {
            _rng = null;
        }

        protected override ModelCheckResult[] OnRefresh()
        {
            AddInput(InputNames.Value, ResultType.Spectrum, ResultType.Double);

            // Take the input from the prev calculation
            var input = _refreshCalculationDescription?.Inputs.FirstOrDefault(x => x.ResultLabel == InputNames.Value);

            // Outputs are declared only when the feeding output is known; otherwise this refresh
            // leaves the calculation without Value and Delay outputs.
            if (input?.Output != null)
            {
                AddOutput(OutputNames.Value, input.Output.ResultType);
                AddOutput(OutputNames.Delay, ResultType.Double, null, false).Output
                    .UnitLabel = "ms";
            }

            // Cleared so that a later refresh without a fresh description does not reuse an old
            // one.
            _refreshCalculationDescription = null;

            return null;
        }

        protected override ResultCollection OnCalculate(ResultCollection inputs, CancellationToken cancellationToken)
        {
            // Only the first input is used; its result type selects the pass-through branch below.
            var result = inputs.First();
            var delayDuration = _rng.GetUniform(TimeSpan.FromMilliseconds(Min), TimeSpan.FromMilliseconds(Max));

            var stopwatch = Stopwatch.StartNew();
            // The calling thread is blocked for the drawn duration, and the stopwatch then reports
            // the time actually elapsed, which can differ from the drawn value.
            Thread.Sleep(delayDuration);
            stopwatch.Stop();
            long delayActualMs = stopwatch.ElapsedMilliseconds;

            var outputCollection = new ResultCollection();

            if (Outputs[OutputNames.Value].IsEnabled)
            {
                // Input types other than spectrum and double give no Value output.
                switch (result.ResultType)
                {
                    case ResultType.Spectrum:
                        outputCollection.Add(result.CreateSpectrumResult(Outputs[OutputNames.Value].Output, (Spectrum)result.Value));
                        break;
                    case ResultType.Double:
                        outputCollection.Add(result.CreateDoubleResult(Outputs[OutputNames.Value].Output, (double)result.Value));
                        break;
                }
            }

            if (Outputs[OutputNames.Delay].IsEnabled)
            {
                outputCollection.Add(result.CreateDoubleResult(Outputs[OutputNames.Delay].Output, delayActualMs));
            }

            return outputCollection;
        }
    }
}
