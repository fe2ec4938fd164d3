/*
 * Carries one historic-data request through the GetData dispatcher. Running it calls back into the
 * owning dispatcher's GetData with itself, which reads the stored controller name, group info,
 * cycle id and required inputs.
 */
using System.Collections.Generic;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Interface;

namespace CALREFEN.Toolkit.Calculation
{
	public class XResultProcessingServiceGetDataGetDataDispatcherItem : IXResultProcessingServiceDispatcherItem
	{
		public XResultProcessingServiceGetDataGetDataDispatcherItem(XResultProcessingServiceGetDataDispatcher parent, string processControllerName, GroupInfoBase groupInfo, ulong cycleIdentifier, List<InputResultDefinition> requiredHistoricInputs)
		{
			Parent = parent;
			ProcessControllerName = processControllerName;
			GroupInfo = groupInfo;
			CycleIdentifier = cycleIdentifier;
			RequiredHistoricInputs = requiredHistoricInputs;
		}

		public XResultProcessingServiceGetDataDispatcher Parent { get; }
		public string ProcessControllerName { get; }
		public GroupInfoBase GroupInfo { get; }
		public ulong CycleIdentifier { get; }
		public List<InputResultDefinition> RequiredHistoricInputs { get; }
		/// <summary>
		/// Zero is the only valid level, because the owning dispatcher creates its queue with one
		/// priority.
		/// </summary>
		public int Priority => 0;
		public string Name => $"GetData: {ProcessControllerName}, {CycleIdentifier}";

		public void Run()
		{
			Parent.GetData(this);
		}
	} //class
}
