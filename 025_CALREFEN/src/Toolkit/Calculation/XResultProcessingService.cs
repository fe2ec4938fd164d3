/*
 * Keeps per-run and per-process-controller state and, when a process controller starts, builds a
 * template cycle listing the calculated results that controller can produce and the calculations
 * that consume them. The constructor wires the input queue, an optional get-data dispatcher, the
 * calculate dispatcher and the output queue, each given this service, and Deinit tears them down
 * in that same order. StartRun and StopRun pair up per controller name and run id. The first
 * controller in a run starts that run in the calculate dispatcher, and the last one to leave stops
 * it. All shared dictionaries are guarded by SyncRoot.
 */
using CALREFEN.Babel;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Calculation.Internals;
using CALREFEN.Toolkit.Model;
using CALREFEN.Toolkit.Product;
using CALREFEN.Toolkit.Process;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CALREFEN.Toolkit.Calculation
{
    public class XResultProcessingService
    {
        /// <summary>
        /// Keyed by process controller name, with one entry per running controller. The dictionary
        /// also serves as the lock object.
        /// </summary>
        private readonly Dictionary<string, XResultProcessingServiceProcessControllerData> _processControllerData = new Dictionary<string, XResultProcessingServiceProcessControllerData>();
        /// <summary>
        /// Keyed by run id. One entry is shared by every controller taking part in that run.
        /// </summary>
        private readonly Dictionary<Guid, XResultProcessingServiceRunData> _runData = new Dictionary<Guid, XResultProcessingServiceRunData>();
        private readonly Func<EvaluationDescriptionCollection, IEvaluationService> _createEvaluationServiceFunc;
        /// <summary>
        /// Controller name mapped to its position in the constructor's sequence. For example, A, B,
        /// C gives A=0, B=1, C=2.
        /// </summary>
        private readonly Dictionary<string, int> _orderedProcessControllers;

        public XResultProcessingService(ICalculationProvider calculationProvider, Func<EvaluationDescriptionCollection, IEvaluationService> createEvaluationServiceFunc, IEnumerable<IProcessController> orderedProcessControllers, bool calculationsMayCalculateResultFromInvalidInput, int maxDegreeOfParallelismForInternalCalculationService, IResultFactory resultFactory, IXCalculationResultBuffer resultBuffer)
        {
            ResultFactory = resultFactory;

            _createEvaluationServiceFunc = createEvaluationServiceFunc;
            // ToDictionary throws if two controllers share a name.
            _orderedProcessControllers = orderedProcessControllers.Select(x => x.Name).Select((x, i) => new { x, i }).ToDictionary(x => x.x, x => x.i);

            InputQueue = new XResultProcessingServiceInputQueue(this);

            // Without a buffer, GetDataDispatcher stays null, so callers must use null checks as
            // Deinit does.
            if (resultBuffer != null)
                GetDataDispatcher = new XResultProcessingServiceGetDataDispatcher(this, resultBuffer);

            CalculateDispatcher = new XResultProcessingServiceCalculateDispatcher(this, calculationProvider, calculationsMayCalculateResultFromInvalidInput, maxDegreeOfParallelismForInternalCalculationService);

            OutputQueue = new XResultProcessingServiceOutputQueue(this);
        }

        public void Deinit()
        {
            InputQueue.Deinit();
            GetDataDispatcher?.Deinit();
            CalculateDispatcher.Deinit();
            OutputQueue.Deinit();
        }

        public IResultFactory ResultFactory { get; }

        public XResultProcessingServiceInputQueue InputQueue { get; }

        public XResultProcessingServiceGetDataDispatcher GetDataDispatcher { get; }

        public XResultProcessingServiceCalculateDispatcher CalculateDispatcher { get; }

        public XResultProcessingServiceOutputQueue OutputQueue { get; }

        /// <summary>
        /// Sums over all registered controllers under the lock, so the total is consistent with
        /// concurrent StartRun and StopRun.
        /// </summary>
        public int CurrentUncalculatedCyclesCount
        {
            get
            {
                lock (SyncRoot)
                    return _processControllerData.Values.Sum(x => x.CurrentUncalculatedCyclesCount);
            }
        }

        /// <summary>
        /// Exposed so other classes can lock on the same object that guards both dictionaries.
        /// </summary>
        public object SyncRoot => _processControllerData;

        internal void StartRun(string processControllerName, IProductDefinition product, Guid runId)
        {
            lock (SyncRoot)
            {
                // A name can be registered once at a time; StopRun removes it.
                if (_processControllerData.ContainsKey(processControllerName))
                    throw new ArgumentException("ProcessController already running.");

                var evaluationDescriptions = product.Current.EvaluationSetting.EvaluationDescriptions;
                var evaluationService = _createEvaluationServiceFunc(evaluationDescriptions);

                evaluationService.Init();

                var processControllerData = new XResultProcessingServiceProcessControllerData(this, processControllerName, runId, product, evaluationService);

                XResultProcessingServiceRunData runData;

                // The first controller joining this run creates the run data and starts the run in
                // the calculate dispatcher; later controllers reuse it.
                if (!_runData.TryGetValue(runId, out runData))
                    _runData.Add(runId, runData = new XResultProcessingServiceRunData(runId, product, CalculateDispatcher.StartRun(runId, product)));

                // Uses reference comparison, so every controller in a run must pass the same
                // product instance.
                if (runData.Product != product)
                    throw new ArgumentException("Product not the same in run.");

                if (!runData.ProcessControllers.Contains(processControllerName))
                    runData.ProcessControllers.Add(processControllerName);
                else
                    throw new ArgumentException("ProcessController already in run.");

                var productData = runData.ProductData;
                var calculationDescriptions = product.Current.CalculationSetting.CalculationDescriptions;
                var resultGraph = new ResultGraph(calculationDescriptions, $"PCD {processControllerName}");
                var resultData = processControllerData.TemplateCycle.ResultData;
                var rootResults = processControllerData.TemplateCycle.RootResults;

                var processedCalculations = new Dictionary<int, XResultProcessingServiceCalculationData>();

                var failedCalculations = new HashSet<int>();

                // Names ordered after this controller. Starting B with A=0, B=1, C=2 gives [C].
                // The indexer throws if this controller was not in the constructor's sequence.
                var laterProcessControllers = _orderedProcessControllers.Where(x => x.Value > _orderedProcessControllers[processControllerName]).Select(x => x.Key).ToList();

                // True only when a result factory exists and its type name starts with
                // "InProcess"; a null factory gives false.
                var isInProcess = ResultFactory?.GetType().Name.StartsWith("InProcess") ?? false;

                // In the in-process case, root results belonging to later controllers are kept
                // instead of excluded.
                var availableResults = new HashSet<ResultGraphNode>(resultGraph.IdToNode.Values.Where(x =>
                {
                    return
                        // - All node with state Enabled ...
                        x.IsEnabled &&
                        // - ... that only have current inputs ...
                        x.DirectInputsAreConsistentWithResultDescription &&
                        // - ... that are not calculated decoupled from calculations ...
                        (x.Result.ResultSourceType == ResultSourceType.Calculated) &&
                        // - ... that can be calculated ...
                        productData.IsCalculationAvailable(x.CalculationIndex) &&
                        // - ... that are not in a circular dependency ... and
                        (!x.IsInCircularDependency) &&
                        // - ... and are not defined as output but not in current product code deployment
                        (isInProcess || !x.IsRoot || !laterProcessControllers.Contains(x.ProcessControllerName));
                }));

                // After getting all calculated results that are available, remove those that do not only depend on
                //   available ones, because circular dependencies, outputs or results dependent on such, actually
                //   also depend on results of later steps..
                var filteredResults = availableResults.Where(x => x.AggregateInputs(null).All(availableResults.Contains)).ToList();

                // Each surviving result gets a result entry, and roots are also listed separately.
                // Calculations are then attached to the result as the consumers of it, found
                // through its direct outputs within the filtered set.
                foreach (var result in filteredResults)
                {
                    var resultID = result.Result.ResultID;

                    var resultDatum = new XResultProcessingServiceResultData(result);

                    resultData.Add(resultID, resultDatum);

                    if (result.IsRoot)
                        rootResults.Add(resultID);

                    // Calculations are defined by their direct outputs
                    foreach (var directOutput in result.DirectOutputs.Where(filteredResults.Contains))
                    {
                        // An index of -1 means the output node has no producing calculation, which
                        // should not happen for a calculated result.
                        if (directOutput.CalculationIndex == -1)
                            throw new Exception($"Unexpected CalculationIndex {directOutput.CalculationIndex} for result {directOutput.Result.GetLocalizedQualifiedName(CultureInfo.InvariantCulture, " / ")}");

                        // A calculation whose template failed to build is skipped for every
                        // remaining input result, without retrying.
                        if (failedCalculations.Contains(directOutput.CalculationIndex))
                            continue;

                        XResultProcessingServiceCalculationData calculationDatum;

                        // Caches one calculation entry per index, so a calculation fed by several
                        // results is built once and shared.
                        if (!processedCalculations.TryGetValue(directOutput.CalculationIndex, out calculationDatum))
                        {
                            try
                            {
                                var calculationDescription = calculationDescriptions[directOutput.CalculationIndex];

                                // A mandatory input with no source skips the calculation without
                                // marking it failed, so it is checked again for each later result
                                // that feeds it.
                                if (calculationDescription.Inputs.Any(x => (!x.IsOptional) && (x.Output == null)))
                                    continue;

                                var calculationName = calculationDescription.CalculationName;
                                // Required inputs are split three ways: constants passed by value,
                                // inputs requested from the result buffer (always none
                                // in-process), and the rest grouped by ResultID.
                                var calculationIndex = directOutput.CalculationIndex;

                                // Gathering all required inputs does not go recursively into what we already have in memory
                                var requiredInputs = calculationDescription.Inputs.Where(x => x.Output != null).ToList();

                                // Constant inputs are passed with constant values, if we can build them from requiredInputs
                                var constInputValueMap = requiredInputs.Where(x => x.Output is ConstantResultDescription).ToDictionary(x => x, x => (object)ConstantResultValueDecoder.GetValue((ConstantResultDescription)x.Output));

                                // Inputs that come from OnDemand processcontrollers and are not used directly by this calculation need to be added to the resultBufferRequest
                                var inputDataToBeRequested = isInProcess ? new List<InputResultDefinition>() : directOutput.DirectInputs.Select((x, i) => new { x, i }).Where(x => x.x.GetRootInputs(true).Any(y => y.IsOutput && y.ProcessControllerName != processControllerName)).Select(x => requiredInputs[x.i]).ToList();

                                // Distinct all others
                                var distinctInputMap = requiredInputs.Except(constInputValueMap.Keys).Except(inputDataToBeRequested).ToLookup(x => x.Output.ResultID).ToDictionary(x => x.Key, x => x.ToList());

                                // Only enabled outputs are listed as results this calculation
                                // produces.
                                var outputIDs = calculationDescription.Outputs.Where(x => x.IsEnabled).Select(x => x.Output.ResultID).ToList();

                                var calculationCanBeExecutedConcurrently = productData.CanExecuteCalculationConcurrently(calculationIndex);

                                calculationDatum = new XResultProcessingServiceCalculationData(calculationName, calculationIndex, constInputValueMap, distinctInputMap, inputDataToBeRequested, requiredInputs, outputIDs, calculationCanBeExecutedConcurrently);

                                processedCalculations.Add(calculationIndex, calculationDatum);

                                // The new calculation starts as pending in the template cycle, and
                                // its buffer-requested inputs are recorded as historic inputs the
                                // cycle needs.
                                processControllerData.TemplateCycle.PendingCalculations.Add(calculationIndex, calculationDatum);

                                processControllerData.TemplateCycle.RequiredHistoricInputs.AddRange(inputDataToBeRequested);

                                // Calculations of type "AccumulatingStatistics" are also listed as
                                // resettable.
                                if (calculationDescription.CalculationType == "AccumulatingStatistics")
                                    processControllerData.TemplateCycle.ResettableCalculations.Add(calculationDatum);
                            }
                            catch (Exception ex)
                            {
                                // A failure raises a warning event and marks the calculation as
                                // failed, and processing goes on with the other calculations.
                                SystemEvent.Fire(this, (string)new LocalizableText("WRN_RESULTPROCESSINGSERVICE_CREATECALCULATIONTEMPLATEFAILED {0}{1}", processControllerName, ex.GetLocalizableMessage()), ex: ex);

                                failedCalculations.Add(directOutput.CalculationIndex);
                                continue;
                            }
                        }

                        // A calculation with several outputs appears once per output in
                        // DirectOutputs, so this check stops it being attached twice to the same
                        // result.
                        if (!resultDatum.Calculations.Contains(calculationDatum))
                            resultDatum.Calculations.Add(calculationDatum);
                    }
                }

                // The controller is registered only after the template is complete, so an
                // exception above leaves it unregistered.
                _processControllerData[processControllerName] = processControllerData;
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException if the run id is unknown.
        /// </summary>
        internal void StopRun(string processControllerName, Guid runId)
        {
            XResultProcessingServiceProcessControllerData processControllerData;

            lock (SyncRoot)
            {
                var runData = _runData[runId];

                if (!runData.ProcessControllers.Contains(processControllerName))
                    throw new ArgumentException("ProcessController not associated with run.");

                runData.ProcessControllers.Remove(processControllerName);
                
                // The last controller leaving removes the run and stops it in the calculate
                // dispatcher.
                if (!runData.ProcessControllers.Any())
                {
                    _runData.Remove(runId);
                    CalculateDispatcher.StopRun(runId);
                }

                processControllerData = _processControllerData[processControllerName];
            }

            // Runs outside the lock. Until the second lock removes the entry, the controller is
            // still listed and still counted in CurrentUncalculatedCyclesCount.
            processControllerData.StopRun();

            lock (SyncRoot)
                _processControllerData.Remove(processControllerName);
        }

        /// <summary>
        /// Returns null when no controller with that name is registered.
        /// </summary>
        internal XResultProcessingServiceProcessControllerData TryGetProcessControllerData(string processControllerName)
        {
            lock (SyncRoot)
            {
                _processControllerData.TryGetValue(processControllerName, out XResultProcessingServiceProcessControllerData processControllerData);

                return processControllerData;
            }
        }
    }
}
