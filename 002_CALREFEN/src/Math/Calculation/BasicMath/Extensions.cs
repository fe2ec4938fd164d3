using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CALREFEN.Math.Calculation.BasicMath
{
    /// <summary>
    /// Extension methods related to general calculations
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Calculate the standard deviation of a collection
        /// </summary>
        /// <param name="values">The collection of values</param>
        /// <returns>The standard deviation of the values</returns>
        public static double StdDev(this IEnumerable<double> values)
        {
            double stdDev = 0.0;
            // Divides by n, not n-1, giving the population deviation: {2, 4} has mean 3, squared
            // sum 2, result sqrt(2/2) = 1.
            int n = values.Count();
            // Fewer than two values, including an empty sequence, return 0.
            if (n > 1)
            {
                //Compute the Average
                double avg = values.Average();

                //Perform the Sum of (value-avg)^2
                double sum = values.Sum(d => (d - avg) * (d - avg));

                //Put it all together
                stdDev = System.Math.Sqrt(sum / (n));
            }

            return stdDev;
        }
    }
}
