using System.ComponentModel;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// Default is the value 0; every member carries a Help resource key.
    /// </summary>
    public enum TrendDurationMode
    {
        [Description("TrendDurationMode_Default")]
        [Help("TrendDurationMode_Default_Help")]
        Default,
        [Description("TrendDurationMode_Count")]
        [Help("TrendDurationMode_Count_Help")]
        Count,
        [Description("TrendDurationMode_Time")]
        [Help("TrendDurationMode_Time_Help")]
        Time,
        [Description("TrendDurationMode_PlateCount")]
        [Help("TrendDurationMode_PlateCount_Help")]
        PlateCount,
        /// <summary>From the first element to the newest: no fixed span.</summary>
        AutomaticLength,

        // The trend charts name the count modes by these names.
        LoadCount = Count,
        FixedLength = Count,
        Fixed = Count,
        LoadCountPerGraph = PlateCount,
        FixedPlates = PlateCount,
    }
}
