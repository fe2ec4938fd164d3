/*
 * Data contract holding one trend result for a result view, with its description, a completeness
 * flag and an optional forced time range that stays null unless given.
 */
using System.Runtime.Serialization;
using CALREFEN.Math;
using CALREFEN.Math.Calculation;

namespace CALREFEN.Toolkit.ResultView
{
    [DataContract]
    public class TrendViewItemData
    {
        [DataMember]
        public ITrendResult Result { get; set; }

        [DataMember]
        public bool IsComplete { get; set; }

        [DataMember]
        public ResultDescription Info { get; set; }

        [DataMember]
        public DateTimeRange? ForcedTimeRange { get; set; }

        /// <summary>
        /// Arguments are stored as given, with no null checks.
        /// </summary>
        public TrendViewItemData(ResultDescription info, ITrendResult result, bool isComplete, DateTimeRange? forcedTimeRange = null)
        {
            Info = info;
            Result = result;
            IsComplete = isComplete;
            ForcedTimeRange = forcedTimeRange;
        }
    }
}
