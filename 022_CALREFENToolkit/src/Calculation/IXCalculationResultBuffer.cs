/*
 * Receives evaluated results and answers lookups of historic inputs for a process controller and
 * group, keyed by input definition.
 */
namespace CALREFEN.Toolkit.Calculation
{
    using System.Collections.Generic;

    using CALREFEN.Math.Calculation;

    public interface IXCalculationResultBuffer
    {
        void OnEvaluatedResultsAvailable(IList<IResult> results);

        Dictionary<InputResultDefinition, IResult> GetHistoricResults(string processControllerName, GroupInfoBase groupInfo, List<InputResultDefinition> requiredHistoricInputs);
    }
}
