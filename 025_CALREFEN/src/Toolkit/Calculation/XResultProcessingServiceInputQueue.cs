/*
 * Receives input events for the result processing service. Each On method wraps its arguments in
 * the matching input queue item and enqueues it with capacity 1000, returning the Task that
 * Enqueue yields. When the items run, they reach back through Parent to find and update
 * per-controller state.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Interface;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit.Calculation
{
	public class XResultProcessingServiceInputQueue : XResultProcessingServiceQueueBase
	{
		/// <summary>
		/// Public and static, so a single value is shared by every input queue instance.
		/// </summary>
		public static long NumRawResultsAdded = 0;

		public XResultProcessingServiceInputQueue(XResultProcessingService parent) : base(1000, "InputQueue")
		{
			Parent = parent;
		}

		public XResultProcessingService Parent { get; }

		public Task OnRunStarted(string processControllerName, System.Guid runId, IProductDefinition product)
		{
			// Run start and stop items receive no cycle identifier of their own from this method.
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
			// cycleName defaults to null and is passed through unchanged.
			return Enqueue(new XResultProcessingServiceCycleFinishedInputQueueItem(this, processControllerName, cycleIdentifier, cycleLevel, cycleName));
		}

		public Task OnResetCalculations(string processControllerName, ulong cycleIdentifier, GroupInfoBase groupInfo)
		{
			return Enqueue(new XResultProcessingServiceResetCalculationsInputQueueItem(this, processControllerName, cycleIdentifier, groupInfo));
		}

		public Task OnSignalResultsAvailable(IList<IResult> results)
		{
			// No controller name is given here, only the result list.
			return Enqueue(new XResultProcessingSignalResultsAvailableInputQueueItem(this, results));
		}
	} //class
}
