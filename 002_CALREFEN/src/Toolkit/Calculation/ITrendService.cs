using CALREFEN.Math.Calculation;

namespace CALREFEN.Toolkit.Calculation
{
    /// <summary>
    /// Service for the calculation of trends.
    /// </summary>
    public interface ITrendService
    {
        /// <summary>
        /// Initializes this service.
        /// </summary>
        void Init();

        /// <summary>
        /// Adds the result.
        /// </summary>
        /// <param name="result">The new single result.</param>
        /// <returns>The current trend result.</returns>
        IResult AddResult(IResult result);

        /// <summary>
        /// Adds the results.
        /// </summary>
        /// <param name="results">A collection of results.</param>
        /// <returns>A collection of current trend results.</returns>
        ResultCollection AddResults(ResultCollection results);

        /// <summary>
        /// Gets the current value.
        /// </summary>
        /// <param name="resultName">The result name.</param>
        /// <returns>Actual trend result.</returns>
        IResult GetTrend(string resultName);
    }
}
