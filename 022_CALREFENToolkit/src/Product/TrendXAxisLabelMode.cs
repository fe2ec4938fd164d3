using System.ComponentModel;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// Default is the value 0.
    /// </summary>
    public enum TrendXAxisLabelMode
    {
        [Description("TrendXAxisLabelMode_Default")]
        Default,
        [Description("TrendXAxisLabelMode_Time")]
        Time,
        [Description("TrendXAxisLabelMode_LoadId")]
        LoadId,
        [Description("TrendXAxisLabelMode_Position")]
        Position,
        /// <summary>Time stamps in local time.</summary>
        LocalDateTime,

        // The trend charts name the modes by these names.
        UtcDateTime = Time,
        LoadNumber = LoadId,
        Sample = LoadId,
        PositionNumber = Position,
    }
}
