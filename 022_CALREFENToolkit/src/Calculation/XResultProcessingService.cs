/*
 * Builds and holds the calculation state for runs and the process controllers taking part in them.
 * The constructor creates an input queue, a get-data dispatcher (only when a result buffer is
 * given), a calculate dispatcher and an output queue, and passes this service to each. StartRun
 * adds a controller to a run, which controllers share through the run id and product. It then
 * builds the controller's template cycle: the results it calculates, the calculations that feed
 * them, and the inputs they need. StopRun removes the controller and stops the dispatcher's run
 * when the last controller of that run leaves. Both dictionaries are only touched under SyncRoot.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CALREFEN.Math;
using CALREFEN.Math.Calculation;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using CALREFEN.Toolkit.Model;
using CALREFEN.Toolkit.Process;
using CALREFEN.Toolkit.Product;
using CALREFEN.Toolkit.SystemComponent;
using CALREFEN.Toolkit.TaskManagement;

namespace CALREFEN.Toolkit.Calculation
{
	public class XResultProcessingService
	{
		private readonly ICalculationProvider _calculationProvider;

		private readonly Func<EvaluationDescriptionCollection, IEvaluationService> _createEvaluationServiceFunc;

		private readonly Func<IProcessController, IDatabaseImporter> _createDatabaseImporterFunc;

		/// <summary>
		/// Position of each controller in the constructor's sequence, keyed by name; for A, B, C
		/// this gives A=0, B=1, C=2. Duplicate names make ToDictionary throw.
		/// </summary>
		private readonly Dictionary<String, Int32> _orderedProcessControllers;

		private readonly Dictionary<String, IProcessController> _processControllersByName;

		/// <summary>
		/// Data of the controllers currently running, keyed by controller name. This dictionary is
		/// also the lock object exposed as SyncRoot.
		/// </summary>
		private readonly Dictionary<String, XResultProcessingServiceProcessControllerData> _processControllerData = new Dictionary<String, XResultProcessingServiceProcessControllerData>();
		/// <summary>
		/// Runs keyed by run id; an entry lives until the last controller of that run stops.
		/// </summary>
		private readonly Dictionary<Guid, XResultProcessingServiceRunData> _runData = new Dictionary<Guid, XResultProcessingServiceRunData>();

		/// <summary>
		/// Name given to the synthetic input definitions that StartRun adds for the outputs of
		/// database-import calculations.
		/// </summary>
		internal const String FakeInputResultDefinitionName = "FakeInputResultDefinition_51C9B3A2-EFBC-43A0-8C8A-A664BC0FB4D0";

		public XResultProcessingService(
			ICalculationProvider calculationProvider, 
			Func<EvaluationDescriptionCollection, IEvaluationService> createEvaluationServiceFunc, 
			IEnumerable<IProcessController> orderedProcessControllers, 
			Boolean calculationsMayCalculateResultFromInvalidInput, 
			Int32 maxDegreeOfParallelismForInternalCalculationService,
			IResultFactory resultFactory,
			IXCalculationResultBuffer resultBuffer,
			Func<IProcessController, IDatabaseImporter> createDatabaseImporterFunc)
		{
			ResultFactory = resultFactory;
			_calculationProvider = calculationProvider;
			_createEvaluationServiceFunc = createEvaluationServiceFunc;
			_createDatabaseImporterFunc = createDatabaseImporterFunc;
			// The sequence is used twice below, so it is materialised once, reusing an existing
			// array.
			var templatesArray = orderedProcessControllers as IProcessController[] ?? orderedProcessControllers.ToArray();
			// This index table goes to ComputeCalculatingProcessControllerIntoData when each
			// controller's template is built.
			_orderedProcessControllers = templatesArray.Select((x, i) => new { Name = x.Name, idx = i }).ToDictionary(x => x.Name, x => x.idx);
			_processControllersByName = templatesArray.ToDictionary(x => x.Name);

			InputQueue = new XResultProcessingServiceInputQueue(this);

			// Without a buffer GetDataDispatcher stays null, which is why Deinit calls it with ?.
			if (resultBuffer != null)
			{
				GetDataDispatcher = new XResultProcessingServiceGetDataDispatcher(this, resultBuffer);
			}
			
			CalculateDispatcher = new XResultProcessingServiceCalculateDispatcher(
				this, 
				calculationProvider, 
				calculationsMayCalculateResultFromInvalidInput, 
				maxDegreeOfParallelismForInternalCalculationService);

			OutputQueue = new XResultProcessingServiceOutputQueue(this);
		}

		/// <summary>
		/// Shuts down the stages in pipeline order: input, get data, calculate, output.
		/// </summary>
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

		public Int32 CurrentUncalculatedCyclesCount 
		{
			get
			{
				lock (SyncRoot)
				{
					// Sums over all running controllers, e.g. 3 and 2 give 5; with no running
					// controllers the sum is 0.
					return _processControllerData.Values.Sum(x => x.CurrentUncalculatedCyclesCount);
				}
			}
		}
		
		/// <summary>
		/// Outside code that locks this object shares the lock with every method here.
		/// </summary>
		public Object SyncRoot => _processControllerData;

		/// <summary>
		/// Throws ArgumentException when the controller is already running, is already in the run,
		/// or uses a different product instance than the run.
		/// </summary>
		internal void StartRun(String processControllerName, IProductDefinition product, Guid runId)
		{
			lock (SyncRoot)
			{
				if (_processControllerData.ContainsKey(processControllerName))
				{
					throw new ArgumentException("ProcessController already running.");
				}

				var evaluationDescriptions = product.Current.EvaluationSetting.EvaluationDescriptions;

				var evaluationService = _createEvaluationServiceFunc(evaluationDescriptions);
				evaluationService.Init();

				var pcd = new XResultProcessingServiceProcessControllerData(this, processControllerName, runId, product, evaluationService);

				// Ensure a run data exists
				if (!_runData.TryGetValue(runId, out var rd))
				{
					// Only the first controller of a run creates the run data and starts the
					// dispatcher's run; later controllers reuse it.
					_runData.Add(runId, rd = new XResultProcessingServiceRunData(runId, product, CalculateDispatcher.StartRun(runId, product)));
				}

				// Products are compared by reference, so an equal but distinct product instance is
				// rejected.
				if (!ReferenceEquals(rd.Product, product))
				{
					throw new ArgumentException(
						"Product not the same in run. Process controller = \"" + processControllerName + "\", Run product = " + rd.Product.Description.Name + ", Process controller product = " + product?.Description?.Name);
				}

				if (!rd.ProcessControllers.Contains(processControllerName))
				{
					rd.ProcessControllers.Add(processControllerName);
				}
				else
				{
					throw new ArgumentException("ProcessController already in run.");
				}

				var productData = rd.ProductData;

				var calculationDescriptions = product.Current.CalculationSetting.CalculationDescriptions;

				// Create the result templates for each process controller
				var rootTemplates = pcd.TemplateCycle.RootResults;
				// After the next call, a node whose Data equals this controller's name is a node
				// this controller calculates; the filters below rely on that.
				var template = new ResultGraph(calculationDescriptions, null, "PCD " + processControllerName);

				var resultTemplates = pcd.TemplateCycle.ResultData;
				var calculationTemplates = new Dictionary<Int32, XResultProcessingServiceCalculationData>();
				var cannotCreateTemplatesForCalculationIndex = new HashSet<Int32>();

				// The factory type's name decides in-process mode. In that mode the historic and
				// database-import input lists are always empty.
				var isInProcess = ResultFactory?.GetType().Name.StartsWith("InProcess") ?? false;

				template.ComputeCalculatingProcessControllerIntoData(processControllerName, isInProcess, _orderedProcessControllers);

				// Enabled nodes with an available calculation that this controller calculates.
				var productResults = template.IdToNode.Values.Where(x => x.IsEnabled && productData.IsCalculationAvailable(x.CalculationIndex) && Equals(x.Data, processControllerName)).ToList();
				// Of those, a node is kept only if every aggregated input is enabled, assigned to
				// some controller (non-null Data) and available.
				var calculatedResults = productResults.Where(x => 
					x.AggregateInputs().All(y => y.IsEnabled && y.Data != null && productData.IsCalculationAvailable(y.CalculationIndex))).ToList();

				foreach (var calculatedResult in calculatedResults)
				{
					var resultId = calculatedResult.Result.ResultID;
					// Create result data template
					var result = new XResultProcessingServiceResultData(calculatedResult);
					resultTemplates.Add(resultId, result);
					if (calculatedResult.IsRoot)
					{
						rootTemplates.Add(calculatedResult.Result.ResultID);
					}

					// Only consumers that this controller also calculates get calculation
					// templates.
					foreach (var dependentResult in calculatedResult.DirectOutputs.Where(x => calculatedResults.Contains(x)))
					{
						if (dependentResult.CalculationIndex == -1)
						{
							throw new Exception(String.Format("Unexpected CalculationIndex {0} for result {1}", dependentResult.CalculationIndex, dependentResult.Result.GetLocalizedQualifiedName(CultureInfo.InvariantCulture)));
						}

						// Create calculation data template if needed
						if (!cannotCreateTemplatesForCalculationIndex.Contains(dependentResult.CalculationIndex))
						{
							// A calculation is built once per calculation index and shared by all
							// results feeding it.
							if (!calculationTemplates.TryGetValue(dependentResult.CalculationIndex, out var calculation))
							{
								try
								{
									var calculationDescription = calculationDescriptions[dependentResult.CalculationIndex];

									// A mandatory input without a source means no template;
									// continue leaves the index unmarked, so the next consumer
									// with this index checks it again.
									if (calculationDescription.Inputs.Any(x => !x.IsOptional && x.Output == null))
									{
										continue;
                                    }

                                    var calculationName = calculationDescription.CalculationName;

                                    var cycleIdentifier = dependentResult.CalculationIndex;


                                    var requiredInputs = calculationDescription.Inputs.Where(x => x.Output != null).ToList();


									// Constant inputs are decoded once here rather than for every
									// cycle.
									var constantInputs = requiredInputs.Where(x => x.Output is CALREFEN.Math.Calculation.ConstantResultDescription).ToDictionary(x => x, x => ConstantResultValueDecoder.GetValue((ConstantResultDescription)x.Output));

									// Historic inputs come from nodes calculated by another
									// controller. The position of each direct input is used as an
									// index into requiredInputs, so both lists must line up.
									var historicInputs = isInProcess ? new List<InputResultDefinition>() : dependentResult.DirectInputs.Select((x, i) => new {Index = i, Node = x}).Where(x => !Equals(x.Node.Data, processControllerName)).Select(x => requiredInputs[x.Index]).ToList();
                                    // Inputs imported from the database that this controller
                                    // itself provides.
                                    var databaseImportInputs = isInProcess ? new List<InputResultDefinition>() : dependentResult.DirectInputs.Select((x, i) => new {Index = i, Node = x}).Where(x => x.Node.IsDatabaseImport && Equals(x.Node.Data, processControllerName)).Select(x => requiredInputs[x.Index]).ToList();

									// What is left comes from this controller's own results. These
									// inputs are grouped by source result id, since several inputs
									// may read the same result.
									var dependentInputs = requiredInputs.Except(constantInputs.Keys).Except(historicInputs).Except(databaseImportInputs).
										ToLookup(x => x.Output.ResultID)
										.ToDictionary(x => x.Key, x => x.ToList());

									// Result ids of the outputs that this controller calculates;
									// other outputs are dropped.
									var results = calculationDescription.Outputs.Select(x => calculatedResults.FirstOrDefault(y => y.Result.ResultID == x.Output.ResultID)?.Result.ResultID).Where(x => x != null).Select(x => x.Value).ToList();

									var isCalculationUnordered = productData.CanExecuteCalculationConcurrently(cycleIdentifier);

									calculation = new XResultProcessingServiceCalculationData(calculationName, cycleIdentifier, 
										constantInputs, dependentInputs, historicInputs, databaseImportInputs, requiredInputs, results, isCalculationUnordered);

									calculationTemplates.Add(cycleIdentifier, calculation);
									pcd.TemplateCycle.PendingCalculations.Add(cycleIdentifier, calculation);

									pcd.TemplateCycle.RequiredHistoricInputs.AddRange(historicInputs);
									pcd.TemplateCycle.RequiredDatabaseImportInputs.AddRange(databaseImportInputs);

									// AccumulatingStatistics calculations are kept in a separate
									// list of resettable calculations.
									if (calculationDescription.CalculationType == "AccumulatingStatistics")
									{
										pcd.TemplateCycle.ResettableCalculations.Add(calculation);
									}
								}
								catch (Exception ex)
								{
									// A failed template is only logged as a warning, so one bad
									// calculation does not stop the run from starting.
									SystemEvent.Fire(this, (String)new LocalizableText(
											"WRN_RESULTPROCESSINGSERVICE_CREATECALCULATIONTEMPLATEFAILED {0}{1}",
											new Object[] { processControllerName, ex.GetLocalizableMessage() }), 
											LogLevel.Warning, true, ex);
									

									cannotCreateTemplatesForCalculationIndex.Add(dependentResult.CalculationIndex);
								}
							}

							// Several results can feed the same calculation, so it is attached to
							// each result only once.
							if (calculation != null && !result.Calculations.Contains(calculation))
							{
								result.Calculations.Add(calculation);
							}
						}
					}
				}


				//Create the database importer
				var dbImporter = _createDatabaseImporterFunc?.Invoke(_processControllersByName[processControllerName]);
				// Database-import calculations are only set up when the factory returns an
				// importer for this controller.
				if (dbImporter != null)
				{
					// Selects descriptions whose first output comes from an estimated table
					// import.
					foreach (var cd in calculationDescriptions.Where(x => x.Outputs?.FirstOrDefault()?.Output.ResultSourceType == ResultSourceType.EstimatedTableImport).ToList())
					{
						var resultDefinitions = cd.Outputs.Select(x => calculatedResults.FirstOrDefault(y => y.Result.ResultID == x.Output.ResultID)?.Result).Where(x => x != null).ToList();
						// For each output this controller calculates that no required import input
						// covers yet, a synthetic input is added, so every such result id appears
						// once.
						foreach (var resultDef in resultDefinitions.Where(x => pcd.TemplateCycle.RequiredDatabaseImportInputs.All(y => y.Output.ResultID != x.ResultID)))
						{
							pcd.TemplateCycle.RequiredDatabaseImportInputs.Add(new InputResultDefinition(FakeInputResultDefinitionName, null, resultDef));
						}
						// The cast throws InvalidCastException if the created calculation does not
						// implement IDatabaseImportCalculation.
						var dbImportCalculation = (IDatabaseImportCalculation)_calculationProvider.CreateCalculation(cd.CalculationType);

                        dbImportCalculation.SetDescription(cd);

                        dbImportCalculation.Init(resultDefinitions, dbImporter);

						pcd.TemplateCycle.DatabaseImportCalculations.Add(dbImportCalculation);
					}
				}

				// The controller is registered last, so TryGetProcessControllerData only returns
				// it once its template is complete.
				_processControllerData[processControllerName] = pcd;
			}
		}
		
		/// <summary>
		/// Throws KeyNotFoundException for an unknown run id and ArgumentException when the
		/// controller is not in the run.
		/// </summary>
		internal void StopRun(String processControllerName, Guid runId)
		{
			XResultProcessingServiceProcessControllerData pcd;
			lock (SyncRoot)
			{
				var rd = _runData[runId];

				if (!rd.ProcessControllers.Contains(processControllerName))
				{
					throw new ArgumentException("ProcessController not associated with run.");
				}

				rd.ProcessControllers.Remove(processControllerName);

				// When the last controller leaves, the run is removed and the dispatcher's run is
				// stopped.
				if (!rd.ProcessControllers.Any())
				{
					_runData.Remove(runId);
					CalculateDispatcher.StopRun(runId);
				}

				pcd = _processControllerData[processControllerName];
			}

			// This runs outside the lock. The entry stays registered until it returns, so
			// CurrentUncalculatedCyclesCount still counts it meanwhile.
			pcd.StopRun();

			lock (SyncRoot)
			{
				_processControllerData.Remove(processControllerName);
			}
		}

		/// <summary>
		/// Returns null when no controller of that name is running.
		/// </summary>
		internal XResultProcessingServiceProcessControllerData TryGetProcessControllerData(String processControllerName)
		{
			lock (SyncRoot)
			{
				_processControllerData.TryGetValue(processControllerName, out var pcd);
				return pcd;
			}
		}

	}
}
