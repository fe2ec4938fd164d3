/*
 * X-axis choices for a clustered trend chart; Time has value 0, so it is the default.
 */
namespace CALREFEN.UI.WPF.ViewModels.Result
{
    public enum SCClusteredTrendChartXAxisType
    {
        Time,
        Name,
        Position
    }
}
