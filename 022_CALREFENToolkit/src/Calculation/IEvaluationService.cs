/*
 * Has an Init step and evaluates one result at a time, returning a boolean.
 */
namespace CALREFEN.Toolkit.Calculation
{
    using CALREFEN.Math.Calculation;

    public interface IEvaluationService
    {
        void Init();
        bool Evaluate(IResult result);
    }
}
