/*
 * A calculate-dispatcher work item that ties one calculation to a process controller and run.
 * Running it hands the item back to the parent dispatcher's Calculate, which does the actual work.
 * Name combines the calculation name, controller and cycle identifier into readable text.
 */
using CALREFEN.Toolkit.Calculation.Internals;
using System;

namespace CALREFEN.Toolkit.Calculation
{
    public class XResultProcessingServiceCalculateCalculateDispatcherItem : IXResultProcessingServiceDispatcherItem
    {
        public XResultProcessingServiceCalculateCalculateDispatcherItem(XResultProcessingServiceCalculateDispatcher parent, string processControllerName, Guid runId, XResultProcessingServiceCalculationData calculation)
        {
            Parent = parent;
            ProcessControllerName = processControllerName;
            RunId = runId;
            Calculation = calculation;
        }

        public XResultProcessingServiceCalculateDispatcher Parent { get; }

        public string ProcessControllerName { get; }

        public Guid RunId { get; }

        public XResultProcessingServiceCalculationData Calculation { get; }

        /// <summary>
        /// Settable after construction and 0 until assigned.
        /// </summary>
        public int Priority { get; set; }

        public string Name => $"Calculate: {Calculation.CalculationName} for process controller {ProcessControllerName} in cycle {Calculation.CycleIdentifier}";

        public void Run()
        {
            Parent.Calculate(this);
        }
    }
}
