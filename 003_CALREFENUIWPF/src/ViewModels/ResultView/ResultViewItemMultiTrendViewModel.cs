/*
 * Drives a multi-trend chart view model from live or historical trend data for the selected
 * results. Each fetch stores a MultiTrendViewItemData in _data. DoUpdateDisplay then either
 * replaces the chart's trends or appends to them and consumes the batch. Live requests ask for a
 * complete set only until one batch has arrived, and clearing restarts this. OnOptionChanged
 * pushes the settings into the chart and picks the selection events that trigger a historical
 * request, according to the time-axis sync mode that DoGetHistoricalData also switches on.
 * Theme-entry visibility, labels and categories are adjusted to match the current stacking and
 * result selection.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using CALREFEN.UI.WPF.ViewModels.Result;

#endregion

namespace CALREFEN.UI.WPF.ViewModels.ResultView;

/// <summary>
/// Implements the <see cref="ResultViewItemDataSourcedChartViewModelBase"/> specialized for
/// <see cref="Toolkit.Product.ViewItemType.MultiTrend"/>.
/// </summary>
public class ResultViewItemMultiTrendViewModel : ResultViewItemDataSourcedChartViewModelBase
{
/// <inheritdoc/>
public ResultViewItemMultiTrendViewModel(ResultViewItemViewModel item) : base(item)
   {
   // When Toolkit.UserInterface.IsInProcess is true, only the first two reflected theme entries
   // are used; otherwise all of them are used.
   Chart = new AdtTrendChartViewModel(true) { IndividualResultStyles = true, Theme = global::CALREFEN.UI.WPF.Theming.ThemeManager2.CreateIndividualTheme(nameof(ResultViewItemMultiTrendViewModel), global::CALREFEN.Platform.Windows.Toolkit.Product.ViewItemSettingReflector.GetThemeEntries(typeof(Toolkit.Product.MultiTrendViewItemSettings), "MultiTrendChart")
                                                                                                                                   .Take(Toolkit.UserInterface.IsInProcess ? 2 : Int32.MaxValue)) };
   }

Toolkit.ResultView.MultiTrendViewItemData? _data;
Boolean                                    _getComplete;

public override Object? Result => Chart;

public override Toolkit.Product.Theming.Theme3Base Theme => Chart.Theme;

/// <summary>
/// Gets the chart displaying the trends.
/// </summary>
public AdtTrendChartViewModel Chart { get; }

protected override void DoClear()
   {
   _data = null;
   // After a clear, the next live request asks for a complete data set again.
   _getComplete = true;

   DoUpdateDisplay();
   }

/// <summary>
/// Sets the given value (which is a double!) to the display control.
/// </summary>
/// <param name="value"></param>
protected override bool SetValue(object? value)
   {
   return true;
   }

/// <summary>
/// Missing settings or a missing Y-axis scale count as Manual, so the override is offered only for
/// automatic scale modes.
/// </summary>
public override bool CanApplyAutoScaleOverride => ((Model?.Settings as Toolkit.Product.MultiTrendViewItemSettings)?.YAxisScale?.AxisScaleMode ?? Toolkit.Product.AxisScaleMode.Manual) != Toolkit.Product.AxisScaleMode.Manual;

protected override void ToggleAutoScaleOverride()
   {
   base.ToggleAutoScaleOverride();

   var model = Model?.Settings as Toolkit.Product.MultiTrendViewItemSettings;
   if(model == null) return;

   // While the override is applied, or when no scale is configured, the chart falls back to the
   // default scale.
   Chart.YAxisScale = !IsAutoScaleOverrideApplied && model.YAxisScale != null? model.YAxisScale : Toolkit.Product.AxisScale.Default;
   }

protected override void DoGetLiveData(Toolkit.ResultView.IViewItemLiveDataSource dataSource,
                                      Toolkit.Product.ViewItemSetting            model,
                                      ResultViewUserSelectionState               selection)
   {
   var settings = (Toolkit.Product.MultiTrendViewItemSettings)model.Settings;
   var ids = EffectiveResultDescriptions.Select(x => x.ResultID).ToList();
   var duration = settings.Duration;
   var filter = settings.Filter ?? new Toolkit.Product.TrendFilter();

   var ds = (Toolkit.ResultView.IMultiTrendViewItemLiveDataSource)dataSource;
   _data = ds.GetNewestMultiTrendViewItemData(InstanceId, ids, duration, filter, _getComplete, 100000);
   // The flag stays true until a request returns data and then becomes false, so later live
   // requests ask only for new values. For example, the calls return null, then data, then the
   // flag is false for every call after that.
   _getComplete &= _data == null;
   }

protected override void DoGetHistoricalData(Object                          dataSource,
                                            Guid                            requestId,
                                            Toolkit.Product.ViewItemSetting model,
                                            ResultViewUserSelectionState    selection)
   {
   var settings = (Toolkit.Product.MultiTrendViewItemSettings)model.Settings;
   var infos = EffectiveResultDescriptions;
   var ids = infos.Select(x => x.ResultID).ToList();
   var productNames = selection.Products?.Select(x => x.Name).ToList();
   var filter = settings.Filter ?? new Toolkit.Product.TrendFilter();
   var ds = (Toolkit.ResultView.IMultiTrendViewItemDataSource)dataSource;

   // Sync modes not listed here start no request and leave _data unchanged.
   switch(settings.TimeAxisSyncMode)
      {
      case Toolkit.Product.TimeAxisSyncMode.FixedDuration:
         {
         var time = selection.CursorTime.GetValueOrDefault();
         var duration = settings.Duration;

         RequestHistoricalDataCancellable(ref _data,
                                          () => ds.GetMultiTrendViewItemData(requestId, ids, time, duration, filter, productNames, 100000));
         break;
         }

      case Toolkit.Product.TimeAxisSyncMode.SynchronizedToDiagram:
         {
         var timeRange = selection.VisibleTimeRange.GetValueOrDefault();

         RequestHistoricalDataCancellable(ref _data,
                                          () => ds.GetMultiTrendViewItemData(requestId, ids, timeRange, filter, productNames, 100000));
         break;
         }
      }
   }

/// <inheritdoc/>
protected override void DoUpdateDisplay()
   {
   var settings = (Toolkit.Product.MultiTrendViewItemSettings?)Model?.Settings;

   // Store result infos for later use
   Chart.ResultInfos = EffectiveResultDescriptions;
   Chart.ResultGraph = ResultGraph;
   // With results A and B named X and C named Y, grouping by name gives [[A,B],[C]], stacking
   // without grouping gives [[A],[B],[C]], and no stacking gives null.
   Chart.StackingGroups = settings?.StackTrends == true
                             ? settings.GroupByResultName
                                  ? Chart.ResultInfos.GroupBy(x => x.GetResultName()).Select(x => x.Select(y => y.ResultID).ToList()).ToList()
                                  : Chart.ResultInfos.Select(x => new List<Guid> { x.ResultID }).ToList()
                             : null;

   // Update chart
   if(_data != null)
      {
      // A complete batch replaces all trends and may force the time range, while an incremental
      // batch is appended to what is already shown.
      if(_data.IsComplete)
         Chart.SetTrends(_data.Results, _data.ForcedTimeRange);
      else
         Chart.AppendTrends(_data.Results);

      // The batch is dropped after use so that a later display update without new data does not
      // append it a second time.
      _data = null;
      }
   else
      Chart.Scene.Invalidate();
   }

/// <inheritdoc/>
protected override void UpdateOptionVisibility(Toolkit.Product.ViewItemSettingBase settings, Common.IProperty option)
   {
   var model = (Toolkit.Product.MultiTrendViewItemSettings)settings;

   switch(option.Name)
       {
       case "MultiTrendChart.TitleFontSize":
       case "MultiTrendChart.TitleColor":
       // Title styling is hidden when there is no title and when the title is in CalrefenPortal
       // mode.
       case "MultiTrendChart.TitleBackgroundColor": option.IsVisible = model.Title != null && model.Title.ChartTitleMode != Toolkit.Product.ChartTitleMode.CalrefenPortal; break;
       case "MultiTrendChart.LegendFontSize":       option.IsVisible = model.ShowLegend; break;
       case "Duration":                             option.IsVisible = model.TimeAxisSyncMode == Toolkit.Product.TimeAxisSyncMode.FixedDuration; break;
       case "GroupByResultName":                    option.IsVisible = model.StackTrends; break;
       case "XAxisPositionDecimals":                option.IsVisible = model.XAxisLabelMode == Toolkit.Product.TrendXAxisLabelMode.PositionNumber; break;
       }

   // This second switch runs after the name switch, so a category rule overrides a name rule for
   // an option that matches both.
   switch(option.Category)
       {
       case "ThemeEntryCategory_Legend":  option.IsVisible = model.ShowLegend; break;
       case "ThemeEntryCategory_Points":  option.IsVisible = model.ShowPoints; break;
       case "ThemeEntryCategory_Markers": option.IsVisible = model.ShowInvalidOrUnsafeMarkers; break;
       }
   }

protected override bool UpdateOrFilterThemeEntry(Toolkit.Product.Theming.ThemeEntry     entry,
                                                 Toolkit.Product.ViewItemSettingBase settings)
   {
   if(!entry.Name.StartsWith("MultiTrendChart.Result"))
      return true;

   // Hack: Themeentries aren't regenerated when the user changes the results, so we just update the label and category here
   if(IsDynamicResultSelectionEnabled && !EffectiveResultDescriptions.Any())
      {
      var label = entry.Type == typeof(Double) ? "ThemeEntryLabel_Result00LineThickness" : "ThemeEntryLabel_Result00Color";
      // For example, "MultiTrendChart.Result03Color" yields "03", turning
      // "ThemeEntryLabel_Result00Color" into "ThemeEntryLabel_Result03Color".
      entry.DisplayName = label.Replace("00", entry.Name.Substring("MultiTrendChart.Result".Length, 2));
      entry.Category = "ThemeEntryCategory_Results";
      return true;
      }

   // Mutliple selected results, filter out ones we don't want in UI
   var model = (Toolkit.Product.MultiTrendViewItemSettings?)settings;
   var infos = EffectiveResultDescriptions;
   // These groups are built in the same order as the chart's StackingGroups, so the flattened
   // order matches the chart's result order.
   var groups = model?.StackTrends == true
                   ? model.GroupByResultName
                        ? infos.GroupBy(x => x.GetResultName()).Select(x => x.ToList()).ToList()
                        : infos.Select(x => new List<Math.Calculation.ResultDescription> { x }).ToList()
                   : null;
   if(groups == null) return true;

   // Get the result index and result graph node and update UI themeentry accordingly.
   var flattened = groups.SelectMany(x => x).ToList();
   // The two digits after the prefix give the zero-based result index, for example "07" gives 7.
   var index = Int32.Parse(entry.Name.Substring("MultiTrendChart.Result".Length, 2), CultureInfo.InvariantCulture);
   // Entries with an index beyond the number of selected results return false, so they are left
   // out.
   if(flattened.Count <= index) return false;

   // Only results found in the result graph get snapshot labels and a category named after that
   // result; other entries keep their current label.
   var snap = ResultGraph?[flattened[index].ResultID];
   if(snap != null)
      {
      var label = entry.Type == typeof(Double) ? "ThemeEntryLabel_SnapshotLineThickness" : "ThemeEntryLabel_SnapshotColor";
      entry.DisplayName = label;
      entry.Category = snap.GetLocalizableResultNameWithPelbeVelCategory(true).LocalizedValue?.ToString();
      }

   return true;
   }

/// <inheritdoc/>
protected override void OnOptionChanged(Toolkit.Product.ViewItemSettingBase  settings,
                                        Toolkit.Product.ViewItemOptionOnChange onChange,
                                        string? propertyName = null)
   {
   // The settings are read from Model, not from the settings parameter.
   var model = (Toolkit.Product.MultiTrendViewItemSettings)Model!.Settings;

   OptionalHistoricalSelection = new[]{ ResultViewsEventType.SelectedProductsChanged };
   RequiredLiveSelection = new[]{ ResultViewsEventType.SelectedDoubleResultsChanged};

   // Each sync mode needs the selection value that DoGetHistoricalData reads for it: CursorTime
   // for fixed duration and VisibleTimeRange when synchronized to the diagram.
   switch(model.TimeAxisSyncMode)
      {
      case Toolkit.Product.TimeAxisSyncMode.FixedDuration:
         RequiredHistoricalSelection = new[] { ResultViewsEventType.CursorTimeChanged, ResultViewsEventType.SelectedDoubleResultsChanged};
         break;

      case Toolkit.Product.TimeAxisSyncMode.SynchronizedToDiagram:
         RequiredHistoricalSelection = new[] { ResultViewsEventType.VisibleTimeRangeChanged, ResultViewsEventType.SelectedDoubleResultsChanged};
         break;
      }

   Chart.ResultInfos = EffectiveResultDescriptions;
   Chart.ResultGraph = ResultGraph;
   Chart.Title.Text = ComputeTitle(model.Title);
   Chart.Legend.IsVisible = model.ShowLegend;
   Chart.Duration = model.Duration ?? new Toolkit.Product.TrendDuration();
   Chart.XAxisLabelMode = model.XAxisLabelMode;
   // For example, 2 decimals gives "N2". The invariant culture keeps the format string itself free
   // of culture-specific digits.
   Chart.XAxisPositionNumberFormat = FormattableString.Invariant($"N{model.XAxisPositionDecimals}");
   Chart.ShowGapsBetweenLoads = model.ShowGapsBetweenLoads;
   Chart.ShowPoints = model.ShowPoints;
   Chart.ShowInvalidOrUnsafeMarkers = model.ShowInvalidOrUnsafeMarkers;
   // This uses the same rule as ToggleAutoScaleOverride, so re-applying options does not undo an
   // active override.
   Chart.YAxisScale = !IsAutoScaleOverrideApplied && model.YAxisScale != null ? model.YAxisScale : Toolkit.Product.AxisScale.Default;
   Chart.YAxisNumberFormat = FormattableString.Invariant($"N{model.Decimals}");
   Chart.Theme.LoadLocalValuesFromSerializedDictionary(model.ThemeOverrides!, true);
   base.OnOptionChanged(settings, onChange, propertyName);
   }
}
