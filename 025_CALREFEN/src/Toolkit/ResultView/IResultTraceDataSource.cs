/*
 * Defines a source that builds trace data for one given calculation result.
 */
using CALREFEN.Math.Calculation;

namespace CALREFEN.Toolkit.ResultView
{
    public interface IResultTraceDataSource
    {
        ResultTraceData GetResultTraceData(IResult result);
    }
}
