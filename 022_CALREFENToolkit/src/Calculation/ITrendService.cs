/*
 * Adds single results or collections to trends, returning results back, and reads one trend by
 * result name.
 */
namespace CALREFEN.Toolkit.Calculation
{
    using CALREFEN.Math.Calculation;

    public interface ITrendService
    {
        void Init();
        IResult AddResult(IResult result);
        ResultCollection AddResults(ResultCollection results);
        IResult GetTrend(string resultName);
    }
}
