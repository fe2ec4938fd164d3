/*
 * A work item for the calculate dispatcher that carries one calculation for a process controller
 * and run. Run passes the item back to the parent's Calculate.
 */
using System;
using System.Collections.Concurrent;
using CALREFEN.Math;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Toolkit.Model;
using CALREFEN.Toolkit.SystemComponent;
using CALREFEN.Toolkit.TaskManagement;

namespace CALREFEN.Toolkit.Calculation
{
	public class XResultProcessingServiceCalculateCalculateDispatcherItem : IXResultProcessingServiceDispatcherItem
	{
		public XResultProcessingServiceCalculateCalculateDispatcherItem(XResultProcessingServiceCalculateDispatcher parent, String processControllerName, Guid runId, XResultProcessingServiceCalculationData calculation)
		{
			Parent = parent;
			ProcessControllerName = processControllerName;
			RunId = runId;
			Calculation = calculation;
		}

		public XResultProcessingServiceCalculateDispatcher Parent { get; }

		public String ProcessControllerName { get; }
		
		public Guid RunId { get; }

		public XResultProcessingServiceCalculationData Calculation { get; }

		/// <summary>
		/// Settable by the dispatcher; nothing in this class reads it.
		/// </summary>
		public Int32 Priority { get; set; }

		/// <summary>
		/// For example "Calculate: X for process controller PC1 in cycle 4". The cycle number is
		/// the calculation index given to the template in StartRun.
		/// </summary>
		public String Name => String.Format("Calculate: {0} for process controller {1} in cycle {2}", Calculation.CalculationName, ProcessControllerName, Calculation.CycleIdentifier);

		public void Run()
		{
			Parent.Calculate(this);
		}
	}
}
