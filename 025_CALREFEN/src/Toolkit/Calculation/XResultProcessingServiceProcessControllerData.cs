/*
 * Keeps per-controller state for one run. It stores ordering markers for started, finished and
 * calculated cycles, and per-result maps of the last cycle seen for raw and evaluated results. It
 * also holds a list of uncalculated cycles sorted by ascending cycle id. New cycles are copied
 * from a template cycle, given constant results, and asked for historic inputs. The list is capped
 * by aborting the lowest-id cycle. The lookup, add, remove and neighbour methods serialise on
 * lock(this).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Interface;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit.Calculation
{
	internal class XResultProcessingServiceProcessControllerData
	{
		/// <summary>
		/// This is the largest number of cycles kept before the lowest-id one is aborted.
		/// </summary>
		public const int MaxUncalculatedCyclesCount = 1000;

		public XResultProcessingServiceProcessControllerData(XResultProcessingService resultProcessingService, string processControllerName, Guid runId, IProductDefinition product, IEvaluationService evaluationService)
		{
			ResultProcessingService = resultProcessingService;
			ProcessControllerName = processControllerName;
			RunId = runId;
			Product = product;
			EvaluationService = evaluationService;
			// The template is built from this controller data and is passed to every new cycle
			// created in GetOrCreateCycleData.
			TemplateCycle = new XResultProcessingServiceCycleData(this);
		}

		public override string ToString() => ProcessControllerName ?? "";

		public XResultProcessingService ResultProcessingService { get; }
		public string ProcessControllerName { get; }
		public Guid RunId { get; }
		public IProductDefinition Product { get; }
		public IEvaluationService EvaluationService { get; }
		public XResultProcessingServiceCycleData TemplateCycle { get; }
		public ulong? LastStartedCycleIdentifier { get; set; } = null;
		public ulong? LastFinishedCycleIdentifier { get; set; } = null;
		public XCycleLevel? LastFinishedCycleLevel { get; set; } = null;
		public ulong? LastCalculatedCycleIdentifier { get; set; } = null;
		public XCycleLevel? LastCalculatedCycleLevel { get; set; } = null;
		public Dictionary<Guid, ulong> LatestRawResultAvailableCycleIdentifierPerResult { get; } = new Dictionary<Guid, ulong>();
		public Dictionary<Guid, ulong> LatestEvaluatedResultAvailableCycleIdentifierPerResult { get; } = new Dictionary<Guid, ulong>();
		/// <summary>
		/// The keys are sorted ascending, so First gives the lowest cycle id and neighbours follow
		/// numeric order.
		/// </summary>
		private SortedList<ulong, XResultProcessingServiceCycleData> CycleData { get; } = new SortedList<ulong, XResultProcessingServiceCycleData>();

		public int CurrentUncalculatedCyclesCount => CycleData.Keys.Count;

		public XResultProcessingServiceCycleData GetOrCreateCycleData(ulong cycleIdentifier, IResult groupInfoResult, GroupInfoBase groupInfo)
		{
			lock (this)
			{
				if (!CycleData.TryGetValue(cycleIdentifier, out var cycle))
				{
					// A group info that is passed in wins; otherwise one is built from
					// groupInfoResult through the service's result factory.
					groupInfo = groupInfo ?? ResultProcessingService.ResultFactory.CreateGroupInfoFromResult(groupInfoResult);
					CycleData.Add(cycleIdentifier, cycle = new XResultProcessingServiceCycleData(cycleIdentifier, groupInfo, TemplateCycle));
					cycle.InitConstantResults();
					// Both steps run while the lock is still held.
					cycle.RequestHistoricResults();

					// If we have to many uncalculated cycles, throw out the oldest one and emit a warning.
					if (CycleData.Count > MaxUncalculatedCyclesCount)
					{
						// The lowest id is chosen, which can be the cycle just added. For example,
						// with 1000 cycles above id 50, adding 50 aborts that new cycle, and it is
						// still returned.
						var oldestCycle = CycleData.First().Value;
						oldestCycle.Abort();
						SystemEvent.Fire(this, (string)new LocalizableText("WRN_RESULTPROCESSINGSERVICE_CYCLEABORTEDBECAUSEOFTOOMANYUNFINISHEDCYCLES {0}{1}", (object)ProcessControllerName, (object)oldestCycle.CycleIdentifier), CALREFEN.Common.Logging.LogLevel.Warning, true, null, "WRN_RPS_CYCLEABORTEDBECAUSEOFTOOMANYUNFINISHEDCYCLES", null, false);
					}
				} //if

				return cycle;
			} //lock
		}

		public XResultProcessingServiceCycleData TryGetCycleData(ulong cycleIdentifier)
		{
			lock (this)
			{
				CycleData.TryGetValue(cycleIdentifier, out var cycle);
				return cycle;
			} //lock
		}

		public void RemoveCycle(XResultProcessingServiceCycleData cycle)
		{
			lock (this)
			{
				CycleData.Remove(cycle.CycleIdentifier);
			} //lock
		}

		public XResultProcessingServiceCycleData GetPreviousCycle(XResultProcessingServiceCycleData cycle)
		{
			lock (this)
			{
				// IndexOfKey gives -1 for an absent key, so index < 1 covers both an unknown cycle
				// and the first one.
				int index = CycleData.IndexOfKey(cycle.CycleIdentifier);
				if (index < 1)
					return null;
				return CycleData[CycleData.Keys[index - 1]];
			} //lock
		}

		public XResultProcessingServiceCycleData GetNextCycle(XResultProcessingServiceCycleData cycle)
		{
			lock (this)
			{
				int index = CycleData.IndexOfKey(cycle.CycleIdentifier);
				// This returns null for an unknown cycle and for the last one, since index + 1
				// would run past the keys.
				if (index < 0 || index >= CycleData.Count - 1)
					return null;
				return CycleData[CycleData.Keys[index + 1]];
			} //lock
		}

		public void StopRun()
		{
			// This aborts cycles from the lowest id upward while the list is non-empty, without
			// taking the lock.
			while (CycleData.Any())
			{
				CycleData.First().Value.Abort();
			}
			// It then queues one cycle-calculated item with cycle id ulong.MaxValue, a level cast
			// from int.MaxValue, and null name, results and missing results.
			ResultProcessingService.OutputQueue.OnCycleCalculated(ProcessControllerName, RunId, ulong.MaxValue, (XCycleLevel)int.MaxValue, null, null, null, Product);
		}
	} //class
}
