/*
 * Builds trace data for a given IResult.
 */
using CALREFEN.Math.Calculation;

namespace CALREFEN.Toolkit.ResultView
{
    public interface IResultTraceDataSource
    {
        ResultTraceData GetResultTraceData(IResult result);
    }
}
