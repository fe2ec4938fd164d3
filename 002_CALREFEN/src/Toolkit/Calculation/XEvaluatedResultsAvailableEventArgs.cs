/*
 * Event arguments carrying the results evaluated in one run of a named process controller; the
 * values are set once in the constructor, and the results list is kept as the reference passed in.
 */
using System;
using System.Collections.Generic;
using CALREFEN.Math.Calculation;

namespace CALREFEN.Toolkit.Calculation
{
    public class XEvaluatedResultsAvailableEventArgs : EventArgs
    {
        public XEvaluatedResultsAvailableEventArgs(string processControllerName, Guid runId, IList<IResult> results)
        {
            ProcessControllerName = processControllerName;
            RunId = runId;
            Results = results;
        }

        public string ProcessControllerName { get; }

        public Guid RunId { get; }

        public IList<IResult> Results { get; }
    }
}
