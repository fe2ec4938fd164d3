/*
 * Carries the raw results of one process controller for one cycle to that cycle's data. The
 * constructor checks that every result names the item's process controller and cycle identifier
 * and adds their count to a shared counter. Run drops the batch with a warning when the process
 * controller is unknown or the cycle is already finished, updates per-result cycle watermarks,
 * then opens or reuses the cycle and passes it the results.
 */
namespace CALREFEN.Toolkit.Calculation
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using CALREFEN.Babel;
    using CALREFEN.Common.Logging;
    using CALREFEN.Math.Calculation;

    internal class XResultProcessingServiceRawResultsAvailableInputQueueItem : XResultProcessingServiceInputQueueItemBase
    {
        public XResultProcessingServiceRawResultsAvailableInputQueueItem(XResultProcessingServiceInputQueue queue, string processControllerName, ulong cycleIdentifier, IList<IResult> results) : base(queue, processControllerName, cycleIdentifier)
        {
            Results = results;
            // Throws on the first mismatch, so an item is never built from results of mixed
            // controllers or cycles.
            if (Results.Any(x => x.ProcessControllerName != processControllerName)) throw new ArgumentException("At least one result has wrong process controller set.");
            if (Results.Any(x => x.Identifier != cycleIdentifier)) throw new ArgumentException("At least one result has wrong cycle identifier set.");
            XResultProcessingServiceInputQueue.NumRawResultsAdded += Results.Count;
        }

        public IList<IResult> Results { get; }

        public override string Name => $"RawResultsAvailable: On '{ProcessControllerName}' for cycle '{CycleIdentifier}', count: {Results?.Count}";

        public override void Run()
        {
            if (!Results.Any()) return;
            var pcData = Queue.Parent.TryGetProcessControllerData(ProcessControllerName);
            if (pcData == null)
            {
                SystemEvent.Fire(null, (string)new LocalizableText("WRN_RESULTPROCESSINGSERVICE_PROCESSCONTROLLERDATANOTFOUND {0}{1}", new object[] { ProcessControllerName, Name }), LogLevel.Warning, true, null, "XResultProcessingServiceRawResultsAvailableInputQueueItem.Run", null, false);
                return;
            }
            // A cycle at or below the last finished one is closed; e.g. with last finished 10,
            // results for cycle 10 or 8 are warned about and discarded.
            if (pcData.LastFinishedCycleIdentifier != null && pcData.LastFinishedCycleIdentifier.Value >= CycleIdentifier)
            {
                SystemEvent.Fire(null, (string)new LocalizableText("WRN_RESULTPROCESSINGSERVICE_RAWRESULTPUSHEDAFTERCYCLEWASFINISHED {0}{1}{2}{3}", new object[] { ProcessControllerName, Name, CycleIdentifier, pcData.LastFinishedCycleIdentifier.Value }), LogLevel.Warning, true, null, "XResultProcessingServiceRawResultsAvailableInputQueueItem.Run", null, false);
                return;
            }
            foreach (var result in Results)
            {
                var resultId = result.Info.ResultID;
                // An out-of-order result only triggers a warning and keeps the stored watermark;
                // it still goes to HandleRawResults below with the rest of the batch.
                if (pcData.LatestRawResultAvailableCycleIdentifierPerResult.TryGetValue(resultId, out var latestCycleIdentifier) && latestCycleIdentifier >= CycleIdentifier)
                {
                    SystemEvent.Fire(null, (string)new LocalizableText("WRN_RESULTPROCESSINGSERVICE_RAWRESULTPUSHEDINWRONGCYCLEORDER {0}{1}{2}{3}{4}", new object[] { ProcessControllerName, Name, result.Info.GetLocalizedQualifiedName(CultureInfo.InvariantCulture, " / "), result.Identifier, latestCycleIdentifier }), LogLevel.Warning, true, null, "XResultProcessingServiceRawResultsAvailableInputQueueItem.Run", null, false);
                }
                else
                {
                    pcData.LatestRawResultAvailableCycleIdentifierPerResult[resultId] = CycleIdentifier;
                }
            }
            // The first result supplies the group info if the cycle must be created; Results is
            // non-empty here because of the early return.
            var cycle = pcData.GetOrCreateCycleData(CycleIdentifier, Results.First(), null);
            cycle.HandleRawResults(Results);
        }
    }
}
