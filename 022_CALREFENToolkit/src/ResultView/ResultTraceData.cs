/*
 * Finds, for one result, the results it was computed from, split into root results and
 * intermediate ones, by building a temporary result graph over a list of associated results.
 */
namespace CALREFEN.Toolkit.ResultView
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using CALREFEN.Math.Calculation;
    using CALREFEN.Toolkit.Model;

    [DataContract]
    public class ResultTraceData
    {
        [DataMember]
        public List<IResult> RootResults { get; set; }

        [DataMember]
        public List<IResult> IntermediateResults { get; set; }

        public ResultTraceData(List<IResult> rootResults, List<IResult> intermediateResults)
        {
            this.RootResults = rootResults;
            this.IntermediateResults = intermediateResults;
        }

        public static ResultTraceData ComputeResultTraceData(List<IResult> associatedResults, IResult result, Guid? resultId = null)
        {
            var resultGraph = new ResultGraph(associatedResults.Select(x => x.Info).ToList(), "TempTraceResultGraph");
            // An explicit resultId wins; result is only consulted when resultId is null.
            var node = resultGraph[resultId ?? result.GetResultOrEmptyId()];
            // No trace exists for a result missing from the graph or for a root result, so null is
            // returned rather than empty lists.
            if (node == null || node.IsRoot)
            {
                return null;
            }
            var traced = node.AggregateInputs();
            // Each traced node is mapped back to the associated result with the same id; First
            // throws if none matches.
            return new ResultTraceData(
                traced.Where(x => x.IsRoot).Select(x => associatedResults.First(y => x.Result.ResultID == y.GetResultOrEmptyId())).ToList(),
                traced.Where(x => !x.IsRoot).Select(x => associatedResults.First(y => x.Result.ResultID == y.GetResultOrEmptyId())).ToList());
        }
    }
}
