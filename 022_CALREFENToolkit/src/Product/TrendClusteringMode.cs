/*
 * Ways to cluster trend data: by plate, by count, by time, by length, by capture time or by a
 * counterpart result value. Plate is 0 and the default.
 */
using System.ComponentModel;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Product
{
    public enum TrendClusteringMode
    {
        [Description("TrendClusteringMode_Plate")]
        [Help("TrendClusteringMode_Plate_Help")]
        Plate,
        [Description("TrendClusteringMode_Count")]
        [Help("TrendClusteringMode_Count_Help")]
        Count,
        // The preview names clustering by an explicit cluster count so.
        [Description("TrendClusteringMode_Count")]
        [Help("TrendClusteringMode_Count_Help")]
        Explicit = Count,
        /// <summary>
        /// Time is 2, one more than the preceding alias Explicit, which equals Count, 1. Then
        /// Length is 3, CaptureTime 4 and CounterpartResultValue 5.
        /// </summary>
        [Description("TrendClusteringMode_Time")]
        [Help("TrendClusteringMode_Time_Help")]
        Time,
        [Description("TrendClusteringMode_Length")]
        [Help("TrendClusteringMode_Length_Help")]
        Length,
        [Description("TrendClusteringMode_CaptureTime")]
        CaptureTime,
        [Description("TrendClusteringMode_CounterpartResultValue")]
        CounterpartResultValue,
    }
}
