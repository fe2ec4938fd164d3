/*
 * Statistics helpers for lists and arrays. Variance is delegated to Math.NET's ArrayStatistics,
 * and MinMaxMedian derives all three values from one sorted copy.
 */
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Statistics;

namespace CALREFEN.Math
{
    public static class StatisticsExtensions
    {
        public static double Variance(this IList<double> source)
        {
            // Copies the list into an array first.
            return ArrayStatistics.Variance(source.ToArray());
        }

        public static double Variance(this double[] source)
        {
            return ArrayStatistics.Variance(source);
        }

        public static void MinMaxMedian(this IList<double> source, out double min, out double max, out double median)
        {
            if (source.Count == 0)
            {
                min = double.NaN;
                max = double.NaN;
                median = double.NaN;
                return;
            }

            // Sorting a copy leaves the caller's list unchanged. An even count averages the two
            // middle values, so {4,1,3,2} gives a median of (2+3)/2 = 2.5.
            var sortedSource = source.ToList();
            sortedSource.Sort();
            min = sortedSource[0];
            max = sortedSource[sortedSource.Count - 1];
            median = sortedSource.Count%2 == 1
                ? sortedSource[sortedSource.Count/2]
                : (sortedSource[sortedSource.Count/2] + sortedSource[sortedSource.Count/2 - 1])/2.0;
        }
    }
}
