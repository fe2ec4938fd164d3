/*
 * Entry point through which a run's events reach the result processing service. Each On method
 * wraps its arguments in the matching input item and enqueues it on a queue bounded at 1000,
 * returning the enqueue task. The items run later and read and update controller data held by
 * Parent. They warn when events for a controller, such as a cycle start and its finish, arrive out
 * of order.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit.Calculation
{
    public class XResultProcessingServiceInputQueue : XResultProcessingServiceQueueBase
    {
        /// <summary>
        /// Static, so it is shared by every input queue; this class never changes it.
        /// </summary>
        public static long NumRawResultsAdded;

        public XResultProcessingServiceInputQueue(XResultProcessingService parent)
            : base(1000, "InputQueue")
        {
            Parent = parent;
        }

        public XResultProcessingService Parent { get; }

        public Task OnRunStarted(string processControllerName, System.Guid runId, IProductDefinition product)
        {
            return Enqueue(new XResultProcessingServiceRunStartedInputQueueItem(this, processControllerName, runId, product));
        }

        public Task OnRunStopped(string processControllerName, System.Guid runId)
        {
            return Enqueue(new XResultProcessingServiceRunStoppedInputQueueItem(this, processControllerName, runId));
        }

        public Task OnRawResultsAvailable(string processControllerName, ulong cycleIdentifier, IList<IResult> results)
        {
            return Enqueue(new XResultProcessingServiceRawResultsAvailableInputQueueItem(this, processControllerName, cycleIdentifier, results));
        }

        public Task OnCycleStarted(string processControllerName, ulong cycleIdentifier, GroupInfoBase groupInfo)
        {
            return Enqueue(new XResultProcessingServiceCycleStartedInputQueueItem(this, processControllerName, cycleIdentifier, groupInfo));
        }

        public Task OnCycleFinished(string processControllerName, ulong cycleIdentifier, XCycleLevel cycleLevel, string cycleName = null)
        {
            // cycleName defaults to null, and the finish item passes it on unchanged.
            return Enqueue(new XResultProcessingServiceCycleFinishedInputQueueItem(this, processControllerName, cycleIdentifier, cycleLevel, cycleName));
        }

        public Task OnResetCalculations(string processControllerName, ulong cycleIdentifier, GroupInfoBase groupInfo)
        {
            return Enqueue(new XResultProcessingServiceResetCalculationsInputQueueItem(this, processControllerName, cycleIdentifier, groupInfo));
        }

        public Task OnSignalResultsAvailable(IList<IResult> results)
        {
            return Enqueue(new XResultProcessingSignalResultsAvailableInputQueueItem(this, results));
        }
    }
}
