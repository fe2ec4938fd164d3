using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Model;

namespace CALREFEN.Toolkit.ResultView
{
    /// <summary>
    /// Object containing filtered results for a result trace popup
    /// </summary>
    [DataContract]
    public class ResultTraceData
    {
        /// <summary>
        /// All results with associated input result descriptions that have no input results
        /// </summary>
        [DataMember]
        public List<IResult> RootResults { get; set; }

        /// <summary>
        /// All results with associated input result descriptions that have at least one input result
        /// </summary>
        [DataMember]
        public List<IResult> IntermediateResults { get; set; }

        public ResultTraceData(List<IResult> rootResults, List<IResult> intermediateResults)
        {
            RootResults = rootResults;
            IntermediateResults = intermediateResults;
        }

        /// <summary>
        /// Computes result trace data for the given results and associated input results
        /// </summary>
        /// <param name="associatedResults">List of <see cref="IResult"/> associated to the result</param>
        /// <param name="result">Main <see cref="IResult"/></param>
        /// <param name="resultId">Optional ID for an <see cref="IResult"/> the function should use instead of the result object</param>
        /// <returns>Result trace data with root results and intermediate results represented as <see cref="IResult"/></returns>
        public static ResultTraceData ComputeResultTraceData(List<IResult> associatedResults, IResult result, Guid? resultId = null)
        {
            // The graph is built only from the associated results' Info, so nodes found in it can
            // be mapped back to associatedResults by result ID.
            var resultGraph = new ResultGraph(associatedResults.Select(x => x.Info).ToList(), "TempTraceResultGraph");
            var node = resultGraph[resultId ?? result.GetResultOrEmptyId()];

            // Returns null when the ID is not in the graph or the node has no inputs, so a result
            // with nothing to trace yields no data.
            if (node == null || node.IsRoot)
                return null;

            var reachableResults = node.AggregateInputs(null);

            // Nodes from AggregateInputs are split by IsRoot. First throws if no associated result
            // has a node's ID.
            return new ResultTraceData(
                reachableResults.Where(x => x.IsRoot).Select(x => associatedResults.First(y => x.Result.ResultID == y.GetResultOrEmptyId())).ToList(),
                reachableResults.Where(x => !x.IsRoot).Select(x => associatedResults.First(y => x.Result.ResultID == y.GetResultOrEmptyId())).ToList());
        }
    }
}
