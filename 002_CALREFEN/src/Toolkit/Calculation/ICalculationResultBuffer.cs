using CALREFEN.Math.Calculation;

namespace CALREFEN.Toolkit.Calculation
{
    /// <summary>
    /// Defines a resultbuffer.
    /// </summary>
    public interface ICalculationResultBuffer
    {
        /// <summary>
        /// Gets all results for the given Id.
        /// </summary>
        /// <param name="resultId">The result id.</param>
        /// <param name="identifier"></param>
        /// <returns>Results from corresponding calculations.</returns>
        IResult GetResult(System.Guid resultId, object identifier);

        /// <summary>
        /// Adds the result.
        /// </summary>
        /// <param name="result">The new result.</param>
        void AddResult(IResult result);

        /// <summary>
        /// Clears this instance.
        /// </summary>
        void Clear();
    }
}
