/*
 * Contract for a line graph: stroke color and thickness, opacity, visibility, and an observable
 * collection of points.
 */
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    public interface ISciChartLineGraph
    {
        Color StrokeColor { get; set; }
        double StrokeThickness { get; set; }
        double Opacity { get; set; }
        bool IsVisible { get; set; }
        ObservableCollection<PointViewModel> Points { get; set; }
    }
}
