/*
 * Stores results, looks one up by result id plus an identifier object, and clears all stored
 * results.
 */
namespace CALREFEN.Toolkit.Calculation
{
    using CALREFEN.Math.Calculation;

    using System;

    public interface ICalculationResultBuffer
    {
        IResult GetResult(Guid resultId, object identifier);

        void AddResult(IResult result);

        void Clear();
    }
}
