/*
 * Compares doubles so that values closer than an epsilon count as equal, and builds sign tests on
 * that comparison. Each Is, IsAny and Are helper compares against 0.0, so a value within epsilon
 * of zero counts as zero, neither positive nor negative.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.Toolkit.Model
{
    public class EpsilonDoubleComparer : IComparer<double>
    {
        private readonly double _epsilon;

        public EpsilonDoubleComparer(double epsilon = 1e-10)
        {
            _epsilon = epsilon;
        }

        /// <summary>
        /// Shared instance with the same 1e-10 epsilon as the parameterless constructor.
        /// </summary>
        public static readonly EpsilonDoubleComparer Default = new EpsilonDoubleComparer(1e-10);

        /// <summary>
        /// Snaps near-zero values to exactly 0.0: with epsilon 1e-10, 3e-11 becomes 0 while 2e-10
        /// is returned unchanged.
        /// </summary>
        public double RoundNearZero(double x)
        {
            if (IsZero(x))
            {
                return default(double);
            }
            return x;
        }

        public bool IsZero(double x)
        {
            return Compare(x, default(double)) == 0;
        }

        /// <summary>
        /// The Any-based IsAny methods return false for an empty array, while the All-based Are
        /// methods return true.
        /// </summary>
        public bool IsAnyZero(params double[] xs)
        {
            return xs.Any(x => Compare(x, default(double)) == 0);
        }

        public bool AreZero(params double[] xs)
        {
            return xs.All(x => Compare(x, default(double)) == 0);
        }

        public bool IsPositive(double x)
        {
            return Compare(x, default(double)) > 0;
        }

        public bool IsAnyPositive(params double[] xs)
        {
            return xs.Any(x => Compare(x, default(double)) > 0);
        }

        public bool ArePositive(params double[] xs)
        {
            return xs.All(x => Compare(x, default(double)) > 0);
        }

        public bool IsPositiveOrZero(double x)
        {
            return Compare(x, default(double)) >= 0;
        }

        public bool IsAnyPositiveOrZero(params double[] xs)
        {
            return xs.Any(x => Compare(x, default(double)) >= 0);
        }

        public bool ArePositiveOrZero(params double[] xs)
        {
            return xs.All(x => Compare(x, default(double)) >= 0);
        }

        public bool IsNegative(double x)
        {
            return Compare(x, default(double)) < 0;
        }

        public bool IsAnyNegative(params double[] xs)
        {
            return xs.Any(x => Compare(x, default(double)) < 0);
        }

        public bool AreNegative(params double[] xs)
        {
            return xs.All(x => Compare(x, default(double)) < 0);
        }

        public bool IsNegativeOrZero(double x)
        {
            return Compare(x, default(double)) <= 0;
        }

        public bool IsAnyNegativeOrZero(params double[] xs)
        {
            return xs.Any(x => Compare(x, default(double)) <= 0);
        }

        public bool AreNegativeOrZero(params double[] xs)
        {
            return xs.All(x => Compare(x, default(double)) <= 0);
        }

        /// <summary>
        /// Equality is tested first so equal infinities compare as 0, because their difference is
        /// NaN. The epsilon test is strict. A NaN argument fails every test and yields 1.
        /// </summary>
        public int Compare(double x, double y)
        {
            return x == y || System.Math.Abs(x - y) < _epsilon ? 0 : x < y ? -1 : 1;
        }
    }
}
