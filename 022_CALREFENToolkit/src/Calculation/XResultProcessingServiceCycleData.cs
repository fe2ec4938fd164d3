/*
 * Tracks one processing cycle of a process controller. It collects raw, historic, imported and
 * calculated results, feeds them into the calculations waiting on them, and reports the cycle as
 * calculated once everything has settled. A template instance holds only the dependency lists, and
 * each real cycle is copied from it with fresh calculation and result records. Cycles form an
 * ordered chain reached through the controller data's previous and next lookups. That order
 * governs when results are published, when non-concurrent calculations are dispatched and when a
 * cycle may fire. Missing or failed results are marked obsolete, and the mark spreads to the
 * waiting calculations that needed them and on to their outputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit.Calculation
{
	// all methods with the "lock (LockObject)" statement are supposed to be executed in seperate threads (non-blocking)
	// all other methods are supposed to be final and therefore executed in main thread (blocking)
	// there is no shared object between those two states (no need for shared locks)

	internal class XResultProcessingServiceCycleData
	{
		/// <summary>
		/// Builds the template state: empty dependency lists and maps, with no cycle identifier and
		/// no group info, so InitConstantResults on it returns at once.
		/// </summary>
		public XResultProcessingServiceCycleData(XResultProcessingServiceProcessControllerData processControllerData)
		{
			ProcessControllerData = processControllerData;
			RootResults = new List<Guid>();
			RequiredHistoricInputs = new List<InputResultDefinition>();
			RequiredDatabaseImportInputs = new List<InputResultDefinition>();
			DatabaseImportCalculations = new List<IDatabaseImportCalculation>();
			ResultData = new Dictionary<Guid, XResultProcessingServiceResultData>();
			PendingCalculations = new Dictionary<int, XResultProcessingServiceCalculationData>();
			ResettableCalculations = new List<XResultProcessingServiceCalculationData>();
		}

		public XResultProcessingServiceCycleData(ulong cycleIdentifier, GroupInfoBase groupInfo, XResultProcessingServiceCycleData template)
		{
			ProcessControllerData = template.ProcessControllerData;
			CycleIdentifier = cycleIdentifier;
			GroupInfo = groupInfo;
			// The dependency lists are taken by reference, so every cycle copied from the same
			// template shares one list instance with it and with the others; only the result and
			// calculation records are per cycle.
			RootResults = template.RootResults;
			RequiredHistoricInputs = template.RequiredHistoricInputs;
			RequiredDatabaseImportInputs = template.RequiredDatabaseImportInputs;
			DatabaseImportCalculations = template.DatabaseImportCalculations;
			// Each template calculation gets its own per-cycle copy, and this map from template
			// calculation to copy lets the result data and the resettable list point at this
			// cycle's copies rather than the template's.
			var calculationMap = template.PendingCalculations.Values.ToDictionary(x => x, x => new XResultProcessingServiceCalculationData(cycleIdentifier, x));
			ResultData = template.ResultData.ToDictionary(x => x.Key, x => new XResultProcessingServiceResultData(x.Value, calculationMap));
			// Pending calculations are keyed by calculation index, the same key used to find the
			// matching calculation in neighbouring cycles.
			PendingCalculations = calculationMap.Values.ToDictionary(x => x.CalculationIndex);
			ResettableCalculations = template.ResettableCalculations.Select(x => calculationMap[x]).ToList();
			Logger.Information("RPS", $"Created cycle {cycleIdentifier}");
		}

		public override string ToString()
		{
			return $"{CycleIdentifier}/{CycleLevel}, GroupInfo = {GroupInfo}, Finished = {Finished}, CalculatedFired = {CalculatedFired}";
		}


		#region properties

		/// <summary>
		/// Also the lock object; cycles copied from one template hold the same instance, so their
		/// locked sections exclude each other.
		/// </summary>
		public XResultProcessingServiceProcessControllerData ProcessControllerData { get; }
		public string ProcessControllerName => ProcessControllerData.ProcessControllerName;
		public Guid RunId => ProcessControllerData.RunId;
		public IProductDefinition Product => ProcessControllerData.Product;

		public XResultProcessingServiceOutputQueue OutputQueue => ProcessControllerData.ResultProcessingService.OutputQueue;

		public ulong CycleIdentifier { get; }
		public string CycleName { get; set; }
		public GroupInfoBase GroupInfo { get; }

		public XCycleLevel CycleLevel { get; set; } = XCycleLevel.Unfinished;
		public IResult BaseResult { get; private set; }

		public bool Finished { get; private set; }
		public bool Aborted { get; private set; }
		public bool CalculatedFired { get; private set; }

		/// <summary>
		/// Set while a get-data request from RequestHistoricResults is outstanding;
		/// PublishPendingEvaluatedResults stops its forward walk at a cycle where it is true.
		/// </summary>
		public bool GetDataPending { get;private set; }
		public List<IResult> ImportedResults { get; private set; }
		public Dictionary<InputResultDefinition, IResult> HistoricResults { get; private set; }
		/// <summary>
		/// Must be true before the cycle can fire; it is set at once when no get data is needed,
		/// otherwise only when no earlier cycle still holds back its imported results.
		/// </summary>
		public bool ImportedResultsPublished { get; private set; }

		public List<Guid> RootResults { get; }
		public List<InputResultDefinition> RequiredHistoricInputs { get; }
		public List<InputResultDefinition> RequiredDatabaseImportInputs { get; }
		public List<IDatabaseImportCalculation> DatabaseImportCalculations { get; }
		public Dictionary<Guid, XResultProcessingServiceResultData> ResultData { get; }
		public Dictionary<int, XResultProcessingServiceCalculationData> PendingCalculations { get; }
		public List<XResultProcessingServiceCalculationData> ResettableCalculations { get; }

		#endregion properties


		/// <summary>
		/// Creates this cycle's base angle result with value 0.0, then fills the constant inputs of
		/// each pending calculation, which can already make some of them dispatchable.
		/// </summary>
		public void InitConstantResults()
		{
			lock(ProcessControllerData)
			{
				// A null group info, as on the template, leaves the base result null and no
				// constants set.
				if(GroupInfo == null)
				{
					return;
				}
				BaseResult = ProcessControllerData.ResultProcessingService.ResultFactory.CreateResult(GroupInfo, CycleIdentifier, new ResultDescription
				{
					ResultType = ResultType.Angle
				}, 0.0);
				BaseResult.ProcessControllerName = ProcessControllerName;
				PendingCalculations.Values.ForEach(InitConstantResults);
				Logger.Information("RPS", $"Initialized constant results for cycle {CycleIdentifier}");
			}
		}

		/// <summary>
		/// Each constant becomes a result for this cycle and group, is added as the calculation's
		/// input and is also stored in the result data; the indexer throws if its id has no slot.
		/// </summary>
		private void InitConstantResults(XResultProcessingServiceCalculationData calculation)
		{
			foreach(var input in calculation.ConstantValues)
			{
				var result = ProcessControllerData.ResultProcessingService.ResultFactory.CreateResult(GroupInfo, CycleIdentifier, input.Key.Output, input.Value);
				result.ProcessControllerName = ProcessControllerName;
				calculation.Inputs.Add(input.Key, result);
				ResultData[result.GetResultOrEmptyId()].Result = result;
			}
			TryDispatchCalculation(calculation);
		}

		public void RequestHistoricResults()
		{
			// With no historic and no database import inputs, ImportedResultsPublished is set
			// here, so TryCycleCalculated does not wait for a reply that never comes. This method
			// takes no lock.
			if(RequiredHistoricInputs.Any() || RequiredDatabaseImportInputs.Any())
			{
				Logger.Information("RPS", $"Begin get data for cycle {CycleIdentifier}");
				GetDataPending = true;
				ProcessControllerData.ResultProcessingService.GetDataDispatcher.OnGetData(ProcessControllerName, GroupInfo, CycleIdentifier, RequiredHistoricInputs, RequiredDatabaseImportInputs);
			}
			else
			{
				ImportedResultsPublished = true;
				Logger.Information("RPS", $"No get data required for cycle {CycleIdentifier}");
			}
		}

		public void Finish(XCycleLevel cycleLevel, string cycleName)
		{
			lock(ProcessControllerData)
			{
				if(Aborted)
				{
					return;
				}

				// Once the cycle has fired, the only allowed call raises a Cycle to a SuperCycle
				// and sends just the extra SuperCycle notice with null result lists, the same pair
				// FireCycleCalculated sends when the level was SuperCycle before firing.
				if(CalculatedFired)
				{
					if(cycleLevel != XCycleLevel.SuperCycle || CycleLevel != XCycleLevel.Cycle)
					{
						throw new InvalidOperationException("Unexpected call to Finish after CalculateFired.");
					}

					CycleLevel = cycleLevel;
					CycleName = cycleName;
					OutputQueue.OnCycleCalculated(ProcessControllerName, RunId, CycleIdentifier, CycleLevel, CycleName, null, null, Product);
					return;
				}

				Logger.Information("RPS", $"Received cycle finish for {CycleIdentifier}, level {cycleLevel}");
				// HandleHistoricResults stores its data but returns early while the cycle is
				// unfinished, so the stored data is replayed here, and only on the first Finish so
				// it is not applied twice.
				var wasFinished = Finished;
				Finished = true;
				CycleLevel = cycleLevel;
				CycleName = cycleName;
				if(HistoricResults != null && !wasFinished)
				{
					HandleHistoricResults(HistoricResults, ImportedResults);
				}
				// Root results still without a value are now final misses and are marked obsolete,
				// except database import ones, which arrive through get data.
				RootResults.Where(x => !ResultData[x].Node.IsDatabaseImport && ResultData[x].Result == null).ForEach(HandleObsoleteResult);
				TryCycleCalculated();
			}
		}

		public void Abort()
		{
			lock(ProcessControllerData)
			{
				// Only the head of the chain may be aborted.
				if(ProcessControllerData.GetPreviousCycle(this) != null)
				{
					throw new InvalidOperationException("Only oldest cycle can be aborted.");
				}

				if(Aborted)
				{
					throw new InvalidOperationException("Abort can only be called once.");
				}

				// Unlike Finish, database import root results are included here.
				RootResults.Where(x => ResultData[x].Result == null).ForEach(HandleObsoleteResult);
				// Later cycles' imported results that waited on this cycle are published now, as it
				// never will.
				PublishPendingEvaluatedResults();
				// Calling FireCycleCalculated directly skips TryCycleCalculated's conditions, so
				// an aborted cycle reports its results and missing results even if unfinished or
				// with calculations pending; firing also removes it from the chain and lets the
				// next cycle try.
				FireCycleCalculated();
				Aborted = true;
				Logger.Information("RPS", $"Aborted cycle {CycleIdentifier}");
			}
		}

		/// <summary>
		/// A cycle fires only when it is finished, has no pending calculations, has published its
		/// imported results and is the oldest remaining cycle, which keeps the calculated notices
		/// in cycle order.
		/// </summary>
		private void TryCycleCalculated()
		{
			lock(ProcessControllerData)
			{
				if(!Aborted
				   && Finished
				   && !PendingCalculations.Any()
				   && ImportedResultsPublished
				   && ProcessControllerData.GetPreviousCycle(this) == null)
				{
					FireCycleCalculated();
				}
			}
		}

		/// <summary>
		/// The CalculatedFired guard makes this run once; both callers hold the lock.
		/// </summary>
		private void FireCycleCalculated()
		{
			if(CalculatedFired)
			{
				return;
			}
			CalculatedFired = true;
			// Each result slot with a value is reported as evaluated, and each empty one is
			// reported as missing through its node's result definition; for a SuperCycle the
			// results go with the Cycle notice and a second SuperCycle notice carries none.
			var evaluatedResults = ResultData.Values.Where(x => x.Result != null).Select(x => x.Result).ToList();
			var missingResults = ResultData.Values.Where(x => x.Result == null).Select(x => x.Node.Result).ToList();
			if(CycleLevel == XCycleLevel.SuperCycle)
			{
				OutputQueue.OnCycleCalculated(ProcessControllerName, RunId, CycleIdentifier, XCycleLevel.Cycle, CycleName, evaluatedResults, missingResults, Product);
				OutputQueue.OnCycleCalculated(ProcessControllerName, RunId, CycleIdentifier, XCycleLevel.SuperCycle, CycleName, null, null, Product);
			}
			else
			{
				OutputQueue.OnCycleCalculated(ProcessControllerName, RunId, CycleIdentifier, CycleLevel, CycleName, evaluatedResults, missingResults, Product);
			}
			Logger.Information("RPS", $"Fired calculated for cycle {CycleIdentifier}, level {CycleLevel}, results {evaluatedResults.Count}, missing results {missingResults.Count}");
			// The next cycle is looked up before this one leaves the chain; once this one is
			// removed, the next may be the oldest and fire too, so firing cascades forward.
			var nextCycle = ProcessControllerData.GetNextCycle(this);
			ProcessControllerData.RemoveCycle(this);
			nextCycle?.TryCycleCalculated();
		}

		public void HandleRawResults(IList<IResult> results)
		{
			// Evaluate runs outside the lock; failed results are marked obsolete under
			// HandleObsoleteResult's own lock.
			var resultsToEvaluate = Evaluate(results);
			if(!resultsToEvaluate.Any())
			{
				TryCycleCalculated();
				return;
			}

			lock(ProcessControllerData)
			{
				if(Aborted)
				{
					// An aborted cycle returns here without the fire check.
					return;
				}

				foreach(var result in resultsToEvaluate)
				{
					// A result with no slot in this cycle is still published below but feeds no
					// calculation.
					if(ResultData.TryGetValue(result.Info.ResultID, out var resultData))
					{
						resultData.Result = result;
						// Raw results are published at once rather than through
						// AddToReadyForOutput, and are marked sent so that later cycles waiting on
						// this id can be released.
						resultData.SentToOutput = true;
						foreach(var calculation in resultData.Calculations.Where(x => x.State == XResultProcessingServiceCalculationState.WaitingForInputsOrReset))
						{
							// One result can satisfy several input definitions of the same
							// calculation, and each mapped definition receives it.
							calculation.RequiredLiveInputs[result.Info.ResultID].ForEach(x => calculation.Inputs.Add(x, result));
							TryDispatchCalculation(calculation);
						}
					}
				}

				PublishEvaluatedResults(resultsToEvaluate);
			}
			TryCycleCalculated();
		}

		/// <summary>
		/// Sends the results to the output queue and, if a get-data dispatcher exists, to its
		/// result buffer.
		/// </summary>
		private void PublishEvaluatedResults(IList<IResult> evaluatedResults)
		{
			Logger.Information("RPS", $"Publishing evaluated results for cycle {CycleIdentifier}, results {evaluatedResults?.Count}");
			OutputQueue.OnEvaluatedResultsAvailable(ProcessControllerName, RunId, evaluatedResults);
			ProcessControllerData.ResultProcessingService.GetDataDispatcher?.ResultBuffer.OnEvaluatedResultsAvailable(evaluatedResults);
		}

		/// <summary>
		/// Runs when get data returns and again from Finish; for an unfinished cycle it only stores
		/// the data.
		/// </summary>
		public void HandleHistoricResults(Dictionary<InputResultDefinition, IResult> results, List<IResult> importedResults)
		{
			lock(ProcessControllerData)
			{
				if(Aborted)
				{
					return;
				}

				ImportedResults = importedResults;
				HistoricResults = results;
				GetDataPending = false;

				if(!Finished)
				{
					return;
				}

				Logger.Information("RPS", $"Handling get data results for cycle {CycleIdentifier}, results {results?.Count}, imported results {importedResults?.Count}");

				if(importedResults != null && importedResults.Any())
				{
					foreach(var result in importedResults)
					{
						// Each imported result must have a slot in this cycle's result data, or
						// the indexer throws.
						var resultData = ResultData[result.Info.ResultID];
						resultData.Result = result;
						resultData.SentToOutput = true;
					}
					// Imported results are published in cycle order. The walk steps back over
					// earlier cycles that already published theirs, and if none remains it
					// publishes now and releases later finished cycles. Example: cycle 6 gets its
					// data before cycle 5 has published, so cycle 6 waits, and cycle 5's
					// PublishPendingEvaluatedResults later publishes cycle 6's results.
					var previousCycle = ProcessControllerData.GetPreviousCycle(this);
					while(previousCycle != null && previousCycle.ImportedResultsPublished)
					{
						previousCycle = ProcessControllerData.GetPreviousCycle(previousCycle);
					}
					if(previousCycle == null)
					{
						PublishEvaluatedResults(importedResults);
						PublishPendingEvaluatedResults();
					}
				}
				else
				{
					var previousCycle = ProcessControllerData.GetPreviousCycle(this);
					while(previousCycle != null && previousCycle.ImportedResultsPublished)
					{
						previousCycle = ProcessControllerData.GetPreviousCycle(previousCycle);
					}
					if(previousCycle == null)
					{
						PublishPendingEvaluatedResults();
					}
				}

				// ToList snapshots the pending calculations, because marking one obsolete removes
				// it from PendingCalculations during the loop.
				foreach(var calculation in PendingCalculations.Values.ToList().Where(x => (x.RequiredHistoricInputs.Any() || x.RequiredDatabaseImportInputs.Any())
																						  && x.State == XResultProcessingServiceCalculationState.WaitingForInputsOrReset))
				{
					foreach(var input in calculation.RequiredHistoricInputs.Concat(calculation.RequiredDatabaseImportInputs))
					{
						if(results.TryGetValue(input, out var result) && result != null)
						{
							// A historic result is stamped with this cycle's identifier before it
							// is used as input.
							result.Identifier = CycleIdentifier;
							calculation.Inputs.Add(input, result);
						}
						else
						{
							// A missing or null historic or import input makes the calculation
							// obsolete, and through its outputs its dependents too; its remaining
							// inputs are skipped.
							HandleObsoleteCalculation(calculation);
							break;
						}
					}
					TryDispatchCalculation(calculation);
				}
			}
			TryCycleCalculated();
		}

		public void HandleCalculatedResults(XResultProcessingServiceCalculationData calculation)
		{
			lock(ProcessControllerData)
			{
				if(Aborted)
				{
					return;
				}

				// A null output collection counts as empty, so all expected outputs are then
				// treated as missing.
				var outputResults = calculation.OutputResultCollection ?? new ResultCollection();

				// update process controller name
				foreach(var result in outputResults)
				{
					result.ProcessControllerName = ProcessControllerName;
				}

				// Outputs of a reset calculation are stamped with this cycle's identifier.
				if(calculation.CalculateWithReset)
				{
					foreach(var result in outputResults)
					{
						result.Identifier = CycleIdentifier;
					}
				}

				// Outputs that fail evaluation are marked obsolete inside Evaluate and left out of
				// the list.
				var resultsToEvaluate = Evaluate(outputResults);

				// if exist, process missing outputs with a CalculationElementNotCalculated => handle by marking output obsolete

				calculation.ExpectedOutputs.Except(outputResults.Select(x => x.Info.ResultID)).ForEach(HandleObsoleteResult);

				var resultsReadyForOutput = new List<IResult>(resultsToEvaluate.Count);

				// The neighbouring cycles are fetched once and reused for each output's ordering
				// check.
				var previousCycle = ProcessControllerData.GetPreviousCycle(this);
				var nextCycle = ProcessControllerData.GetNextCycle(this);
				foreach(var result in resultsToEvaluate)
				{
					var resultId = result.Info.ResultID;
					if(ResultData.TryGetValue(resultId, out var resultData))
					{
						resultData.Result = result;

						foreach(var calc in resultData.Calculations.Where(x => x.State == XResultProcessingServiceCalculationState.WaitingForInputsOrReset))
						{
							calc.RequiredLiveInputs[result.Info.ResultID].ForEach(x => calc.Inputs.Add(x, result));
							TryDispatchCalculation(calc);
						}

						// The output is published only if the previous cycle has already sent this
						// id; otherwise it waits until the previous cycle's send releases it.
						AddToReadyForOutput(resultsReadyForOutput, resultData, resultId, previousCycle, nextCycle);
					}
				}

				if(resultsReadyForOutput.Any())
				{
					PublishEvaluatedResults(resultsReadyForOutput);
				}

				OutputQueue.OnCalculationCalculated(ProcessControllerName, RunId, calculation.CalculationName, calculation.ExpectedOutputs, calculation.InputResultCollection ?? new ResultCollection(), outputResults);
				// The calculation leaves the pending map only after its outputs are handled; for a
				// non-concurrent calculation this releases the next cycle's copy.
				RemovePendingCalculation(calculation);
			}
			TryCycleCalculated();
		}

		private void RemovePendingCalculation(XResultProcessingServiceCalculationData calculation)
		{
			PendingCalculations.Remove(calculation.CalculationIndex);
			if(!calculation.CanExecuteConcurrently)
			{
				TryDispatchNextCycleCalculation(calculation);
			}
		}

		/// <summary>
		/// Failed results are left out of the returned list, so callers only store and publish
		/// results that passed evaluation.
		/// </summary>
		private List<IResult> Evaluate(IList<IResult> results)
		{
			var resultsToEvaluate = new List<IResult>(results.Count);

			foreach(var result in results)
			{
				var successful = ProcessControllerData.EvaluationService.Evaluate(result);
				if(!successful)
				{
					// A result this cycle does not calculate has no slot in its result data.
					if(ResultData.ContainsKey(result.Info.ResultID))
					{
						HandleObsoleteResult(result.Info.ResultID);
					}
				}
				else
				{
					resultsToEvaluate.Add(result);
				}
			}
			return resultsToEvaluate;
		}

		/// <summary>
		/// Keeps the output order of each result id across cycles. It indexes the neighbours'
		/// result data by the same id, so it relies on cycles sharing their result keys, as copies
		/// of one template do. Example: cycles 1, 2 and 3 each have a result waiting; when cycle 1
		/// sends, the results of 2 and 3 are queued after it in that order.
		/// </summary>
		private void AddToReadyForOutput(List<IResult> resultsReadyForOutput, XResultProcessingServiceResultData rd, Guid resultId, XResultProcessingServiceCycleData previousCycle, XResultProcessingServiceCycleData nextCycle)
		{
			// ready for output if sent in previous cycle
			if(previousCycle == null || previousCycle.ResultData[resultId].SentToOutput)
			{
				if(rd.Result != null)
				{
					resultsReadyForOutput.Add(rd.Result);
				}
				// A slot without a result, such as an obsolete one, is still marked sent so it
				// does not block later cycles.
				rd.SentToOutput = true;
				var next = nextCycle;
				while(next?.ResultData[resultId].WaitingForOutput == true)
				{
					var nextRd = next.ResultData[resultId];
					if(nextRd.Result != null)
					{
						resultsReadyForOutput.Add(nextRd.Result);
					}
					nextRd.SentToOutput = true;
					next = ProcessControllerData.GetNextCycle(next);
				}
			}
		}

		/// <summary>
		/// Marking a result obsolete also counts as sending it for ordering; the mark then spreads
		/// to the calculations that use the result.
		/// </summary>
		private void HandleObsoleteResult(Guid resultId)
		{
			lock(ProcessControllerData)
			{
				var rd = ResultData[resultId];
				rd.Obsolete = true;
				var previousCycle = ProcessControllerData.GetPreviousCycle(this);
				var nextCycle = ProcessControllerData.GetNextCycle(this);
				var resultsReadyForOutput = new List<IResult>();
				AddToReadyForOutput(resultsReadyForOutput, rd, resultId, previousCycle, nextCycle);

				if(resultsReadyForOutput.Any())
				{
					PublishEvaluatedResults(resultsReadyForOutput);
				}

				rd.Calculations.ForEach(HandleObsoleteCalculation);
			}
		}

		private void HandleObsoleteCalculation(XResultProcessingServiceCalculationData calculation)
		{
			// Because the state becomes Obsolete before recursing, dependency marks that lead back
			// to this calculation stop here instead of recursing forever.
			if(calculation.State != XResultProcessingServiceCalculationState.WaitingForInputsOrReset || calculation.IsReadyForDispatch)
			{
				return; // skip already handled calculations
			}
			calculation.State = XResultProcessingServiceCalculationState.Obsolete;
			RemovePendingCalculation(calculation);

			// Each output of the dropped calculation becomes obsolete, which in turn drops the
			// calculations that needed it.
			foreach(var expectedOutput in calculation.ExpectedOutputs)
			{
				HandleObsoleteResult(expectedOutput);
			}
		}

		/// <summary>
		/// A concurrent calculation goes at once. A non-concurrent one waits while any earlier
		/// cycle still has the same calculation index pending, so its copies run one cycle at a
		/// time in order.
		/// </summary>
		private void TryDispatchCalculation(XResultProcessingServiceCalculationData calculation)
		{
			if (calculation.IsReadyForDispatch)
			{
				if (calculation.CanExecuteConcurrently)
				{
					DispatchCalculation(calculation);
				}
				else
				{
					var previousCycle = ProcessControllerData.GetPreviousCycle(this);
					while (previousCycle != null && !previousCycle.PendingCalculations.ContainsKey(calculation.CalculationIndex))
					{
						previousCycle = ProcessControllerData.GetPreviousCycle(previousCycle);
					}

					if (previousCycle == null)
					{
						DispatchCalculation(calculation);
						TryDispatchNextCycleCalculation(calculation);
					}
				}
			}
		}

		private void DispatchCalculation(XResultProcessingServiceCalculationData calculation)
		{
			// The state leaves WaitingForInputsOrReset before hand-over, so later input and
			// obsolete handling skip the calculation.
			calculation.State = XResultProcessingServiceCalculationState.WaitingForDispatch;
			ProcessControllerData.ResultProcessingService.CalculateDispatcher.OnCalculate(ProcessControllerName, ProcessControllerData.RunId, calculation);
		}

		private void TryDispatchNextCycleCalculation(XResultProcessingServiceCalculationData calculation)
		{
			// Finds the nearest later cycle that still holds this calculation index and asks it to
			// try its copy; that copy is still dispatched only if no earlier cycle holds the
			// index.
			var nextCycle = ProcessControllerData.GetNextCycle(this);
			while (nextCycle != null && !nextCycle.PendingCalculations.ContainsKey(calculation.CalculationIndex))
			{
				nextCycle = ProcessControllerData.GetNextCycle(nextCycle);
			}

			if (nextCycle == null)
			{
				return;
			}

			if (nextCycle.PendingCalculations.TryGetValue(calculation.CalculationIndex, out var nextCalculation))
			{
				nextCycle.TryDispatchCalculation(nextCalculation);
			}
		}

		public void HandleResetCalculations(List<XResultProcessingServiceCalculationData> noMoreWaitingCalculations)
		{
			lock(ProcessControllerData)
			{
				if (Aborted)
				{
					return;
				}

				foreach (var calculation in ResettableCalculations)
				{
					// The caller's list collects resettable calculations that are no longer
					// waiting.
					if (calculation.State != XResultProcessingServiceCalculationState.WaitingForInputsOrReset)
					{
						noMoreWaitingCalculations.Add(calculation); // already handled calculations can be removed from resettable list
					}
					else
					{
						// The reset flag also makes HandleCalculatedResults stamp this
						// calculation's outputs with this cycle's identifier.
						calculation.CalculateWithReset = true;
						TryDispatchCalculation(calculation); // resettable calculations must be dispatched to continue waiting for inputs
					}
				}
			}
		}

		private void PublishPendingEvaluatedResults()
		{
			// After marking its own imports published, the cycle walks forward over finished
			// cycles without pending get data and publishes the imported results each has not yet
			// published. The walk stops at the first cycle that is unfinished or still waiting for
			// get data.
			ImportedResultsPublished = true;

			var nextCyle = ProcessControllerData.GetNextCycle(this);
			while(nextCyle != null && (!nextCyle.GetDataPending && nextCyle?.Finished == true))
			{
				if(!nextCyle.ImportedResultsPublished)
				{
					if(nextCyle.ImportedResults != null && nextCyle.ImportedResults.Any())
					{
						PublishEvaluatedResults(nextCyle.ImportedResults);
					}
					nextCyle.ImportedResultsPublished = true;
				}
				nextCyle = ProcessControllerData.GetNextCycle(nextCyle);
			}
		}
	}
}
