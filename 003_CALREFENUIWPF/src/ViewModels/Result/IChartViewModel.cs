/*
 * Contract for a chart view model. It holds a settable observable graph collection, a localized
 * title, information text and axis labels, a title color and a legend toggle. Each axis has
 * inversion, automatic or fixed range limits and a sampling mode. Only the X axis also has
 * date-time and label-format settings. A comma-separated text export is included.
 */
using CALREFEN.Babel;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    public interface IChartViewModel
    {
        ObservableCollection<GraphViewModel> Graphs { get; set; }
        LazyLocalizationString Title { get; set; }
        Color TitleColor { get; set; }
        LazyLocalizationString InformationLabel { get; set; }
        bool ShowLegend { get; set; }
        LazyLocalizationString XLabel { get; set; }
        /// <summary>
        /// XLabelFormat and IsXDateTime exist only for X; the Y axis has no matching members.
        /// </summary>
        string XLabelFormat { get; set; }
        bool XInverse { get; set; }
        bool IsXDateTime { get; set; }
        bool XAutoRange { get; set; }
        double XMin { get; set; }
        double XMax { get; set; }
        LazyLocalizationString YLabel { get; set; }
        bool YInverse { get; set; }
        bool YAutoRange { get; set; }
        double YMin { get; set; }
        double YMax { get; set; }
        /// <summary>
        /// Both axes use ChartAxisSamplingMode, so each axis can be set separately.
        /// </summary>
        ChartAxisSamplingMode XAxisSamplingMode { get; set; }
        ChartAxisSamplingMode YAxisSamplingMode { get; set; }

        string ToCommaSeparatedValues();
    }
}
