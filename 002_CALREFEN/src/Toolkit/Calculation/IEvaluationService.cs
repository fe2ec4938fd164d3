using CALREFEN.Math.Calculation;

namespace CALREFEN.Toolkit.Calculation
{
    /// <summary>
    /// Service to use for evaluation on calculations.
    /// </summary>
    public interface IEvaluationService
    {
        /// <summary>
        /// Initializes this instance.
        /// </summary>
        void Init();

        /// <summary>
        /// Evaluates the specified result.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <returns>True == passed false == failed</returns>
        bool Evaluate(IResult result);
    }
}
