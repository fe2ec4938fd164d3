/*
 * Queue, bounded at 100000 items, that turns results and calculation events into output items and
 * later raises them as events for subscribers. The On methods only enqueue. The items, when run,
 * decide whether to publish and then call the internal Invoke methods. These raise
 * EvaluatedResultsAvailable, CalculationCalculated or CycleCalculated synchronously on the thread
 * running the item.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit.Calculation
{
    public class XResultProcessingServiceOutputQueue : XResultProcessingServiceQueueBase
    {
        /// <summary>
        /// Static total of published evaluated results, shared across instances and increased by
        /// the evaluated-results item.
        /// </summary>
        public static long NumEvaluatedResultsPublished;

        public XResultProcessingServiceOutputQueue(XResultProcessingService parent)
            : base(100000, "OutputQueue")
        {
            Parent = parent;
        }

        public XResultProcessingService Parent { get; }

        public event EventHandler<XEvaluatedResultsAvailableEventArgs> EvaluatedResultsAvailable;
        public event EventHandler<XCalculationCalculatedEventArgs> CalculationCalculated;
        public event EventHandler<XCycleCalculatedEventArgs> CycleCalculated;

        public Task OnEvaluatedResultsAvailable(string processControllerName, Guid runId, IList<IResult> results)
        {
            return Enqueue(new XResultProcessingServiceEvaluatedResultsAvailableOutputQueueItem(this, processControllerName, runId, results));
        }

        public Task OnCalculationCalculated(string processControllerName, Guid runId, string calculationName, IList<Guid> expectedOutputs, ResultCollection inputs, ResultCollection outputs)
        {
            return Enqueue(new XResultProcessingServiceCalculationCalculatedOutputQueueItem(this, processControllerName, runId, calculationName, expectedOutputs, inputs, outputs));
        }

        public void OnCycleCalculated(string processControllerName, Guid runId, ulong cycleIdentifier, XCycleLevel cycleLevel, string cycleName, IList<IResult> results, IList<ResultDescription> missingResults, IProductDefinition product)
        {
            // Unlike the other On methods this returns nothing, so callers cannot await the
            // enqueue. The cycle-finished input item calls it this way.
            Enqueue(new XResultProcessingServiceCycleCalculatedOutputQueueItem(this, processControllerName, runId, cycleIdentifier, cycleLevel, cycleName, results, missingResults, product));
        }

        internal void InvokeEvaluatedResultsAvailable(string processControllerName, Guid runId, IList<IResult> results)
        {
            // With no subscribers the null-conditional call skips the whole expression, so the
            // event args are never built.
            EvaluatedResultsAvailable?.Invoke(this, new XEvaluatedResultsAvailableEventArgs(processControllerName, runId, results));
        }

        internal void InvokeCalculationCalculated(string processControllerName, Guid runId, string calculationName, IList<Guid> expectedOutputs, ResultCollection inputs, ResultCollection outputs)
        {
            CalculationCalculated?.Invoke(this, new XCalculationCalculatedEventArgs(processControllerName, runId, calculationName, expectedOutputs, inputs, outputs));
        }

        internal void InvokeCycleCalculated(string processControllerName, IProductDefinition product, Guid runId, ulong cylceIdentifier, XCycleLevel cycleLevel, string cycleName,
            IList<IResult> results, IList<ResultDescription> missingResults)
        {
            // The argument order differs from this method's parameters: product moves last and
            // runId follows the controller name.
            CycleCalculated?.Invoke(this, new XCycleCalculatedEventArgs(processControllerName, runId, cylceIdentifier, cycleLevel, cycleName, results, missingResults, product));
        }

    }
}
