/*
 * Holds limits for a TValue: a nominal value, warning and error thresholds, the result's
 * calculation type, and a way to create a result from a value.
 */
using System;

namespace CALREFEN.Math.Calculation
{
    public interface IValueLimit<TValue>
    {
        TValue NominalValue { get; }
        TValue WarningThreshold { get; }
        TValue ErrorThreshold { get; }
        CalculationType ResultType { get; }

        IResult<TValue> CreateResult(TValue value);
    }
}
