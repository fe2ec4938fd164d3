/*
 * Forwards signal results straight to the output queue as evaluated results, without touching
 * cycle data.
 */
namespace CALREFEN.Toolkit.Calculation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CALREFEN.Math.Calculation;

    internal class XResultProcessingSignalResultsAvailableInputQueueItem : XResultProcessingServiceInputQueueItemBase
    {
        /// <summary>
        /// Interlocked.Increment on this static field gives every item a unique identifier starting
        /// at 1, shared across all instances.
        /// </summary>
        private static ulong _cycleId;

        /// <summary>
        /// The controller name comes from the first result, or is null for a null or empty list.
        /// </summary>
        public XResultProcessingSignalResultsAvailableInputQueueItem(XResultProcessingServiceInputQueue queue, IList<IResult> results)
            : base(queue, results?.FirstOrDefault()?.ProcessControllerName, System.Threading.Interlocked.Increment(ref _cycleId))
        {
            Results = results;
        }

        public IList<IResult> Results { get; }

        public override string Name => $"SignalResultsAvailable: For cycle '{CycleIdentifier}', count: {Results?.Count}";

        public override void Run()
        {
            foreach (var result in Results)
            {
                // Each result is stamped with the item's identifier and controller name before
                // output; the run id sent is Guid.Empty.
                result.Identifier = CycleIdentifier;
                result.ProcessControllerName = ProcessControllerName;
            }
            Queue.Parent.OutputQueue.OnEvaluatedResultsAvailable(ProcessControllerName, Guid.Empty, Results);
        }
    }
}
