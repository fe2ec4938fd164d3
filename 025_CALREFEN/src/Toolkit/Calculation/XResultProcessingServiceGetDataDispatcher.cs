/*
 * Fetches historic inputs for a cycle on its own dispatcher thread. OnGetData queues a request
 * item with a single priority and at most 1000 waiting. When that item runs, GetData reads the
 * requested inputs from the result buffer and hands them to the cycle's data, provided the
 * controller and cycle still exist.
 */
using System.Collections.Generic;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Interface;

namespace CALREFEN.Toolkit.Calculation
{
	public class XResultProcessingServiceGetDataDispatcher : XResultProcessingServiceDispatcherBase
	{
		public XResultProcessingServiceGetDataDispatcher(XResultProcessingService parent, IXCalculationResultBuffer resultBuffer) :
			base(1, 1000, "GetDataDispatcher")
		{
			Parent = parent;
			ResultBuffer = resultBuffer;
		}

		public XResultProcessingService Parent { get; }
		public IXCalculationResultBuffer ResultBuffer { get; }

		public void OnGetData(string processControllerName, GroupInfoBase groupInfo, ulong cycleIdentifier, List<InputResultDefinition> requiredHistoricInputs)
		{
			Dispatch(new XResultProcessingServiceGetDataGetDataDispatcherItem(this, processControllerName, groupInfo, cycleIdentifier, requiredHistoricInputs));
		}

		internal void GetData(XResultProcessingServiceGetDataGetDataDispatcherItem item)
		{
			Dictionary<InputResultDefinition, IResult> results = ResultBuffer.GetHistoricResults(item.ProcessControllerName, item.GroupInfo, item.RequiredHistoricInputs);

			// If the controller data or cycle was removed while the request waited, the fetched
			// results are discarded.
			XResultProcessingServiceCycleData cycleData = Parent.TryGetProcessControllerData(item.ProcessControllerName)?.TryGetCycleData(item.CycleIdentifier);
			cycleData?.HandleHistoricResults(results);
		}
	} //class
}
