/*
 * Contract for a mountain graph. It has the same members as ISciChartLineGraph plus an AreaColor
 * for the filled region.
 */
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    public interface ISciChartMountainGraph
    {
        Color StrokeColor { get; set; }
        double StrokeThickness { get; set; }
        Color AreaColor { get; set; }
        double Opacity { get; set; }
        bool IsVisible { get; set; }
        ObservableCollection<PointViewModel> Points { get; set; }
    }
}
