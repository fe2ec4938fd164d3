/*
 * Asks a process controller's cycle to reset its calculations. Run gives up with a warning if the
 * process controller is unknown or the cycle is already finished; otherwise it opens or reuses the
 * cycle, using the item's group info when the cycle is new, and lets the cycle reset. Calculations
 * the cycle puts in the list are named in a warning.
 */
namespace CALREFEN.Toolkit.Calculation
{
    using System.Collections.Generic;
    using System.Linq;
    using CALREFEN.Babel;
    using CALREFEN.Common.Logging;

    internal class XResultProcessingServiceResetCalculationsInputQueueItem : XResultProcessingServiceInputQueueItemBase
    {
        public XResultProcessingServiceResetCalculationsInputQueueItem(XResultProcessingServiceInputQueue queue, string processControllerName, ulong cycleIdentifier, GroupInfoBase groupInfo) : base(queue, processControllerName, cycleIdentifier)
        {
            GroupInfo = groupInfo;
        }

        public GroupInfoBase GroupInfo { get; }

        public override string Name => $"ResetCalculations: On '{ProcessControllerName}' for cycle '{CycleIdentifier}'";

        public override void Run()
        {
            var pcData = Queue.Parent.TryGetProcessControllerData(ProcessControllerName);
            if (pcData == null)
            {
                SystemEvent.Fire(null, (string)new LocalizableText("WRN_RESULTPROCESSINGSERVICE_PROCESSCONTROLLERDATANOTFOUND {0}{1}", new object[] { ProcessControllerName, Name }), LogLevel.Warning, false, null, "WRN_RPS_PROCESSCONTROLLERDATANOTFOUND", null, false);
                return;
            }
            // Same closed-cycle test as for raw results: an identifier at or below
            // LastFinishedCycleIdentifier is not reopened.
            if (pcData.LastFinishedCycleIdentifier != null && pcData.LastFinishedCycleIdentifier.Value >= CycleIdentifier)
            {
                SystemEvent.Fire(null, (string)new LocalizableText("WRN_RESULTPROCESSINGSERVICE_RESETCALCULATIONSAFTERCYCLEWASFINISHED {0}{1}{2}{3}", new object[] { ProcessControllerName, Name, CycleIdentifier, pcData.LastFinishedCycleIdentifier.Value }), LogLevel.Warning, false, null, "WRN_RPS_RESETCALCULATIONSAFTERCYCLEWASFINISHED", null, false);
                return;
            }
            // No result is passed, so a new cycle gets its group info only from GroupInfo.
            var cycle = pcData.GetOrCreateCycleData(CycleIdentifier, null, GroupInfo);
            var waitingCalculations = new List<XResultProcessingServiceCalculationData>();
            // The cycle fills the list; when it stays empty nothing is logged.
            cycle.HandleResetCalculations(waitingCalculations);
            if (waitingCalculations.Any())
            {
                SystemEvent.Fire(null, (string)new LocalizableText("WRN_RESULTPROCESSINGSERVICE_RESETCALCULATIONSONNOMOREWAITINGCALCULATIONS {0:ProcessControllerName}{1:ItemName}{2:CycleIdentifier}{3:NoMoreWaitingCalculations}", new object[] { ProcessControllerName, Name, CycleIdentifier, string.Join(", ", waitingCalculations.Select(x => x.CalculationName)) }), LogLevel.Warning, false, null, "WRN_RESULTPROCESSINGSERVICE_RESETCALCULATIONSONNOMOREWAITINGCALCULATIONS", null, false);
            }
        }
    }
}
