/*
 * Handles a cycle-start event taken from the input queue. It looks up the process controller's
 * per-run data and drops the event with a warning if there is none. It also rejects, with a
 * warning, a cycle whose identifier is not strictly above both the last started and the last
 * finished cycle. Otherwise it records the cycle as the last started one and creates its cycle
 * data with the supplied group info. Out-of-order or unknown input never throws; it only logs.
 */
using CALREFEN.Babel;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Interface;

namespace CALREFEN.Toolkit.Calculation
{
	/// <summary>
	/// Holds the necessary data for CycleStarted events.
	/// </summary>
	internal class XResultProcessingServiceCycleStartedInputQueueItem : XResultProcessingServiceInputQueueItemBase
	{
		public XResultProcessingServiceCycleStartedInputQueueItem(XResultProcessingServiceInputQueue queue, string processControllerName, ulong cycleIdentifier, GroupInfoBase groupInfo) :
			base(queue, processControllerName, cycleIdentifier)
		{
			GroupInfo = groupInfo;
		}

		public GroupInfoBase GroupInfo { get; }

		public override string Name => string.Format("CycleStarted: On '{0}' for cycle '{1}'", ProcessControllerName, CycleIdentifier);

		public override void Run()
		{
			// A null result means no data is held for this controller name, so the start cannot be
			// tracked.
			XResultProcessingServiceProcessControllerData processControllerData = Queue.Parent.TryGetProcessControllerData(ProcessControllerName);
			if (processControllerData == null)
			{
				SystemEvent.Fire(null, (string)new LocalizableText("WRN_RESULTPROCESSINGSERVICE_PROCESSCONTROLLERDATANOTFOUND {0}{1}", (object)ProcessControllerName, (object)Name), CALREFEN.Common.Logging.LogLevel.Warning, false, null, "WRN_RPS_PROCESSCONTROLLERDATANOTFOUND", null, false);
				return;
			}

			// Check if cycles started in the wrong order.
			if (processControllerData.LastStartedCycleIdentifier.HasValue)
			{
				// Equality counts as out of order, so a repeated start is ignored. For example,
				// last started 7 with incoming 7 or 5 is rejected, while incoming 8 passes.
				if (processControllerData.LastStartedCycleIdentifier.Value >= CycleIdentifier)
				{
					SystemEvent.Fire(null, (string)new LocalizableText("WRN_RESULTPROCESSINGSERVICE_CYCLESTARTEDAFTERLATERCYCLEWASSTARTED {0}{1}{2}{3}", (object)ProcessControllerName, (object)Name, (object)CycleIdentifier, (object)(processControllerData.LastStartedCycleIdentifier.Value)), CALREFEN.Common.Logging.LogLevel.Warning, false, null, "WRN_RPS_CYCLESTARTEDAFTERLATERCYCLEWASSTARTED", null, false);
					return;
				} //if
			}

			// Check if cycles started in the wrong order.
			if (processControllerData.LastFinishedCycleIdentifier.HasValue)
			{
				// This check still applies after the started check passes. For example, last
				// started 4 and last finished 9 with incoming 8 is rejected here.
				if (processControllerData.LastFinishedCycleIdentifier.Value >= CycleIdentifier)
				{
					SystemEvent.Fire(null, (string)new LocalizableText("WRN_RESULTPROCESSINGSERVICE_CYCLESTARTEDAFTERLATERCYCLEWASFINISHED {0}{1}{2}{3}", (object)ProcessControllerName, (object)Name, (object)CycleIdentifier, (object)(processControllerData.LastFinishedCycleIdentifier.Value)), CALREFEN.Common.Logging.LogLevel.Warning, false, null, "WRN_RPS_CYCLESTARTEDAFTERLATERCYCLEWASFINISHED", null, false);
					return;
				} //if
			}

			// The marker is updated before the cycle data is created. GetOrCreateCycleData returns
			// an existing entry unchanged, and null is passed as the group-info result because
			// GroupInfo is supplied directly.
			processControllerData.LastStartedCycleIdentifier = CycleIdentifier;
			processControllerData.GetOrCreateCycleData(CycleIdentifier, null, GroupInfo);
		}
	}
}
