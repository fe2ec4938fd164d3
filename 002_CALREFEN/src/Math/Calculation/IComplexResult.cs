/*
 * A result whose value is a System.Numerics.Complex, paired with complex evaluation data.
 */
using System;
using System.Numerics;

namespace CALREFEN.Math.Calculation
{
    public interface IComplexResult : IResult<Complex>
    {
        ComplexEvaluationDescription EvaluationData { get; set;}
       
    }
}
