using System;
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.Toolkit.Model
{
    /// <summary>
    /// Comparer that respects tolerances. Should be used for float and double sorting/comparisons. 
    /// </summary>
    public class EpsilonDoubleComparer : IComparer<double>
    {
        /// <summary>
        /// Gets a singleton instance of the epsilon double comparer.
        /// </summary>
        public static readonly EpsilonDoubleComparer Default = new EpsilonDoubleComparer();

        /// <summary>
        /// The tolerance is absolute, not relative. For values near 1E12 it is smaller than the
        /// spacing of doubles, so only exact equality compares as 0 there.
        /// </summary>
        private readonly double _epsilon;

        /// <summary>
        /// Constructs an epsilon double comparer using the specified tolerance.
        /// </summary>
        /// <param name="epsilon">Tolerance.</param>
        public EpsilonDoubleComparer(double epsilon = 1E-10)
        {
            _epsilon = epsilon;
        }

        /// <summary>
        /// Round to zero if near-zero.
        /// </summary>
        /// <param name="x">Value to test.</param>
        /// <returns>Input value rounded to zero if necessary.</returns>
        public double RoundNearZero(double x)
        {
            // With the default tolerance, 5E-11 becomes 0.0 and 2E-10 is returned unchanged.
            return IsZero(x) ? 0.0 : x;
        }

        /// <summary>
        /// Test if near zero.
        /// </summary>
        /// <param name="x">Value to test.</param>
        /// <returns>True if near zero.</returns>
        public bool IsZero(double x)
        {
            return Compare(x, 0.0) == 0;
        }

        /// <summary>
        /// The Any and All helpers use the same tolerance. Called with no arguments, the Any forms
        /// return false and the All forms return true.
        /// </summary>
        public bool IsAnyZero(params double[] xs) { return xs.Any(x => Compare(x, 0.0) == 0); }

        public bool AreZero(params double[] xs) { return xs.All(x => Compare(x, 0.0) == 0); }

        public bool IsPositive(double x) { return Compare(x, 0.0) > 0; }

        public bool IsAnyPositive(params double[] xs) { return xs.Any(x => Compare(x, 0.0) > 0); }

        public bool ArePositive(params double[] xs) { return xs.All(x => Compare(x, 0.0) > 0); }

        public bool IsPositiveOrZero(double x) { return Compare(x, 0.0) >= 0; }

        public bool IsAnyPositiveOrZero(params double[] xs) { return xs.Any(x => Compare(x, 0.0) >= 0); }

        public bool ArePositiveOrZero(params double[] xs) { return xs.All(x => Compare(x, 0.0) >= 0); }

        public bool IsNegative(double x) { return Compare(x, 0.0) < 0; }

        public bool IsAnyNegative(params double[] xs) { return xs.Any(x => Compare(x, 0.0) < 0); }

        public bool AreNegative(params double[] xs) { return xs.All(x => Compare(x, 0.0) < 0); }

        public bool IsNegativeOrZero(double x) { return Compare(x, 0.0) <= 0; }

        public bool IsAnyNegativeOrZero(params double[] xs) { return xs.Any(x => Compare(x, 0.0) <= 0); }

        public bool AreNegativeOrZero(params double[] xs) { return xs.All(x => Compare(x, 0.0) <= 0); }

        /// <summary>
        /// Compare two double (or float) values.
        /// </summary>
        /// <param name="x">First value.</param>
        /// <param name="y">Second value.</param>
        /// <returns>-1 if x &lt; y, 0 if x == y, +1 if x &gt; y.</returns>
        public int Compare(double x, double y)
        {
            // x == y handles equal infinities, whose difference is NaN and would fail the
            // tolerance test. A NaN argument fails every test and yields 1.
            if (x == y || Math.Abs(x - y) < _epsilon)
                return 0;
            // Because values within epsilon compare equal, equality is not transitive. With
            // epsilon 1, 0 equals 0.6 and 0.6 equals 1.2, but 0 is less than 1.2.
            return x < y ? -1 : 1;
        }
    }
}
