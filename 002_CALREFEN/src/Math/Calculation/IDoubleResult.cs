using System;

namespace CALREFEN.Math.Calculation
{
    /// <summary>
    /// Generic interface for Results to differentiate between double values without data
    /// and results that contain evaluation data.
    /// </summary>
    public interface IDoubleResult : IResult<double>
    {
        /// <summary>
        /// The evaluation data of this result.
        /// </summary>
        NumericalEvaluationDescription EvaluationData
        {
            // Hides IResult.EvaluationData, so which member is read depends on the static type of
            // the reference.
            get;
            set;
        }
    }
}
