/*
 * Handles the notice that a cycle has finished for one process controller, run later from the
 * input queue. Run looks up the controller's shared data, then rejects unknown controllers,
 * repeated finishes and finishes for cycles that have no data. Otherwise it marks the cycle data
 * finished and records this identifier and level as the last finished. A SuperCycle finish for a
 * cycle whose data is gone, arriving right after the same cycle finished at Cycle level, is passed
 * to the output queue as a cycle-calculated notice with no results. Finishes that arrive out of
 * order only raise warnings and are still applied.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;

namespace CALREFEN.Toolkit.Calculation
{
    internal class XResultProcessingServiceCycleFinishedInputQueueItem : XResultProcessingServiceInputQueueItemBase
    {
        public XResultProcessingServiceCycleFinishedInputQueueItem(XResultProcessingServiceInputQueue queue, string processControllerName, ulong cycleIdentifier, XCycleLevel cycleLevel, string cycleName)
            : base(queue, processControllerName, cycleIdentifier)
        {
            // Logged when the item is built, which happens as the event is enqueued, not when it
            // runs.
            Logger.Trace(processControllerName, $"Enqueuing cycle finished for {cycleIdentifier} for level {cycleLevel}");
            CycleLevel = cycleLevel;
            CycleName = cycleName;
        }

        public XCycleLevel CycleLevel { get; }
        public string CycleName { get; }

        public override string Name => $"CycleFinished: On '{ProcessControllerName}' for cycle '{CycleIdentifier}', level = '{CycleLevel}'";

        public override void Run()
        {
            var processControllerData = Queue.Parent.TryGetProcessControllerData(ProcessControllerName);
            if (processControllerData == null)
            {
                SystemEvent.Fire(null, (string)new LocalizableText("WRN_RESULTPROCESSINGSERVICE_PROCESSCONTROLLERDATANOTFOUND {0}{1}", 
                    ProcessControllerName, Name), LogLevel.Warning, true, null, "XResultProcessingServiceCycleFinishedInputQueueItem.Run", null, false);
                return;
            }

            XResultProcessingServiceCycleData cycleData;
            // A finish for the same identifier as the last finished one is a duplicate, except for
            // the single step up from Cycle to SuperCycle level. For example, last 7 at Cycle then
            // 7 at SuperCycle passes, but 7 at SuperCycle twice, or 7 at Cycle twice, is rejected.
            if (processControllerData.LastFinishedCycleIdentifier != null
                && processControllerData.LastFinishedCycleIdentifier.Value == CycleIdentifier
                && (processControllerData.LastFinishedCycleLevel != XCycleLevel.Cycle || CycleLevel != XCycleLevel.SuperCycle))
            {
                SystemEvent.Fire(null, (string)new LocalizableText("WRN_RESULTPROCESSINGSERVICE_CYCLEFINISHEDMORETHANONCE {0}{1}{2}{3}",
                    ProcessControllerName, Name, CycleIdentifier, CycleLevel.ToLocalizableText()), LogLevel.Warning, true, null, "XResultProcessingServiceCycleFinishedInputQueueItem.Run", null, false);
                return;
            }

            cycleData = processControllerData.TryGetCycleData(CycleIdentifier);
            // Missing cycle data is allowed only at SuperCycle level, because that case is handled
            // below without data.
            if (cycleData == null && CycleLevel != XCycleLevel.SuperCycle) 
            {
                SystemEvent.Fire(null, (string)new LocalizableText("WRN_RESULTPROCESSINGSERVICE_CYCLEDATANOTFOUND {0}{1}{2}",
                    ProcessControllerName, Name, CycleIdentifier), LogLevel.Warning, true, null, "XResultProcessingServiceCycleFinishedInputQueueItem.Run", null, false);
                return;
            }

            // A null last-finished identifier also counts as different, so the first finish takes
            // this branch. A new identifier gets its cycle data fetched or created, so a
            // SuperCycle finish with no data gets fresh data. A repeated identifier (the
            // Cycle-to-SuperCycle step) reuses the existing data, and if there is none the output
            // queue is told directly.
            if (processControllerData.LastFinishedCycleIdentifier != CycleIdentifier)
            {
                cycleData = processControllerData.GetOrCreateCycleData(CycleIdentifier, null, null);
            }
            else if (cycleData == null)
            {
                Queue.Parent.OutputQueue.OnCycleCalculated(ProcessControllerName, processControllerData.RunId, CycleIdentifier, XCycleLevel.SuperCycle, CycleName, null, null, processControllerData.Product);
            }

            // The ordering checks only warn, and the finish is still applied below. The
            // unfinished-previous-cycle warning takes precedence over the later-cycle warning.
            var prevCycle = cycleData != null ? processControllerData.GetPreviousCycle(cycleData) : null;
            if (prevCycle?.Finished == false)
            {
                SystemEvent.Fire(null, (string)new LocalizableText("WRN_RESULTPROCESSINGSERVICE_CYCLEFINISHEDBEFOREPREVIOUSCYCLEWASFINISHED {0}{1}{2}{3}{4}",
                    ProcessControllerName, Name, CycleIdentifier, CycleLevel.ToLocalizableText(), prevCycle.CycleIdentifier), LogLevel.Warning, true, null, "XResultProcessingServiceCycleFinishedInputQueueItem.Run", null, false);
            }
            else if (processControllerData.LastFinishedCycleIdentifier != null && processControllerData.LastFinishedCycleIdentifier.Value > CycleIdentifier)
            {
                SystemEvent.Fire(null, (string)new LocalizableText("WRN_RESULTPROCESSINGSERVICE_CYCLEFINISHEDAFTERLATERCYCLEWASFINISHED {0}{1}{2}{3}{4}",
                    ProcessControllerName, Name, CycleIdentifier, CycleLevel.ToLocalizableText(), processControllerData.LastFinishedCycleIdentifier.Value), LogLevel.Warning, true, null, "XResultProcessingServiceCycleFinishedInputQueueItem.Run", null, false);
            }

            // cycleData is null only on the step-up path where the output queue was notified
            // above.
            cycleData?.Finish(CycleLevel, CycleName);
            // Recorded even after a warning, so the next finish is compared against this one.
            processControllerData.LastFinishedCycleIdentifier = CycleIdentifier;
            processControllerData.LastFinishedCycleLevel = CycleLevel;
        }
    }
}
