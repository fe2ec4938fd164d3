/*
 * Single-priority dispatcher, bounded at 1000 items, that gathers the input data a cycle needs
 * away from the caller's thread. OnGetData packages a request into an item. When the dispatcher
 * thread runs that item, it calls back into GetData. GetData reads historic results from the
 * result buffer, computes database-import results from the cycle's base result, and hands both to
 * the cycle data. Requests for a controller or cycle that no longer has data end silently.
 */
using System.Collections.Generic;
using CALREFEN.Math.Calculation;

namespace CALREFEN.Toolkit.Calculation
{
    public class XResultProcessingServiceGetDataDispatcher : XResultProcessingServiceDispatcherBase
    {
        public XResultProcessingServiceGetDataDispatcher(XResultProcessingService parent, IXCalculationResultBuffer resultBuffer)
            : base(1, 1000, "GetDataDispatcher")
        {
            Parent = parent;
            ResultBuffer = resultBuffer;
        }

        public XResultProcessingService Parent { get; }

        public IXCalculationResultBuffer ResultBuffer { get; }

        public void OnGetData(string processControllerName, GroupInfoBase groupInfo, ulong cycleIdentifier, List<InputResultDefinition> requiredHistoricInputs, List<InputResultDefinition> requiredDatabaseImportInputs)
        {
            Dispatch(new XResultProcessingServiceGetDataGetDataDispatcherItem(this, processControllerName, groupInfo, cycleIdentifier, requiredHistoricInputs, requiredDatabaseImportInputs));
        }

        internal void GetData(XResultProcessingServiceGetDataGetDataDispatcherItem item)
        {
            // Historic results are fetched before the cycle lookup, so the buffer is read even
            // when the cycle data has gone.
            var inputResultValues = ResultBuffer.GetHistoricResults(item.ProcessControllerName, item.GroupInfo, item.RequiredHistoricInputs);
            var cycleData = Parent.TryGetProcessControllerData(item.ProcessControllerName)?.TryGetCycleData(item.CycleIdentifier);
            if (cycleData == null)
            {
                return;
            }
            var baseResult = cycleData.BaseResult;
            // Without a base result no database-import calculation can run. Only historic values
            // are handed on, and the import list is null rather than empty.
            if (baseResult == null)
            {
                cycleData.HandleHistoricResults(inputResultValues, null);
                return;
            }

            var requiredDatabaseImportInputs = item.RequiredDatabaseImportInputs;
            // The capacity is only a size hint; the list can end with more or fewer results than
            // there are required inputs.
            var databaseImportResultsCalculated = new List<IResult>(requiredDatabaseImportInputs.Count);
            foreach (var calc in cycleData.DatabaseImportCalculations)
            {
                foreach (var result in calc.Calculate(baseResult))
                {
                    // EvaluationData is cleared before Evaluate and restored only if Evaluate left
                    // it null. So an accepted result keeps either the new data or its old data.
                    var evaluationData = result.EvaluationData;
                    result.EvaluationData = null;
                    // Results that fail evaluation are discarded and feed no input.
                    if (cycleData.ProcessControllerData.EvaluationService.Evaluate(result))
                    {
                        if (result.EvaluationData == null)
                        {
                            result.EvaluationData = evaluationData;
                        }
                        databaseImportResultsCalculated.Add(result);
                        // One result can satisfy several required inputs that share its result ID.
                        // Inputs carrying the fixed label string are skipped.
                        foreach (var input in requiredDatabaseImportInputs)
                        {
                            if (((ResultDefinitionBase)input).Output.ResultID == result.Info.ResultID &&
                                input.ResultLabel != "FakeInputResultDefinition_51C9B3A2-EFBC-43A0-8C8A-A664BC0FB4D0")
                            {
                                inputResultValues.Add(input, result);
                            }
                        }
                    }
                }
            }

            cycleData.HandleHistoricResults(inputResultValues, databaseImportResultsCalculated);
        }
    }

    public class XResultProcessingServiceGetDataGetDataDispatcherItem : IXResultProcessingServiceDispatcherItem
    {
        public XResultProcessingServiceGetDataGetDataDispatcherItem(XResultProcessingServiceGetDataDispatcher parent, string processControllerName, GroupInfoBase groupInfo, ulong cycleIdentifier, List<InputResultDefinition> requiredHistoricInputs, List<InputResultDefinition> requiredDatabaseImportInputs)
        {
            ProcessControllerName = processControllerName;
            GroupInfo = groupInfo;
            CycleIdentifier = cycleIdentifier;
            RequiredHistoricInputs = requiredHistoricInputs;
            RequiredDatabaseImportInputs = requiredDatabaseImportInputs;
            Parent = parent;
        }

        /// <summary>
        /// Every request shares priority 0, so requests run strictly in arrival order.
        /// </summary>
        public int Priority => 0;

        public XResultProcessingServiceGetDataDispatcher Parent { get; }

        public string ProcessControllerName { get; }

        public GroupInfoBase GroupInfo { get; }

        public ulong CycleIdentifier { get; }

        public List<InputResultDefinition> RequiredHistoricInputs { get; }

        public List<InputResultDefinition> RequiredDatabaseImportInputs { get; }

        public string Name => $"GetData: {ProcessControllerName}, {CycleIdentifier}";

        /// <summary>
        /// Runs on the dispatcher thread; all the work is in the parent's GetData.
        /// </summary>
        public void Run()
        {
            Parent.GetData(this);
        }
    }
}
