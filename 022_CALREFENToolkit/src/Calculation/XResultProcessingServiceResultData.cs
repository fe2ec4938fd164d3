/*
 * Per-cycle state of one result graph node: its result, the calculations linked to it, and flags
 * for output.
 */
namespace CALREFEN.Toolkit.Calculation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CALREFEN.Math.Calculation;
    using CALREFEN.Toolkit.Model;

    internal class XResultProcessingServiceResultData
    {
        public XResultProcessingServiceResultData(ResultGraphNode node)
        {
            Node = node;
            Calculations = new List<XResultProcessingServiceCalculationData>();
        }

        public XResultProcessingServiceResultData(XResultProcessingServiceResultData template, Dictionary<XResultProcessingServiceCalculationData, XResultProcessingServiceCalculationData> calculationMap)
        {
            Node = template.Node;
            // Maps each template calculation to its counterpart in the new cycle; a calculation
            // missing from calculationMap throws KeyNotFoundException.
            Calculations = template.Calculations.Select(x => calculationMap[x]).ToList();
        }

        public override string ToString()
        {
            return $"{Node}, Result = {Result}, SentToOutput = {SentToOutput}, Obsolete = {Obsolete}, WaitingForOutput = {WaitingForOutput}";
        }

        public ResultGraphNode Node { get; }

        public IResult Result { get; set; }

        public List<XResultProcessingServiceCalculationData> Calculations { get; set; }

        public bool SentToOutput { get; set; }

        public bool Obsolete { get; set; }

        /// <summary>
        /// True when not yet sent and there is something to send; e.g. Obsolete with Result null
        /// still waits, while SentToOutput true never does.
        /// </summary>
        public bool WaitingForOutput => !SentToOutput && (Obsolete || Result != null);
    }
}
