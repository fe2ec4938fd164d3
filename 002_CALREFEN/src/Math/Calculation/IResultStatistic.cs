/*
 * Declares a statistic with mean and variance as objects, a tolerance level and a calculation
 * type; the generic form redeclares mean and variance as TValue, so an implementer supplies both
 * forms.
 */
using CALREFEN.Common.Constants;
using System;

namespace CALREFEN.Math.Calculation
{
    [Obsolete("devuser: Wird offensichtlich nicht verwendet?")]
    public interface IResultStatistic
    {
        object MeanValue { get; }

        object VarianceValue { get; }

        ToleranceLevel Error { get; }

        CalculationType Type { get; }
    }

    [Obsolete("devuser: Wird offensichtlich nicht verwendet?")]
    public interface IResultStatistic<TValue> : IResultStatistic
    {
        new TValue MeanValue { get; }
        new TValue VarianceValue { get; }
    }
}
