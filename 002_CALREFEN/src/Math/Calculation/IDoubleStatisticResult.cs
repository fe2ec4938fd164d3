using System.Collections.Generic;

namespace CALREFEN.Math.Calculation
{
    /// <summary>
    /// Interface describing a result containing double values that include statistical data.
    /// </summary>
    public interface IDoubleStatisticResult : IDoubleResult, IResult<double>
    {
        /// <summary>
        /// The maximum value of the result.
        /// </summary>
        double? Max
        {
            get;
            set;
        }

        /// <summary>
        /// The minimum value of the result.
        /// </summary>
        double? Min
        {
            get;
            set;
        }

        /// <summary>
        /// The average value of the result.
        /// </summary>
        double? Average
        {
            // Average has no setter here, unlike Min, Max and the others, so it cannot be assigned
            // through this interface.
            get;
        }

        /// <summary>
        /// The variance of the results.
        /// </summary>
        double? Variance
        {
            // The median cannot be updated from running values, so Variance and Median come from
            // CalculateVarianceAndMedian over the full list of results.
            get;
            set;
        }

        /// <summary>
        /// The median of this result.
        /// </summary>
        double? Median
        {
            get;
            set;
        }

        /// <summary>
        /// The first value in those results that went into the statistic.
        /// </summary>
        double? First
        {
            get;
            set;
        }

        /// <summary>
        /// The last value in those results that went into the statistic.
        /// </summary>
        double? Last
        {
            get;
            set;
        }

        /// <summary>
        /// The number of results that were included in the statistical data.
        /// </summary>
        int Count
        {
            // Count is not nullable, so it is zero by default when no results are included.
            get;
            set;
        }

        /// <summary>
        /// Add the Value of an existing result to the values of this result
        /// </summary>
        /// <param name="result">result with value to add</param>
        /// <returns>this extended by the additional result</returns>
        DoubleStatisticResult AddResult(IDoubleResult result);

        /// <summary>
        /// Calculates the variance and the median based on the given list of Results.
        /// </summary>
        /// <param name="doubleResults">A list with the Results to use for calculating the median and variance.</param>
        void CalculateVarianceAndMedian(IEnumerable<IDoubleResult> doubleResults);
    }
}
