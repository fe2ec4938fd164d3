/*
 * Tracks one processing cycle of a process controller: the results it expects, the calculations
 * still pending and the inputs each one has collected. Raw, historic and calculated results come
 * in through the Handle methods and pass through the evaluation service. Accepted results feed
 * dependent calculations and are published in cycle order; rejected or missing ones mark results
 * and their dependent calculations obsolete in a cascade. Calculations that cannot run
 * concurrently are serialized across cycles by their calculation index. Once Finish has run and
 * nothing is pending, the oldest cycle emits its cycle-calculated event, removes itself and lets
 * the next cycle try the same. Shared state is guarded by locking the ProcessControllerData object
 * that all cycles of a controller share.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CALREFEN.Common.Extensions;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Interface;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit.Calculation
{
    internal class XResultProcessingServiceCycleData
    {
        #region constructors and destructors

        /// <summary>
        /// Builds an empty template cycle with no identifier or group; its collections are filled
        /// elsewhere and later copied per cycle by the other constructor.
        /// </summary>
        public XResultProcessingServiceCycleData([NotNull] XResultProcessingServiceProcessControllerData processControllerData)
        {
            this.ProcessControllerData = processControllerData;
            this.RootResults = new List<Guid>();
            this.RequiredHistoricInputs = new List<InputResultDefinition>();
            this.ResultData = new Dictionary<Guid, XResultProcessingServiceResultData>();
            this.PendingCalculations = new Dictionary<int, XResultProcessingServiceCalculationData>();
            this.ResettableCalculations = new List<XResultProcessingServiceCalculationData>();
        }

        /// <summary>
        /// Copies a template into a live cycle; calculations get fresh per-cycle objects, while
        /// RootResults and RequiredHistoricInputs are the same list instances as the template's.
        /// </summary>
        public XResultProcessingServiceCycleData([NotNull] ulong cycleIdentifier, [CanBeNull] GroupInfoBase groupInfo, [NotNull] XResultProcessingServiceCycleData template)
        {
            this.ProcessControllerData = template.ProcessControllerData;

            this.CycleIdentifier = cycleIdentifier;
            this.GroupInfo = groupInfo;
            this.RootResults = template.RootResults;
            this.RequiredHistoricInputs = template.RequiredHistoricInputs;
            // Maps each template calculation to its new copy, so result data and resettable
            // calculations can be rewired to this cycle's objects instead of the template's.
            var calculationMap = template.PendingCalculations.Values.ToDictionary(x => x, x => new XResultProcessingServiceCalculationData(cycleIdentifier, x));
            this.ResultData = template.ResultData.ToDictionary(x => x.Key, x => new XResultProcessingServiceResultData(x.Value, calculationMap));
            // ToDictionary throws if two calculations share a CalculationIndex, so indices must be
            // unique within a cycle.
            this.PendingCalculations = calculationMap.Values.ToDictionary(x => x.CalculationIndex);
            // Each resettable calculation must also be among the template's pending calculations,
            // or the map lookup throws.
            this.ResettableCalculations = template.ResettableCalculations.Select(x => calculationMap[x]).ToList();
        }

        #endregion

        #region methods

        public override string ToString()
        {
            return string.Format("{0}/{1}, GroupInfo = {2}, Finished = {3}, CalculatedFired = {4}", this.CycleIdentifier, this.CycleLevel, this.GroupInfo, this.Finished, this.CalculatedFired);
        }

        #endregion

        #region properties

        [NotNull]
        public XResultProcessingServiceProcessControllerData ProcessControllerData { get; }

        [NotNull]
        public string ProcessControllerName => this.ProcessControllerData.ProcessControllerName;

        public Guid RunId => this.ProcessControllerData.RunId;

        [NotNull]
        public IProductDefinition Product => this.ProcessControllerData.Product;

        [NotNull]
        public XResultProcessingServiceOutputQueue OutputQueue => this.ProcessControllerData.ResultProcessingService.OutputQueue;

        public ulong CycleIdentifier { get; }

        [CanBeNull]
        public string CycleName { get; set; }

        /// <summary>
        /// Holds a cast of -1 until Finish assigns the level passed to it.
        /// </summary>
        public XCycleLevel CycleLevel { get; set; } = (XCycleLevel)(-1);

        [CanBeNull]
        public GroupInfoBase GroupInfo { get; }

        /// <summary>
        /// Set only by Finish; TryCycleCalculated needs it before the cycle can complete normally.
        /// </summary>
        public bool Finished { get; private set; }

        /// <summary>
        /// Set once by FireCycleCalculated and used as a guard so each cycle emits its full event
        /// only once.
        /// </summary>
        public bool CalculatedFired { get; private set; }

        [NotNull]
        public List<Guid> RootResults { get; }

        [NotNull]
        public List<InputResultDefinition> RequiredHistoricInputs { get; }

        [NotNull]
        public Dictionary<Guid, XResultProcessingServiceResultData> ResultData { get; }

        [NotNull]
        public Dictionary<int, XResultProcessingServiceCalculationData> PendingCalculations { get; }

        [NotNull]
        public List<XResultProcessingServiceCalculationData> ResettableCalculations { get; }

        #endregion

        #region public interface

        /// <summary>
        /// Seeds constant inputs into every pending calculation under the shared controller lock.
        /// </summary>
        public void InitConstantResults()
        {
            lock (this.ProcessControllerData)
            {
                this.PendingCalculations.Values.ForEach(this.InitConstantResults);
            }
        }

        private void InitConstantResults([NotNull] XResultProcessingServiceCalculationData calculation)
        {
            // Without group info no constant results are created and no dispatch is attempted
            // here.
            if (this.GroupInfo == null) return;

            foreach (var constantValue in calculation.ConstantValues)
            {
                var result = this.ProcessControllerData.ResultProcessingService.ResultFactory.CreateResult(this.GroupInfo, this.CycleIdentifier, constantValue.Key.Output, constantValue.Value);
                result.ProcessControllerName = this.ProcessControllerName;
                // Inputs is keyed by input definition, so a definition already present would make
                // Add throw.
                calculation.Inputs.Add(constantValue.Key, result);
            }

            // Constants alone may complete a calculation's inputs, so it is offered for dispatch
            // right away.
            this.TryDispatchCalculation(calculation);
        }

        /// <summary>
        /// Asks for historic inputs only when the cycle needs some; the answer is expected back
        /// through HandleHistoricResults.
        /// </summary>
        public void RequestHistoricResults()
        {
            if (this.RequiredHistoricInputs.Any())
            {
                // ReSharper disable once ExceptionNotDocumented
                this.ProcessControllerData.ResultProcessingService.GetDataDispatcher.OnGetData(this.ProcessControllerName, this.GroupInfo, this.CycleIdentifier, this.RequiredHistoricInputs);
            }
        }

        /// <summary>
        /// Records the cycle level and name and completes the cycle; a second call is allowed only
        /// to raise a cycle that has already fired from Level0 to Level1.
        /// </summary>
        public void Finish(XCycleLevel cycleLevel, string cycleName)
        {
            lock (this.ProcessControllerData)
            {
                if (this.CalculatedFired)
                {
                    // Any other repeat after the event has fired is rejected with an exception.
                    if (cycleLevel != XCycleLevel.Level1 || this.CycleLevel != XCycleLevel.Level0) throw new InvalidOperationException("Unexpected call to Finish after CalculateFired.");

                    this.CycleLevel = cycleLevel;
                    this.CycleName = cycleName;

                    // all level 1 data is already handled, only level 2 data will be published
                    //  if level 2 data are active (and exist) the level 2 data are published asynchronously during finalizing the level 1 data
                    //  because level 2 data are calculated later and need to be complete + there is only one CycleCalculatedEvent per cycle

                    this.OutputQueue.OnCycleCalculated(this.ProcessControllerName, this.RunId, this.CycleIdentifier, this.CycleLevel, this.CycleName, null, null, this.Product);
                }
                else
                {
                    // Marking the cycle finished lets TryCycleCalculated proceed once pending
                    // calculations drain and older cycles are gone.
                    this.Finished = true;
                    this.CycleLevel = cycleLevel;
                    this.CycleName = cycleName;

                    // only root results can be obsolete (only root results are expected)
                    this.RootResults.Where(x => this.ResultData[x].Result == null).ForEach(this.HandleObsoleteResult);

                    // if finish is called after last calculation finished
                    this.TryCycleCalculated();
                }
            }
        }

        /// <summary>
        /// Forces completion of the oldest cycle, ignoring Finished and pending calculations; any
        /// cycle with a predecessor is rejected.
        /// </summary>
        public void Abort()
        {
            lock (this.ProcessControllerData)
            {
                if (this.ProcessControllerData.GetPreviousCycle(this) != null) throw new InvalidOperationException("Only oldest cycle can be aborted.");

                // only root results can be obsolete (only root results are expected)
                this.RootResults.Where(x => this.ResultData[x].Result == null).ForEach(this.HandleObsoleteResult);
                this.FireCycleCalculated();
            }
        }

        /// <summary>
        /// Fires the cycle event only when all three hold: Finish was called, nothing is pending,
        /// and no older cycle remains, which keeps events in cycle order.
        /// </summary>
        private void TryCycleCalculated()
        {
            lock (this.ProcessControllerData)
            {
                if (this.Finished && !this.PendingCalculations.Any() && this.ProcessControllerData.GetPreviousCycle(this) == null)
                {
                    this.FireCycleCalculated();
                }
            }
        }

        /// <summary>
        /// Emits the cycle-calculated event, drops this cycle from the controller and lets the next
        /// cycle re-check its own completion.
        /// </summary>
        private void FireCycleCalculated()
        {
            if (this.CalculatedFired) return;
            this.CalculatedFired = true;

            // Results split in two: entries holding a result are published, and entries without
            // one are reported by their node's result description.
            var results = this.ResultData.Values.Where(x => x.Result != null).Select(x => x.Result).ToList();
            var obsoleteResultDescriptions = this.ResultData.Values.Where(x => x.Result == null).Select(x => x.Node.Result).ToList();
            // A Level1 finish sends the data under Level0 first, then an empty Level1 event.
            if (this.CycleLevel == XCycleLevel.Level1)
            {
                // all level 1 data is already handled, only level 2 data will be published
                //  if level 2 data are active (and exist) the level 2 data are published asynchronously during finalizing the level 1 data
                //  because level 2 data are calculated later and need to be complete + there is only one CycleCalculatedEvent per cycle
                this.OutputQueue.OnCycleCalculated(this.ProcessControllerName, this.RunId, this.CycleIdentifier, XCycleLevel.Level0, this.CycleName, results, obsoleteResultDescriptions, this.Product);
                this.OutputQueue.OnCycleCalculated(this.ProcessControllerName, this.RunId, this.CycleIdentifier, XCycleLevel.Level1, this.CycleName, null, null, this.Product);
            }
            else
            {
                this.OutputQueue.OnCycleCalculated(this.ProcessControllerName, this.RunId, this.CycleIdentifier, this.CycleLevel, this.CycleName, results, obsoleteResultDescriptions, this.Product);
            }

            // The successor is looked up before RemoveCycle, while this cycle still has its place
            // in the sequence.
            var next = this.ProcessControllerData.GetNextCycle(this);
            this.ProcessControllerData.RemoveCycle(this);
            // Example: cycle 6 finished first but waited because cycle 5 existed; once 5 fires and
            // is removed, 6.TryCycleCalculated finds no predecessor and fires.
            if (next == null) return;

            // previous cycle is finished so the current cycle could fire its cycle calculated
            next.TryCycleCalculated();
        }

        /// <summary>
        /// Takes raw results, stores accepted ones, feeds dependent calculations and publishes the
        /// accepted results at once, without waiting for earlier cycles.
        /// </summary>
        public void HandleRawResults([NotNull] IList<IResult> results)
        {
            // Evaluate runs outside the lock; rejected results are marked obsolete there, which
            // takes the lock itself.
            var resultsReadyForOutput = this.Evaluate(results);
            // All results were rejected, yet obsoleting them may have drained pending work, so
            // completion is still checked.
            if (!resultsReadyForOutput.Any())
            {
                // no results to publish because all results are currently obsolete
                this.TryCycleCalculated();
                return;
            }

            lock (this.ProcessControllerData)
            {
                foreach (var result in resultsReadyForOutput)
                {
                    XResultProcessingServiceResultData resultData;
                    if (!this.ResultData.TryGetValue(result.Info.ResultID, out resultData))
                    {
                        // expected if history output
                        continue;
                    }

                    // Raw results count as sent immediately, so AddToReadyForOutput in later
                    // cycles sees this cycle as already published.
                    resultData.Result = result;
                    resultData.SentToOutput = true;
                    foreach (var calculation in resultData.Calculations.Where(x => x.State == XResultProcessingServiceCalculationState.Ready))
                    {
                        // Only calculations still in the Ready state take new inputs; one result
                        // can fill several input definitions of the same calculation.
                        calculation.RequiredLiveInputs[result.Info.ResultID].ForEach(x => calculation.Inputs.Add(x, result));
                        this.TryDispatchCalculation(calculation);
                    }
                }

                // Every accepted result is published, including those with no slot in this cycle.
                this.PublishEvaluatedResults(resultsReadyForOutput);
            }

            // only root results can be obsolete (only root results are expected)
            this.TryCycleCalculated();
        }

        /// <summary>
        /// Sends results to the output queue and, when a get-data dispatcher exists, to its result
        /// buffer.
        /// </summary>
        private void PublishEvaluatedResults([NotNull] IList<IResult> evaluatedResults)
        {
            this.OutputQueue.OnEvaluatedResultsAvailable(this.ProcessControllerName, this.RunId, evaluatedResults);
            this.ProcessControllerData.ResultProcessingService.GetDataDispatcher?.ResultBuffer.OnEvaluatedResultsAvailable(evaluatedResults);
        }

        /// <summary>
        /// Supplies historic inputs to waiting calculations; a calculation missing any of its
        /// historic inputs becomes obsolete.
        /// </summary>
        public void HandleHistoricResults([NotNull] Dictionary<InputResultDefinition, IResult> results)
        {
            lock (this.ProcessControllerData)
            {
                // The pending values are copied with ToList because obsoleting a calculation
                // removes it from PendingCalculations during the loop.
                foreach (var calculation in this.PendingCalculations.Values.ToList().Where(x => x.RequiredHistoricInputs.Any() && x.State == XResultProcessingServiceCalculationState.Ready))
                {
                    foreach (var historicInput in calculation.RequiredHistoricInputs)
                    {
                        IResult historicResult;
                        // A missing key and a null value are treated alike: either one makes the
                        // calculation obsolete.
                        if (results.TryGetValue(historicInput, out historicResult) && historicResult != null)
                        {
                            // The historic result is restamped with this cycle's identifier before
                            // use as an input.
                            historicResult.Identifier = this.CycleIdentifier;
                            calculation.Inputs.Add(historicInput, historicResult);
                        }
                        else
                        {
                            // Stops at the first missing input, since the calculation can no
                            // longer run.
                            this.HandleObsoleteCalculation(calculation);
                            break;
                        }
                    }

                    this.TryDispatchCalculation(calculation);
                }
            }

            // only root results can be obsolete (only root results are expected)
            this.TryCycleCalculated();
        }

        /// <summary>
        /// Takes the outputs of a finished calculation, obsoletes expected outputs it did not
        /// produce, routes accepted outputs onward in cycle order and releases the calculation.
        /// </summary>
        public void HandleCalculatedResults([NotNull] XResultProcessingServiceCalculationData calculation)
        {
            lock (this.ProcessControllerData)
            {
                // A null output collection is handled as an empty one, so every expected output
                // then becomes obsolete.
                var outputResultCollection = calculation.OutputResultCollection ?? new ResultCollection();
                // Outputs of a reset run get this cycle's identifier before evaluation.
                if (calculation.CalculateWithReset)
                {
                    // make result available to next cycle to
                    foreach (var result in outputResultCollection)
                    {
                        result.Identifier = this.CycleIdentifier;
                    }
                }

                // Evaluate must run before the expected-versus-produced comparison below; outputs
                // it rejects are already obsolete by then.
                var resultsReadyForOutput = this.Evaluate(outputResultCollection);

                // results that were not obsolete but which were not calculated have to be marked as obsolete
                // if the result has a chance to be calculated in another, later cycle it should not be marked as obsolete => TryDispatchNextCycleCalculation    
                foreach (var obsoleteId in calculation.ExpectedOutputs.Except(outputResultCollection.Select(x => x.Info.ResultID)))
                {
                    this.HandleObsoleteResult(obsoleteId);
                }

                // Collects only results whose earlier cycles have already published, plus later
                // cycles' results that this releases.
                var resultsReadyForOutputFromFirstResultBundle = new List<IResult>(resultsReadyForOutput.Count);

                var previousCycle = this.ProcessControllerData.GetPreviousCycle(this);
                var nextCycle = this.ProcessControllerData.GetNextCycle(this);

                foreach (var result in resultsReadyForOutput)
                {
                    var resultId = result.Info.ResultID;
                    // Each accepted output must have a slot in ResultData, or the indexer throws.
                    var rd = this.ResultData[resultId];

                    rd.Result = result;

                    foreach (var calc in rd.Calculations.Where(x => x.State == XResultProcessingServiceCalculationState.Ready))
                    {
                        calc.RequiredLiveInputs[result.Info.ResultID].ForEach(x => calc.Inputs.Add(x, result));
                        this.TryDispatchCalculation(calc);
                    }

                    // Publishing here is deferred if the previous cycle has not yet sent this
                    // result.
                    this.AddToReadyForOutput(resultsReadyForOutputFromFirstResultBundle, rd, resultId, previousCycle, nextCycle);
                }

                if (resultsReadyForOutputFromFirstResultBundle.Any()) this.PublishEvaluatedResults(resultsReadyForOutputFromFirstResultBundle);
                // The calculation event is always sent, even when nothing was ready to publish.
                this.OutputQueue.OnCalculationCalculated(this.ProcessControllerName, this.RunId, calculation.CalculationName, calculation.ExpectedOutputs, calculation.InputResultCollection ?? new ResultCollection(), outputResultCollection);
                // Removing the calculation can let the same index in the next cycle dispatch, and
                // can let this cycle complete.
                this.RemovePendingCalculation(calculation);
            }

            // only root results can be obsolete (only root results are expected)
            this.TryCycleCalculated();
        }

        /// <summary>
        /// Removal clears the way for a serialized calculation with the same index in a later
        /// cycle.
        /// </summary>
        private void RemovePendingCalculation([NotNull] XResultProcessingServiceCalculationData calculation)
        {
            this.PendingCalculations.Remove(calculation.CalculationIndex);
            // the calculation could not be removed in cycle if CanExecuteConcurrently == true
            //  this is only the case in history 
            if (!calculation.CanExecuteConcurrently)
            {
                // Concurrent calculations never wait on earlier cycles, so there is nothing to
                // wake for them.
                this.TryDispatchNextCycleCalculation(calculation);
            }
        }

        /// <summary>
        /// Returns the results that pass evaluation, in input order; the rest are marked obsolete
        /// when this cycle has a slot for them.
        /// </summary>
        [NotNull]
        private List<IResult> Evaluate([NotNull] IList<IResult> results)
        {
            var resultsReadyForOutput = new List<IResult>(results.Count);
            foreach (var result in results)
            {
                if (!this.ProcessControllerData.EvaluationService.Evaluate(result))
                {
                    // history outputs have no slot in this cycle's result data
                    if (this.ResultData.ContainsKey(result.Info.ResultID)) this.HandleObsoleteResult(result.Info.ResultID);
                    continue;
                }

                resultsReadyForOutput.Add(result);
            }

            return resultsReadyForOutput;
        }

        /// <summary>
        /// Publishes a result only if no previous cycle exists or the previous cycle already sent
        /// its own copy, then releases later cycles' copies that were held back.
        /// </summary>
        private void AddToReadyForOutput(List<IResult> resultsReadyForOutput, XResultProcessingServiceResultData rd, Guid resultId, XResultProcessingServiceCycleData previousCycle, XResultProcessingServiceCycleData nextCycle)
        {
            // Example: cycle 7 computes X before cycle 6 does, so 7's X is held; when 6 sends X,
            // the loop below also releases 7's X, and any further consecutive waiting cycles.
            if (previousCycle == null || previousCycle.ResultData[resultId].SentToOutput)
            {
                // only results are allowed to be null, results which are calculated but not available due to obsolete evaluation should not be published
                if (rd.Result != null) resultsReadyForOutput.Add(rd.Result);

                // Obsolete entries are marked sent without adding anything, so they still unblock
                // later cycles.
                rd.SentToOutput = true;

                // search results that were already calculated in a late cycle
                for (var waiting = nextCycle; waiting?.ResultData[resultId].WaitingForOutput == true; waiting = this.ProcessControllerData.GetNextCycle(waiting))
                {
                    var rdWaiting = waiting.ResultData[resultId];
                    if (rdWaiting.Result != null) resultsReadyForOutput.Add(rdWaiting.Result);
                    // The walk stops at the first later cycle whose entry is not flagged
                    // WaitingForOutput.
                    rdWaiting.SentToOutput = true;
                }
            }
        }

        /// <summary>
        /// Marks a result obsolete, lets held-back later copies out, then obsoletes every
        /// calculation that depends on it.
        /// </summary>
        private void HandleObsoleteResult(Guid resultId)
        {
            lock (this.ProcessControllerData)
            {
                var rd = this.ResultData[resultId];
                rd.Obsolete = true;

                var previousCycle = this.ProcessControllerData.GetPreviousCycle(this);
                var nextCycle = this.ProcessControllerData.GetNextCycle(this);

                var resultsReadyForOutput = new List<IResult>();
                this.AddToReadyForOutput(resultsReadyForOutput, rd, resultId, previousCycle, nextCycle);

                if (resultsReadyForOutput.Any()) this.PublishEvaluatedResults(resultsReadyForOutput);
                // This can cascade: an obsoleted calculation obsoletes its own outputs, which
                // obsolete their dependents.
                rd.Calculations.ForEach(this.HandleObsoleteCalculation);
            }
        }

        /// <summary>
        /// Obsoletes a calculation that has not started and is not yet ready to dispatch.
        /// </summary>
        private void HandleObsoleteCalculation([NotNull] XResultProcessingServiceCalculationData calculation)
        {
            // Dispatched or dispatch-ready calculations are left alone, which also ends the
            // recursion for calculations already handled.
            if (calculation.State != XResultProcessingServiceCalculationState.Ready || calculation.IsReadyForDispatch)
            {
                // calculation is already dispatched (running or already calculated)
                // if calculation is dispatched still waiting for low prio it will be obsolete later
                return;
            }

            // The state is set before the recursion so re-entry for the same calculation returns
            // early.
            calculation.State = XResultProcessingServiceCalculationState.Obsolete;
            // Removal may let the next cycle's calculation with the same index dispatch.
            this.RemovePendingCalculation(calculation);
            foreach (var outputId in calculation.ExpectedOutputs)
            {
                this.HandleObsoleteResult(outputId);
            }
        }

        /// <summary>
        /// Dispatches a ready calculation; non-concurrent ones wait while any earlier cycle still
        /// holds a pending calculation with the same index.
        /// </summary>
        private void TryDispatchCalculation([NotNull] XResultProcessingServiceCalculationData calculation)
        {
            if (calculation.IsReadyForDispatch)
            {
                if (calculation.CanExecuteConcurrently)
                {
                    this.DispatchCalculation(calculation);
                }
                else
                {
                    // Example: cycles 3, 4 and 5 all hold index 12 pending; when 4's becomes
                    // ready, the walk finds 3 and nothing is dispatched until 3 removes its copy.
                    var preCycle = this.ProcessControllerData.GetPreviousCycle(this);
                    while (preCycle != null && !preCycle.PendingCalculations.ContainsKey(calculation.CalculationIndex))
                    {
                        preCycle = this.ProcessControllerData.GetPreviousCycle(preCycle);
                    }

                    if (preCycle == null)
                    {
                        this.DispatchCalculation(calculation);
                        // After dispatching, the next cycle's calculation with the same index is
                        // offered a dispatch attempt too.
                        this.TryDispatchNextCycleCalculation(calculation);
                    }
                }
            }
        }

        private void DispatchCalculation([NotNull] XResultProcessingServiceCalculationData calculation)
        {
            // Leaving the Ready state keeps the input feeding and obsolete handling from touching
            // this calculation again.
            calculation.State = XResultProcessingServiceCalculationState.Calculating;

            // ReSharper disable once ExceptionNotDocumented
            this.ProcessControllerData.ResultProcessingService.CalculateDispatcher.OnCalculate(this.ProcessControllerName, this.ProcessControllerData.RunId, calculation);
        }

        /// <summary>
        /// Finds the nearest later cycle that still holds this calculation index and tries to
        /// dispatch its copy there.
        /// </summary>
        private void TryDispatchNextCycleCalculation([NotNull] XResultProcessingServiceCalculationData calculation)
        {
            var nextCycle = this.ProcessControllerData.GetNextCycle(this);
            while (nextCycle != null && !nextCycle.PendingCalculations.ContainsKey(calculation.CalculationIndex))
            {
                nextCycle = this.ProcessControllerData.GetNextCycle(nextCycle);
            }

            if (nextCycle == null) return;

            XResultProcessingServiceCalculationData nextCalculation;
            if (nextCycle.PendingCalculations.TryGetValue(calculation.CalculationIndex, out nextCalculation))
            {
                nextCycle.TryDispatchCalculation(nextCalculation);
            }
        }

        /// <summary>
        /// Reruns resettable calculations with reset enabled; those already past Ready are added to
        /// the caller's list instead.
        /// </summary>
        public void HandleResetCalculations([NotNull] List<XResultProcessingServiceCalculationData> noMoreWaitingCalculations)
        {
            lock (this.ProcessControllerData)
            {
                foreach (var calculation in this.ResettableCalculations)
                {
                    if (calculation.State != XResultProcessingServiceCalculationState.Ready)
                    {
                        noMoreWaitingCalculations.Add(calculation);
                        continue;
                    }

                    // The reset flag makes HandleCalculatedResults stamp the outputs with this
                    // cycle's identifier.
                    calculation.CalculateWithReset = true;
                    this.TryDispatchCalculation(calculation);
                }
            }
        }

        #endregion
    }
}
