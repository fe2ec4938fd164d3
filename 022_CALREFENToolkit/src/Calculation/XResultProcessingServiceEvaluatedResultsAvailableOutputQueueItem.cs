/*
 * Output-queue item that publishes a batch of evaluated results through the output queue's
 * EvaluatedResultsAvailable event. With no controller name the batch is passed on unchecked.
 * Otherwise it is dropped when the controller is unknown or is now on a different run. Each result
 * must advance its own per-result cycle identifier. The accepted part is withheld if its newest
 * cycle is not later than the controller's last calculated cycle. Published results are added to
 * the shared static counter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common.Logging;
using CALREFEN.Math.Calculation;

namespace CALREFEN.Toolkit.Calculation
{
    internal class XResultProcessingServiceEvaluatedResultsAvailableOutputQueueItem : XResultProcessingServiceOutputQueueItemBase
    {
        public XResultProcessingServiceEvaluatedResultsAvailableOutputQueueItem(XResultProcessingServiceOutputQueue queue, string processControllerName, Guid runId, IList<IResult> results)
            : base(queue, processControllerName, runId)
        {
            Results = results;
        }

        public IList<IResult> Results { get; }

        /// <summary>
        /// Builds the qualified name of every result each time it is read, and the warnings below
        /// read it.
        /// </summary>
        public override string Name => $"EvaluatedResultsAvailable: From '{ProcessControllerName}', Results: {string.Join(", ", Results.Select(x => x.Info.GetLocalizedQualifiedName(CultureInfo.InvariantCulture, " / ")))}'";

        public override void Run()
        {
            // A null or empty name skips the run check, the ordering checks and the counter.
            if (string.IsNullOrEmpty(ProcessControllerName))
            {
                Queue.InvokeEvaluatedResultsAvailable(ProcessControllerName, RunId, Results);
                return;
            }
            var processControllerData = Queue.Parent.TryGetProcessControllerData(ProcessControllerName);
            // An unknown controller gives null, which never equals a Guid, so missing controllers
            // and stale runs both return silently.
            if (processControllerData?.RunId != RunId)
            {
                return;
            }

            ulong? maxCycleId = null;
            var acceptedResults = new List<IResult>();
            foreach (var result in Results)
            {
                var resultId = result.Info.ResultID;
                var cycleId = result.Identifier;
                // A result whose cycle is not newer than the last one published for the same
                // result ID is skipped with a warning and not published; the rest of the batch is
                // still handled.
                if (processControllerData.LatestEvaluatedResultAvailableCycleIdentifierPerResult.TryGetValue(resultId, out var previousCycleIdentifier)
                    && previousCycleIdentifier >= cycleId)
                {
                    SystemEvent.Fire(null, (string)new LocalizableText("WRN_RESULTPROCESSINGSERVICE_EVALUATEDRESULTOUTPUTINWRONGCYCLEORDER {0}{1}{2}{3}{4}",
                        ProcessControllerName, Name, result.Info.GetLocalizedQualifiedName(CultureInfo.InvariantCulture, " / "), cycleId, previousCycleIdentifier), LogLevel.Warning, true, null, "XResultProcessingServiceEvaluatedResultsAvailableOutputQueueItem.Run", null, false);
                    continue;
                }
                // Updated before the batch-level check below, so a batch withheld there still
                // advances these identifiers.
                processControllerData.LatestEvaluatedResultAvailableCycleIdentifierPerResult[resultId] = cycleId;
                acceptedResults.Add(result);
                // Tracks the newest accepted cycle. For example, accepted cycles 4 and 6 give 6.
                maxCycleId = System.Math.Max(maxCycleId ?? 0, cycleId);
            }

            // If every result was skipped, maxCycleId stays null and the empty batch is still published.
            if (processControllerData.LastCalculatedCycleIdentifier != null &&
                maxCycleId != null && processControllerData.LastCalculatedCycleIdentifier >= maxCycleId)
            {
                // For example, last calculated 6 and newest accepted 6 or lower: the whole
                // accepted batch is withheld, not just the late results.
                SystemEvent.Fire(null, (string)new LocalizableText("WRN_RESULTPROCESSINGSERVICE_EVALUATEDRESULTOUTPUTAFTERCYCLECALCULATED {0:PCName}{1:ItemName}{2:LastCalculatedCycleIdentifier}{3:MaxCycleId}",
                    ProcessControllerName, Name, processControllerData.LastCalculatedCycleIdentifier, maxCycleId), LogLevel.Warning, true, null, "XResultProcessingServiceEvaluatedResultsAvailableOutputQueueItem.Run", null, false);
                return;
            }

            Queue.InvokeEvaluatedResultsAvailable(ProcessControllerName, RunId, acceptedResults);
            // Static, so it totals across every output queue instance. It counts accepted results,
            // not the size of the incoming batch.
            XResultProcessingServiceOutputQueue.NumEvaluatedResultsPublished += acceptedResults.Count;
        }
    }
}
