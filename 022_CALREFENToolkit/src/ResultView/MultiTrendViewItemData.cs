/*
 * Bundles several trend results for one view with a flag telling whether the set is complete. It
 * also holds an optional forced time range, which is null when the constructor is given none.
 */
namespace CALREFEN.Toolkit.ResultView
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using CALREFEN.Math;
    using CALREFEN.Math.Calculation;

    [DataContract]
    public class MultiTrendViewItemData
    {
        [DataMember]
        public List<ITrendResult> Results { get; set; }

        [DataMember]
        public bool IsComplete { get; set; }

        [DataMember]
        public DateTimeRange? ForcedTimeRange { get; set; }

        public MultiTrendViewItemData(List<ITrendResult> results, bool isComplete, DateTimeRange? forcedTimeRange = null)
        {
            this.Results = results;
            this.IsComplete = isComplete;
            this.ForcedTimeRange = forcedTimeRange;
        }
    }
}
