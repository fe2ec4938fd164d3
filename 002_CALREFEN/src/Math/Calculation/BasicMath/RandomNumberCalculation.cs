/*
 * Produces one pseudo-random double per calculation, drawn from a normal or a uniform distribution
 * chosen by the Distribution property. OnInit creates a fresh generator seeded from Seed, and
 * OnDeInit drops it. OnRefresh shows the Mean and StandardDeviation options only for the normal
 * distribution and declares the single output, which OnCalculate reads as Outputs[0].
 * CalculateValue is protected so the trigger-driven subclass can reuse the same draw.
 */
using System;

using CALREFEN.Common.Data;
using CALREFEN.Common.Reflection;
using CALREFEN.Composables;

namespace CALREFEN.Math.Calculation.BasicMath
{
    [Calculation("RandomNumber", "Other")]
    [ReflectionKnownType(typeof(RandomNumberDistribution))]
    public class RandomNumberCalculation : CalculationBase
    {
        protected static class PropertyNames
        {
            public const string Distribution = "Distribution";
            public const string Seed = "Seed";
            public const string Mean = "Mean";
            public const string StandardDeviation = "StandardDeviation";
        }

        private static class OutputNames
        {
            public const string RandomValue = "Random value";
        }

        [Property(PropertyNames.Distribution, PropertyNames.Distribution, "General", "The distribution to use", RandomNumberDistribution.Normal)]
        public RandomNumberDistribution Distribution { get; set; }

        [Property(PropertyNames.Mean, PropertyNames.Mean, "General", "The mean", 0d)]
        public double Mean { get; set; }

        [Property(PropertyNames.StandardDeviation, "Standard deviation", "General", "The standard deviation", 1d)]
        public double StandardDeviation { get; set; }

        [Property(PropertyNames.Seed, PropertyNames.Seed, "General", "The seed for the pseudo random number generator", 0x1F123BB5u)]
        public int Seed { get; set; }

        RandomNumberGenerator _rng;

        /// <summary>
        /// Reports that this calculation cannot run concurrently; every call draws from the one
        /// shared _rng.
        /// </summary>
        public override bool CanExecuteConcurrently => false;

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
            // Mean and standard deviation are hidden for the uniform distribution because
            // GetUniform is called without them.
            Options[PropertyNames.Mean].IsVisible = Distribution == RandomNumberDistribution.Normal;
            Options[PropertyNames.StandardDeviation].IsVisible = Distribution == RandomNumberDistribution.Normal;

            AddOutput(OutputNames.RandomValue, ResultType.Double);

            return null;
        }

        /// <summary>
        /// Each call advances the shared generator; any distribution value other than the two
        /// handled here throws.
        /// </summary>
        protected double CalculateValue()
        {
            double value;

            switch (Distribution)
            {
                case RandomNumberDistribution.Normal:
                    value = _rng.GetNormal(Mean, StandardDeviation);
                    break;
                case RandomNumberDistribution.Uniform:
                    value = _rng.GetUniform();
                    break;
                default:
                    throw new CalculationException("Unsupported distribution {0}", Distribution);
            }

            return value;
        }

        protected override ResultCollection OnCalculate(ResultCollection inputs, System.Threading.CancellationToken cancellationToken)
        {
            // With the only output disabled, null is returned and no number is drawn, so the
            // generator does not advance.
            if (!Outputs[0].IsEnabled)
            {
                return null;
            }

            return new ResultCollection
            {
                new DoubleResult(CalculateValue(), Outputs[0].Output)
            };
        }
    }
}
