/*
 * Records the start of a cycle for one process controller when run from the input queue. Cycle
 * identifiers must rise strictly: a start is dropped with a warning unless it is greater than both
 * the last started and the last finished identifier on the controller's shared data. Otherwise it
 * becomes the last started identifier, and cycle data is fetched or created with the supplied
 * group info.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Logging;

namespace CALREFEN.Toolkit.Calculation
{
    internal class XResultProcessingServiceCycleStartedInputQueueItem : XResultProcessingServiceInputQueueItemBase
    {
        public XResultProcessingServiceCycleStartedInputQueueItem(XResultProcessingServiceInputQueue queue, string processControllerName, ulong cycleIdentifier, GroupInfoBase groupInfo)
            : base(queue, processControllerName, cycleIdentifier)
        {
            GroupInfo = groupInfo;
        }

        public GroupInfoBase GroupInfo { get; }

        public override string Name => $"CycleStarted: On '{ProcessControllerName}' for cycle '{CycleIdentifier}'";

        public override void Run()
        {
            var processControllerData = Queue.Parent.TryGetProcessControllerData(ProcessControllerName);
            if (processControllerData == null)
            {
                SystemEvent.Fire(null, (string)new LocalizableText("WRN_RESULTPROCESSINGSERVICE_PROCESSCONTROLLERDATANOTFOUND {0}{1}",
                    ProcessControllerName, Name), LogLevel.Warning, false, null, "WRN_RPS_PROCESSCONTROLLERDATANOTFOUND", null, false);
                return;
            }

            // Equal counts as out of order, so a repeated start is rejected. For example, last
            // started 5 and this start 5 means the start is dropped.
            if (processControllerData.LastStartedCycleIdentifier != null
                && processControllerData.LastStartedCycleIdentifier.Value >= CycleIdentifier)
            {
                SystemEvent.Fire(null, (string)new LocalizableText("WRN_RESULTPROCESSINGSERVICE_CYCLESTARTEDAFTERLATERCYCLEWASSTARTED {0}{1}{2}{3}",
                    ProcessControllerName, Name, CycleIdentifier, processControllerData.LastStartedCycleIdentifier.Value), LogLevel.Warning, false, null, "WRN_RPS_CYCLESTARTEDAFTERLATERCYCLEWASSTARTED", null, false);
                return;
            }

            // This also rejects starting a cycle that already finished without ever being recorded
            // as started. For example, last finished 9 and this start 8 means the start is
            // dropped.
            if (processControllerData.LastFinishedCycleIdentifier != null
                && processControllerData.LastFinishedCycleIdentifier.Value >= CycleIdentifier)
            {
                SystemEvent.Fire(null, (string)new LocalizableText("WRN_RESULTPROCESSINGSERVICE_CYCLESTARTEDAFTERLATERCYCLEWASFINISHED {0}{1}{2}{3}",
                    ProcessControllerName, Name, CycleIdentifier, processControllerData.LastFinishedCycleIdentifier.Value), LogLevel.Warning, false, null, "WRN_RPS_CYCLESTARTEDAFTERLATERCYCLEWASFINISHED", null, false);
                return;
            }

            // The cycle data created here is what the cycle-finished item later looks up by the
            // same identifier.
            processControllerData.LastStartedCycleIdentifier = CycleIdentifier;
            processControllerData.GetOrCreateCycleData(CycleIdentifier, null, GroupInfo);
        }
    }
}
