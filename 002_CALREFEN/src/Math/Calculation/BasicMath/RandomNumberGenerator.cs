using System;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.Random;

namespace CALREFEN.Math.Calculation.BasicMath
{
    /// <summary>
    /// Seedable random source for the random calculations: a given seed gives a repeatable sequence.
    /// </summary>
    public class RandomNumberGenerator
    {
        private Random _random = new MersenneTwister();

        /// <summary>
        /// Restarts the sequence from the given seed.
        /// </summary>
        public void SetSeed(uint seed)
        {
            _random = new MersenneTwister(unchecked((int)seed));
        }

        /// <summary>
        /// A value of the normal distribution with the given mean and standard deviation.
        /// </summary>
        public double GetNormal(double mean, double standardDeviation)
        {
            return Normal.Sample(_random, mean, standardDeviation);
        }

        /// <summary>
        /// A uniform value in [0, 1).
        /// </summary>
        public double GetUniform()
        {
            return _random.NextDouble();
        }

        /// <summary>
        /// A uniform time span between min and max.
        /// </summary>
        public TimeSpan GetUniform(TimeSpan min, TimeSpan max)
        {
            return min + TimeSpan.FromTicks((long)((max - min).Ticks * _random.NextDouble()));
        }
    }
}
