namespace CALREFEN.UI.WPF.ResultView;

using System;
using System.Windows;
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Visuals.Axes;
using Abt.Controls.SciChart.Visuals.TradeChart;
using CALREFEN.UI.WPF.ViewModels.Result;

/// <summary>
/// Labels the clustered trend X axis from the view model's point at each value rather than the raw
/// number. This keeps points that share an X value distinct.
/// </summary>
public class SCClusteredTrendAxisLabelProvider
  : NumericLabelProvider
{
  public override string FormatLabel(IComparable dataValue) {
    // This method attempts to find the correct SCTrendPointInformation
    // when there are multiple points with the same X value.
    // So, in the case of a Time x-axis, for example, this method will
    // still correctly map multi-points with the exact same time stamp
    // to their respective data points.

    FrameworkElement? chartView = ParentAxis as FrameworkElement;
    SCClusteredTrendChartViewModel? viewModel = chartView?.DataContext as SCClusteredTrendChartViewModel;

    // With no view model or no matching point data, the label is blank.
    if( viewModel is null ) {
      return string.Empty;
    }

    SCClusteredTrendPointInformation trendPointInformation = viewModel.GetTrendPointInformationAt(dataValue);

    if( trendPointInformation.Data is null ) {
      return string.Empty;
    }

    switch( viewModel.XAxisType ) {
      case SCClusteredTrendChartXAxisType.Time: {
        DateRange range = viewModel.GetDateRangeFor(ParentAxis.VisibleRange.Min, ParentAxis.VisibleRange.Max);

        if( range.IsDefined == false ) {
          return dataValue.ToString();
        }

        // If the visible span is one day or less, the time of day is shown. For example, 6 hours
        // gives a long time. A span of 3 days gives a short date.
        return range.Max - range.Min <= TimeSpan.FromDays(1) ? trendPointInformation.TimeStamp.ToLongTimeString() : trendPointInformation.TimeStamp.ToShortDateString();
      }

      case SCClusteredTrendChartXAxisType.Name: {
        return trendPointInformation.Data.ClusterName ?? string.Empty;
      }

      case SCClusteredTrendChartXAxisType.Position: {
        // A missing position formats as NaN in the current culture.
        return trendPointInformation.Data.PositionMm.GetValueOrDefault(double.NaN).ToString(System.Globalization.CultureInfo.CurrentCulture);
      }

      default: {
        return string.Empty;
      }
    }
  }

  /// <summary>
  /// Cursor labels are always blank.
  /// </summary>
  public override string FormatCursorLabel(IComparable dataValue) => string.Empty;
}
