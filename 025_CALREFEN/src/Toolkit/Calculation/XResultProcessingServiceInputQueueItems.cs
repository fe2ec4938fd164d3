/*
 * Defines the items that the result-processing input queue executes, plus per-result and per-run
 * data holders. Each item gets a process controller name and cycle identifier from its base class.
 * When Run is called, it reaches the owning service through Queue.Parent. Raw-result and reset
 * items look up that controller's data and refuse any cycle at or before the last finished one,
 * logging a warning instead. Run-start and run-stop items forward straight to the service. The
 * signal item stamps results with a new cycle number and hands them to the output queue.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Logging;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Model;
using CALREFEN.Toolkit.Product;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CALREFEN.Toolkit.Interface;

namespace CALREFEN.Toolkit.Calculation
{
    internal class XResultProcessingServiceRawResultsAvailableInputQueueItem : XResultProcessingServiceInputQueueItemBase
    {
        public XResultProcessingServiceRawResultsAvailableInputQueueItem(
            XResultProcessingServiceInputQueue queue,
            string processControllerName,
            ulong cycleIdentifier,
            IList<IResult> results)
            : base(queue, processControllerName, cycleIdentifier)
        {
            // Every result must carry this item's process controller and cycle. A mismatch throws
            // from the constructor, so the item is never created and Run can treat the batch as
            // uniform.
            if (results.Any(x => x.ProcessControllerName != processControllerName))
            {
                throw new ArgumentException("At least one result has wrong process controller set.");
            }

            if (results.Any(x => x.Identifier != cycleIdentifier))
            {
                throw new ArgumentException("At least one result has wrong cycle identifier set.");
            }

            Results = results;

            // The counter is reached through the queue type, so all queues share it. It rises when
            // the item is built, not when Run executes, and an empty list adds zero.
            XResultProcessingServiceInputQueue.NumRawResultsAdded += Results.Count;
        }

        public IList<IResult> Results { get; }

        public override string Name
        {
            get { return $"RawResultsAvailable: On '{ProcessControllerName}' for cycle '{CycleIdentifier}', count: {Results?.Count}"; }
        }

        /// <summary>
        /// Checks run in order: empty batch, unknown controller, cycle already finished, then
        /// per-result cycle order. Only the first three abort the whole batch.
        /// </summary>
        public override void Run()
        {
            // An empty batch is a no-op, which also keeps Results.First() below from throwing.
            if (!Results.Any())
            {
                return;
            }

            var processControllerData = Queue.Parent.TryGetProcessControllerData(ProcessControllerName);
            if (processControllerData is null)
            {
                SystemEvent.Fire(
                    null,
                    new LocalizableText("WRN_RESULTPROCESSINGSERVICE_PROCESSCONTROLLERDATANOTFOUND {0}{1}", ProcessControllerName, Name),
                    LogLevel.Warning,
                    sendOutWebUI: true,
                    icd: "XResultProcessingServiceRawResultsAvailableInputQueueItem.Run");
                return;
            }

            // A null value means no cycle has finished yet. Example: with last finished cycle 7,
            // an item for cycle 7 or lower is dropped with a warning, while cycle 8 passes.
            if (processControllerData.LastFinishedCycleIdentifier != null && processControllerData.LastFinishedCycleIdentifier.Value >= CycleIdentifier)
            {
                SystemEvent.Fire(
                    null,
                    new LocalizableText("WRN_RESULTPROCESSINGSERVICE_RAWRESULTPUSHEDAFTERCYCLEWASFINISHED {0}{1}{2}{3}", ProcessControllerName, Name, CycleIdentifier, processControllerData.LastFinishedCycleIdentifier.Value),
                    LogLevel.Warning,
                    sendOutWebUI: true,
                    icd: "XResultProcessingServiceRawResultsAvailableInputQueueItem.Run");
                return;
            }

            // For each result ID the recorded cycle must strictly increase. Example: a record of 9
            // with this item at cycle 9 warns. The continue only skips updating the record; that
            // result still stays in Results and reaches HandleRawResults below.
            foreach (var x in Results)
            {
                var resultId = x.Info.ResultID;
                if (processControllerData.LatestRawResultAvailableCycleIdentifierPerResult.TryGetValue(resultId, out var id))
                {
                    if (id >= CycleIdentifier)
                    {
                        SystemEvent.Fire(
                            null,
                            new LocalizableText(
                                "WRN_RESULTPROCESSINGSERVICE_RAWRESULTPUSHEDINWRONGCYCLEORDER {0}{1}{2}{3}{4}",
                                ProcessControllerName, Name,
                                x.Info.GetLocalizedQualifiedName(CultureInfo.InvariantCulture, " / "),
                                x.Identifier, id),
                            LogLevel.Warning,
                            sendOutWebUI: true,
                            icd: "XResultProcessingServiceRawResultsAvailableInputQueueItem.Run");
                        continue;
                    }
                }

                processControllerData.LatestRawResultAvailableCycleIdentifierPerResult[resultId] = CycleIdentifier;
            }

            // The first result is passed along when the cycle data is looked up or created. No
            // reset group info is supplied on this path.
            var cycleData = processControllerData.GetOrCreateCycleData(
                CycleIdentifier,
                Results.First(),
                resetData: null);
            cycleData.HandleRawResults(Results);
        }
    }

    internal class XResultProcessingServiceResetCalculationsInputQueueItem : XResultProcessingServiceInputQueueItemBase
    {
        public XResultProcessingServiceResetCalculationsInputQueueItem(
            XResultProcessingServiceInputQueue queue,
            string processControllerName,
            ulong cycleIdentifier,
            GroupInfoBase groupInfo)
            : base(queue, processControllerName, cycleIdentifier)
        {
            GroupInfo = groupInfo;
        }

        public GroupInfoBase GroupInfo { get; }

        public override string Name
        {
            get { return $"ResetCalculations: On '{ProcessControllerName}' for cycle '{CycleIdentifier}'"; }
        }

        /// <summary>
        /// Same controller and finished-cycle checks as the raw-result item, but warnings here are
        /// not sent to the web UI.
        /// </summary>
        public override void Run()
        {
            var processControllerData = Queue.Parent.TryGetProcessControllerData(ProcessControllerName);
            if (processControllerData is null)
            {
                SystemEvent.Fire(
                    null,
                    new LocalizableText("WRN_RESULTPROCESSINGSERVICE_PROCESSCONTROLLERDATANOTFOUND {0}{1}", ProcessControllerName, Name),
                    LogLevel.Warning,
                    sendOutWebUI: false,
                    icd: "WRN_RPS_PROCESSCONTROLLERDATANOTFOUND");
                return;
            }

            if (processControllerData.LastFinishedCycleIdentifier != null && processControllerData.LastFinishedCycleIdentifier.Value >= CycleIdentifier)
            {
                SystemEvent.Fire(
                    null,
                    new LocalizableText("WRN_RESULTPROCESSINGSERVICE_RESETCALCULATIONSAFTERCYCLEWASFINISHED {0}{1}{2}{3}", ProcessControllerName, Name, CycleIdentifier, processControllerData.LastFinishedCycleIdentifier.Value),
                    LogLevel.Warning,
                    sendOutWebUI: false,
                    icd: "WRN_RPS_RESETCALCULATIONSAFTERCYCLEWASFINISHED");
                return;
            }

            // This path passes GroupInfo and no result, the reverse of the raw-result item.
            var cycleData = processControllerData.GetOrCreateCycleData(CycleIdentifier, null, GroupInfo);
            // HandleResetCalculations fills this list. Any calculations it adds are reported
            // together by name in a single warning; an empty list means nothing is logged.
            var calculations = new List<XResultProcessingServiceCalculationData>();
            cycleData.HandleResetCalculations(calculations);
            if (calculations.Any())
            {
                SystemEvent.Fire(
                    null,
                    new LocalizableText("WRN_RESULTPROCESSINGSERVICE_RESETCALCULATIONSONNOMOREWAITINGCALCULATIONS {0:ProcessControllerName}{1:ItemName}{2:CycleIdentifier}{3:NoMoreWaitingCalculations}", ProcessControllerName, Name, CycleIdentifier, string.Join(", ", calculations.Select(x => x.CalculationName))),
                    LogLevel.Warning,
                    sendOutWebUI: false,
                    icd: "WRN_RESULTPROCESSINGSERVICE_RESETCALCULATIONSONNOMOREWAITINGCALCULATIONS");
            }
        }
    }

    /// <summary>
    /// Holds one result graph node's state within a cycle: its result, its calculations and whether
    /// it has gone to output.
    /// </summary>
    internal class XResultProcessingServiceResultData
    {
        public XResultProcessingServiceResultData(ResultGraphNode node)
        {
            Node = node;
            Calculations = new List<XResultProcessingServiceCalculationData>();
        }

        /// <summary>
        /// Copies a template onto a new set of calculation objects by swapping each calculation for
        /// its counterpart in calculationMap. The map must hold every one, or the indexer throws
        /// KeyNotFoundException. Result, SentToOutput and Obsolete start at their defaults.
        /// </summary>
        public XResultProcessingServiceResultData(
            XResultProcessingServiceResultData template,
            Dictionary<XResultProcessingServiceCalculationData, XResultProcessingServiceCalculationData> calculationMap)
        {
            Node = template.Node;
            Calculations = template.Calculations.Select(x => calculationMap[x]).ToList();
        }

        public override string ToString()
        {
            return $"{Node}, Result = {Result}, SentToOutput = {SentToOutput}, Obsolete = {Obsolete}, WaitingForOutput = {WaitingForOutput}";
        }

        public ResultGraphNode Node { get; }

        public IResult Result { get; set; }

        public List<XResultProcessingServiceCalculationData> Calculations { get; set; }

        public bool SentToOutput { get; set; }

        public bool Obsolete { get; set; }

        /// <summary>
        /// True while output is still pending: not yet sent, and either obsolete or holding a
        /// result. Example: Result set and SentToOutput false gives true, and setting SentToOutput
        /// makes it false. The object cast makes this a plain reference null check that ignores any
        /// == overload.
        /// </summary>
        public bool WaitingForOutput => !SentToOutput && (Obsolete || (object)Result != null);
    }

    /// <summary>
    /// Groups one run's id, product and product data. ProcessControllers starts empty and only has
    /// a getter, so callers add to the list itself.
    /// </summary>
    internal class XResultProcessingServiceRunData
    {
        public XResultProcessingServiceRunData(Guid runId, IProductDefinition product, XResultProcessingServiceProductData productData)
        {
            RunId = runId;
            Product = product;
            ProductData = productData;
        }

        public Guid RunId { get; }

        public IProductDefinition Product { get; }

        public List<string> ProcessControllers { get; } = new List<string>();

        public XResultProcessingServiceProductData ProductData { get; }

        public override string ToString()
        {
            return $"RunId = '{RunId}', Product = '{Product?.Description?.Name}'";
        }
    }

    internal class XResultProcessingServiceRunStartedInputQueueItem : XResultProcessingServiceInputQueueItemBase
    {
        /// <summary>
        /// Run start and stop items pass 0 to the base as the cycle identifier.
        /// </summary>
        public XResultProcessingServiceRunStartedInputQueueItem(
            XResultProcessingServiceInputQueue queue,
            string processControllerName,
            Guid runId,
            IProductDefinition product)
            : base(queue, processControllerName, 0)
        {
            RunId = runId;
            Product = product;
        }

        public Guid RunId { get; }

        public IProductDefinition Product { get; }

        public override string Name => $"RunStarted: On '{ProcessControllerName}', runId = '{RunId}', product = '{Product?.Description?.Name}'";

        public override void Run()
        {
            Queue.Parent.StartRun(ProcessControllerName, Product, RunId);
        }
    }

    internal class XResultProcessingServiceRunStoppedInputQueueItem : XResultProcessingServiceInputQueueItemBase
    {
        public XResultProcessingServiceRunStoppedInputQueueItem(
            XResultProcessingServiceInputQueue queue,
            string processControllerName,
            Guid runId)
            : base(queue, processControllerName, 0)
        {
            RunId = runId;
        }

        public Guid RunId { get; }

        public override string Name => $"RunStopped: On '{ProcessControllerName}', runId = '{RunId}'";

        public override void Run()
        {
            Queue.Parent.StopRun(ProcessControllerName, RunId);
        }
    }

    internal class XResultProcessingSignalResultsAvailableInputQueueItem : XResultProcessingServiceInputQueueItemBase
    {
        /// <summary>
        /// The process controller name comes from the first result, and is null for a null or empty
        /// list. Each construction increments the shared counter before the base call, so the first
        /// item gets cycle 1, the next 2, and so on.
        /// </summary>
        public XResultProcessingSignalResultsAvailableInputQueueItem(
            XResultProcessingServiceInputQueue queue,
            IList<IResult> results)
            : base(queue, results?.FirstOrDefault()?.ProcessControllerName, ++_cycleId)
        {
            Results = results;
        }

        public IList<IResult> Results { get; }

        public override string Name => $"SignalResultsAvailable: For cycle '{CycleIdentifier}', count: {Results?.Count}";

        /// <summary>
        /// Static, so the numbering is shared by every instance of this item type.
        /// </summary>
        private static ulong _cycleId;

        public override void Run()
        {
            // Overwrites each result's Identifier with this item's cycle number so all results in
            // the batch carry the same cycle.
            foreach (var result in Results)
            {
                result.Identifier = CycleIdentifier;
                result.ProcessControllerName = result.ProcessControllerName;
            }

            // Guid.Empty is passed as the run id.
            Queue.Parent.OutputQueue.OnEvaluatedResultsAvailable(ProcessControllerName, Guid.Empty, Results);
        }
    }
}
