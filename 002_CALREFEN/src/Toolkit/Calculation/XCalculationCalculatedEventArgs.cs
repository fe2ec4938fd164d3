/*
 * Event arguments for one calculation within a run: the process controller and calculation names,
 * the run ID, the output IDs expected, and the input and output results. Values are fixed in the
 * constructor and exposed read-only; the list and collections are kept as the references passed
 * in.
 */
using System;
using System.Collections.Generic;
using CALREFEN.Math.Calculation;

namespace CALREFEN.Toolkit.Calculation
{
    public class XCalculationCalculatedEventArgs : EventArgs
    {
        public XCalculationCalculatedEventArgs(string processControllerName, Guid runId, string calculationName, IList<Guid> expectedOutputs, ResultCollection inputs, ResultCollection outputs)
        {
            ProcessControllerName = processControllerName;
            RunId = runId;
            CalculationName = calculationName;
            ExpectedOutputs = expectedOutputs;
            Inputs = inputs;
            Outputs = outputs;
        }

        public string ProcessControllerName { get; }

        public Guid RunId { get; }

        public string CalculationName { get; }

        public IList<Guid> ExpectedOutputs { get; }

        public ResultCollection Inputs { get; }

        public ResultCollection Outputs { get; }
    }
}
