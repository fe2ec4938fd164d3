/*
 * Holds one process controller's state for a run: run, product and evaluation service, the last
 * started, finished and calculated cycle markers, per-result cycle watermarks, and the open cycles
 * sorted by cycle identifier. Input queue items call GetOrCreateCycleData to open a cycle from the
 * shared template, walk neighbours with GetPreviousCycle and GetNextCycle, and drop cycles with
 * RemoveCycle, all under a lock on the instance. StopRun aborts the cycles still open and then
 * reports the end of the run to the output queue.
 */
namespace CALREFEN.Toolkit.Calculation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CALREFEN.Babel;
    using CALREFEN.Common.Logging;
    using CALREFEN.Math.Calculation;
    using CALREFEN.Toolkit.Model;
    using CALREFEN.Toolkit.Product;

    internal class XResultProcessingServiceProcessControllerData
    {
        /// <summary>
        /// Once a new cycle makes the count exceed this, the cycle with the lowest identifier is
        /// aborted.
        /// </summary>
        public const int MaxUncalculatedCyclesCount = 1000;

        public XResultProcessingServiceProcessControllerData(XResultProcessingService resultProcessingService, string processControllerName, Guid runId, IProductDefinition product, IEvaluationService evaluationService)
        {
            ResultProcessingService = resultProcessingService;
            ProcessControllerName = processControllerName;
            RunId = runId;
            Product = product;
            EvaluationService = evaluationService;
            TemplateCycle = new XResultProcessingServiceCycleData(this);
        }

        /// <summary>
        /// Highest cycle identifier for which raw results of each result ID were accepted;
        /// raw-results items compare against it to spot pushes for an older or equal cycle.
        /// </summary>
        public Dictionary<Guid,ulong> LatestRawResultAvailableCycleIdentifierPerResult { get; } = new Dictionary<Guid, ulong>();

        public Dictionary<Guid,ulong> LatestEvaluatedResultAvailableCycleIdentifierPerResult { get; } = new Dictionary<Guid, ulong>();

        public override string ToString()
        {
            return ProcessControllerName ?? "";
        }

        public XResultProcessingService ResultProcessingService { get; }

        public string ProcessControllerName { get; }

        public Guid RunId { get; }

        public IProductDefinition Product { get; }

        public IEvaluationService EvaluationService { get; }

        public XResultProcessingServiceCycleData TemplateCycle { get; }

        public ulong? LastStartedCycleIdentifier { get; set; }

        public ulong? LastFinishedCycleIdentifier { get; set; }

        public XCycleLevel? LastFinishedCycleLevel { get; set; }

        public ulong? LastCalculatedCycleIdentifier { get; set; }

        public XCycleLevel? LastCalculatedCycleLevel { get; set; }

        public int CurrentUncalculatedCyclesCount => CycleData.Keys.Count;

        public XResultProcessingServiceCycleData GetOrCreateCycleData(ulong cycleIdentifier, IResult groupInfoResult, GroupInfoBase groupInfo)
        {
            lock (this)
            {
                // A new cycle is copied from TemplateCycle; its group info is the passed groupInfo
                // or, when that is null, is built from groupInfoResult by the result factory.
                if (!CycleData.TryGetValue(cycleIdentifier, out var cycle))
                {
                    groupInfo = groupInfo ?? ResultProcessingService.ResultFactory.CreateGroupInfoFromResult(groupInfoResult);
                    CycleData.Add(cycleIdentifier, cycle = new XResultProcessingServiceCycleData(cycleIdentifier, groupInfo, TemplateCycle));
                    cycle.InitConstantResults();
                    cycle.RequestHistoricResults();
                    if (CycleData.Count > MaxUncalculatedCyclesCount)
                    {
                        // SortedList keeps keys ascending, so First is the lowest identifier; with
                        // 1000 cycles open, adding the 1001st aborts that one, which is the cycle
                        // just added if its identifier is the lowest, and that cycle is still
                        // returned.
                        var abortedCycle = CycleData.First().Value;
                        abortedCycle.Abort();
                        SystemEvent.Fire(this, (string)new LocalizableText("WRN_RESULTPROCESSINGSERVICE_CYCLEABORTEDBECAUSEOFTOOMANYUNFINISHEDCYCLES {0}{1}", new object[] { ProcessControllerName, abortedCycle.CycleIdentifier }), LogLevel.Warning, true, null, "WRN_RPS_CYCLEABORTEDBECAUSEOFTOOMANYUNFINISHEDCYCLES", null, false);
                    }
                }
                return cycle;
            }
        }

        public XResultProcessingServiceCycleData TryGetCycleData(ulong cycleIdentifier)
        {
            lock (this)
            {
                CycleData.TryGetValue(cycleIdentifier, out var cycle);
                return cycle;
            }
        }

        public void RemoveCycle(XResultProcessingServiceCycleData cycle)
        {
            lock (this)
            {
                CycleData.Remove(cycle.CycleIdentifier);
            }
        }

        public XResultProcessingServiceCycleData GetPreviousCycle(XResultProcessingServiceCycleData cycle)
        {
            lock (this)
            {
                // IndexOfKey gives -1 for a cycle not in the list, so index < 1 covers a missing
                // cycle and the first one; for keys 5, 7, 9 the previous of 7 is 5 and of 5 is
                // null.
                var index = CycleData.IndexOfKey(cycle.CycleIdentifier);
                return index < 1 ? null : CycleData[CycleData.Keys[index - 1]];
            }
        }

        public XResultProcessingServiceCycleData GetNextCycle(XResultProcessingServiceCycleData cycle)
        {
            lock (this)
            {
                // For keys 5, 7, 9 the next of 7 is 9, while 9 and any missing cycle give null.
                var index = CycleData.IndexOfKey(cycle.CycleIdentifier);
                return index < 0 || index >= CycleData.Count - 1 ? null : CycleData[CycleData.Keys[index + 1]];
            }
        }

        public void StopRun()
        {
            lock (this)
            {
                // Nothing in the loop removes entries, so it ends only once Abort has taken each
                // cycle out of CycleData; the lock is reentrant, so a RemoveCycle call made from
                // Abort on this thread does not block.
                while (CycleData.Any())
                {
                    var cycle = CycleData.First().Value;
                    cycle.Abort();
                }
            }
            // Sent outside the lock once the cycles are gone: cycle identifier ulong.MaxValue,
            // level Run and empty lists mark the end of the run.
            ResultProcessingService.OutputQueue.InvokeCycleCalculated(ProcessControllerName, Product, RunId, ulong.MaxValue, XCycleLevel.Run, null, new List<IResult>(), new List<ResultDescription>());
        }

        private SortedList<ulong, XResultProcessingServiceCycleData> CycleData { get; } = new SortedList<ulong, XResultProcessingServiceCycleData>();
    }
}
