/*
 * Output side of the result processing service. The On methods enqueue items with capacity 100000.
 * When those items run, they call the internal Invoke methods, which raise the three public
 * events. Items reach shared per-controller state through Parent.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit.Calculation
{
	public class XResultProcessingServiceOutputQueue : XResultProcessingServiceQueueBase
	{
		/// <summary>
		/// Static and shared across instances. It is increased by the count of accepted results
		/// each time an evaluated-results item publishes a batch under a controller name.
		/// </summary>
		public static long NumEvaluatedResultsPublished = 0;

		public XResultProcessingServiceOutputQueue(XResultProcessingService parent) : base(100000, "OutputQueue")
		{
			Parent = parent;
		}

		public XResultProcessingService Parent { get; }

		#region event EvaluatedResultsAvailable

		/// <summary>
		/// Event that is fired when calculated results are available
		/// </summary>
		public event EventHandler<XEvaluatedResultsAvailableEventArgs> EvaluatedResultsAvailable;

		#endregion

		#region event CalculationCalculated

		/// <summary>
		/// Event that is fired when calculated results are available
		/// </summary>
		public event EventHandler<XCalculationCalculatedEventArgs> CalculationCalculated;

		#endregion

		#region event CycleCalculated

		/// <summary>
		/// Event that is fired when calculated results are available
		/// </summary>
		public event EventHandler<XCycleCalculatedEventArgs> CycleCalculated;

		#endregion

		/// <summary>
		/// Enqueue the arriving evaluated results
		/// </summary>
		public Task OnEvaluatedResultsAvailable(string processControllerName, Guid runId, IList<IResult> results)
		{
			// The Task from Enqueue is returned so callers can await or observe the item.
			return Enqueue(new XResultProcessingServiceEvaluatedResultsAvailableOutputQueueItem(this, processControllerName, runId, results));
		}

		public Task OnCalculationCalculated(string processControllerName, Guid runId, string calculationName, IList<Guid> expectedOutputs, ResultCollection inputs, ResultCollection outputs)
		{
			return Enqueue(new XResultProcessingServiceCalculationCalculatedOutputQueueItem(this, processControllerName, runId, calculationName, expectedOutputs, inputs, outputs));
		}

		public void OnCycleCalculated(string processControllerName, Guid runId, ulong cycleIdentifier, XCycleLevel cycleLevel, string cycleName, IList<IResult> results, IList<ResultDescription> missingResults, IProductDefinition product)
		{
			// Unlike its siblings, this returns void and discards the Task from Enqueue. StopRun
			// calls it to queue its final cycle-calculated item.
			Enqueue(new XResultProcessingServiceCycleCalculatedOutputQueueItem(this, processControllerName, runId, cycleIdentifier, cycleLevel, cycleName, results, missingResults, product));
		}

		internal void InvokeEvaluatedResultsAvailable(string processControllerName, Guid runId, IList<IResult> results)
		{
			// With no subscribers, nothing happens; otherwise a new args object is built for each
			// call.
			EvaluatedResultsAvailable?.Invoke(this, new XEvaluatedResultsAvailableEventArgs(processControllerName, runId, results));
		}

		internal void InvokeCalculationCalculated(string processControllerName, Guid runId, string calculationName, IList<Guid> expectedOutputs, ResultCollection inputs, ResultCollection outputs)
		{
			CalculationCalculated?.Invoke(this, new XCalculationCalculatedEventArgs(processControllerName, runId, calculationName, expectedOutputs, inputs, outputs));
		}

		internal void InvokeCycleCalculated(string processControllerName, IProductDefinition product, Guid runId, ulong cylceIdentifier, XCycleLevel cycleLevel, string cycleName, IList<IResult> results, IList<ResultDescription> missingResults)
		{
			// Product arrives as the second parameter here but is passed last to the event args
			// constructor.
			CycleCalculated?.Invoke(this, new XCycleCalculatedEventArgs(processControllerName, runId, cylceIdentifier, cycleLevel, cycleName, results, missingResults, product));
		}
	}
}
