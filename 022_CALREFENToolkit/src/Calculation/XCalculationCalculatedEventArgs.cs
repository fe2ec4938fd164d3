/*
 * Event data for one completed calculation run on a process controller. It carries the run ID, the
 * calculation name, the output IDs that were expected, and the input and output collections as
 * passed in. Every property is read-only and set by the constructor.
 */
using System;
using CALREFEN.Math.Calculation;

namespace CALREFEN.Toolkit.Calculation
{
	/// <summary>
	/// Calculation calculated event argument.
	/// </summary>
	public class XCalculationCalculatedEventArgs: EventArgs
	{
		public XCalculationCalculatedEventArgs(
			string processControllerName,
			Guid runId,
			string calculationName,
         System.Collections.Generic.IList<Guid> expectedOutputs,
			ResultCollection inputs,
			ResultCollection outputs )
		{
			ProcessControllerName = processControllerName;
			RunId = runId;
			CalculationName = calculationName;
         ExpectedOutputs = expectedOutputs;
			Inputs = inputs;
			Outputs = outputs;
		}

		public string ProcessControllerName { get; }

		public Guid RunId { get; }

		public string CalculationName { get; }

		public System.Collections.Generic.IList<Guid> ExpectedOutputs { get; }

		public ResultCollection Inputs { get; }

		public ResultCollection Outputs { get; }
	}
}
