/*
 * Shows a clustered trend chart for one selected numeric result, fetching either the newest live
 * clusters or a historical set and pushing them into a chart view model. OnOptionChanged copies
 * the settings onto the chart and chooses which selection events the historical request waits for.
 * The Do* overrides fill the shared _data field, and DoUpdateDisplay hands that field to the chart
 * together with a computed title. The auto-scale toggle from the base class switches the chart's Y
 * scale between the configured scale and the default one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Babel;
using CALREFEN.Math;
using CALREFEN.Math.Calculation;
using CALREFEN.Platform.Windows.Toolkit.Product;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Product;
using CALREFEN.Toolkit.Product.Theming;
using CALREFEN.Toolkit.ResultView;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Theming;
using CALREFEN.UI.WPF.ViewModels.Result;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    public class ResultViewItemClusteredTrendViewModel : ResultViewItemDataSourcedChartViewModelBase
    {
        /// <summary>
        /// Latest fetched cluster data; it is null after DoClear or when no result is selected, and
        /// then UpdateValue passes null to the chart.
        /// </summary>
        private ClusteredTrendViewItemData _data;

        public ResultViewItemClusteredTrendViewModel(ResultViewItemViewModel item) : base(item)
        {
            // Theme entries come from the settings type; in-process only the first two entries are
            // taken, otherwise Take(int.MaxValue) keeps all of them.
            Chart = new SCClusteredTrendChartViewModel
            {
                Theme = ThemeManager2.CreateIndividualTheme(nameof(ResultViewItemClusteredTrendViewModel), ViewItemSettingReflector.GetThemeEntries(typeof(ClusteredTrendViewItemSettings)).Take(UserInterface.IsInProcess ? 2 : int.MaxValue)),
                ContextPopup = ContextCommands
            };

            // Live data needs a single selected numeric result; historical data may also react to
            // the product selection, which DoGetHistoricalData reads from selection.Products.
            RequiredLiveSelection = new[] { ResultViewsEventType.SingleSelectedDoubleResultChanged };
            OptionalHistoricalSelection = new[] { ResultViewsEventType.SelectedProductsChanged };
        }

        /// <summary>
        /// True only when the settings are the clustered trend type and their Y scale exists and is
        /// not Fixed; a null YAxisScale fails the property pattern, so the menu entry is not
        /// offered.
        /// </summary>
        public override bool CanApplyAutoScaleOverride => Model?.Settings is ClusteredTrendViewItemSettings { YAxisScale.AxisScaleMode: not AxisScaleMode.Fixed };

        protected override void ToggleAutoScaleOverride()
        {
            // The flag is flipped first so the scale choice below reads the new state.
            base.ToggleAutoScaleOverride();

            if (Model?.Settings is not ClusteredTrendViewItemSettings settings)
            {
                return;
            }

            // With the override on, or with no configured scale, the chart falls back to
            // AxisScale.Default; OnOptionChanged applies the same rule, so both paths give the
            // same scale.
            Chart.YAxisScale = !IsAutoScaleOverrideApplied && settings.YAxisScale != null ? settings.YAxisScale : AxisScale.Default;
        }

        public SCClusteredTrendChartViewModel Chart { get; }

        protected override void DoClear()
        {
            _data = null;
            // Redrawing right after clearing hands null data to the chart instead of the previous
            // clusters.
            DoUpdateDisplay();
        }

        protected override void DoGetLiveData(IViewItemLiveDataSource dataSource, ViewItemSetting model, ResultViewUserSelectionState selection)
        {
            ClusteredTrendViewItemSettings settings = (ClusteredTrendViewItemSettings)model.Settings;
            ResultDescription resultDescription = EffectiveResultDescription;
            TrendClustering clustering = settings.Clustering;
            int clusterCount = settings.ClusterCount;
            ClusteredTrendDataPointKind mainData = settings.MainDataPointKind;
            IClusteredTrendViewItemLiveDataSource ds = (IClusteredTrendViewItemLiveDataSource)dataSource;

            // Without an effective result nothing is requested and _data becomes null.
            _data = resultDescription != null ? ds.GetNewestClusteredTrendViewItemData(InstanceId, resultDescription.ResultID, clustering, mainData, clusterCount) : null;
        }

        protected override void DoGetHistoricalData(object dataSource, Guid requestId, ViewItemSetting model, ResultViewUserSelectionState selection)
        {
            ClusteredTrendViewItemSettings settings = (ClusteredTrendViewItemSettings)model.Settings;
            // Stays null when no products are selected and is passed on as null.
            List<string> productNames = selection.Products?.Select(x => x.Name).ToList();
            ResultDescription result = EffectiveResultDescription;
            TrendClustering clustering = settings.Clustering;
            ClusteredTrendDataPointKind mainData = settings.MainDataPointKind;
            IClusteredTrendViewItemDataSource ds = (IClusteredTrendViewItemDataSource)dataSource;

            // Only these two sync modes are handled; any other mode leaves _data as it was.
            switch (settings.TimeAxisSyncMode)
            {
                case TimeAxisSyncMode.None:
                    {
                        // With no cursor time, default(DateTime) is sent.
                        DateTime time = selection.CursorTime ?? default;
                        int clusterCount = settings.ClusterCount;

                        // The lambda runs inside RequestHistoricalDataCancellable, which receives
                        // _data by ref to store its result; it returns null when there is neither
                        // a result nor a preview source.
                        RequestHistoricalDataCancellable(ref _data, () =>
                        {
                            if (result == null && !HasPreviewDataSource)
                            {
                                return null;
                            }
                            // A preview source can be queried with Guid.Empty when no result is
                            // selected.
                            return ds.GetClusteredTrendViewItemData(requestId, result?.ResultID ?? Guid.Empty, time, clustering, mainData, productNames, clusterCount);
                        });
                        break;
                    }
                case TimeAxisSyncMode.ToVisibleRange:
                    {
                        // With no visible range, default(DateTimeRange) is sent.
                        DateTimeRange timeRange = selection.VisibleTimeRange ?? default;

                        RequestHistoricalDataCancellable(ref _data, () =>
                        {
                            if (result == null && !HasPreviewDataSource)
                            {
                                return null;
                            }
                            // The range query passes a fixed count of 10000 instead of
                            // settings.ClusterCount, which fits UpdateOptionVisibility hiding
                            // ClusterCount in this mode.
                            return ds.GetClusteredTrendViewItemData(requestId, result?.ResultID ?? Guid.Empty, timeRange, clustering, mainData, productNames, 10000);
                        });
                        break;
                    }
            }
        }

        protected override void DoUpdateDisplay()
        {
            UpdateValue(_data);
        }

        /// <summary>
        /// Result exposes the raw cluster data; SetValue ignores its argument and always returns
        /// true.
        /// </summary>
        public override object Result => _data;
        protected override bool SetValue(object value) => true;

        public override Theme3Base Theme => Chart.Theme;

        private void UpdateValue(ClusteredTrendViewItemData result)
        {
            // Without a model there are no settings for the title, so the chart is left as it is.
            if (Model == null)
            {
                return;
            }

            // A null result passes null for both the clusters and the forced count.
            Chart.SetTrend(result?.Clusters, result?.ForcedCount);

            ClusteredTrendViewItemSettings settings = Model.Settings as ClusteredTrendViewItemSettings;

            // settings is null when the model holds another settings type; without a title
            // generator the title text is set to null.
            Chart.Title.Text = TitleGenerator?.ComputeSingleResultTitle(this, settings?.Title, result?.Info);
        }

        protected override void UpdateOptionVisibility(ViewItemSettingBase settings, IProperty option)
        {
            ClusteredTrendViewItemSettings s = (ClusteredTrendViewItemSettings)settings;

            // Options are matched by name first, then by category; an option matching both keeps
            // the category result.
            switch (option.Name)
            {
                case "ShowPoints":
                case "GraphStyle":
                    // Point and style options only matter while main data is drawn.
                    option.IsVisible = s.MainDataPointKind != ClusteredTrendDataPointKind.None;
                    break;
                case nameof(s.ClusterCount):
                    // ClusterCount is used only by the cursor-time query, so it is hidden in
                    // ToVisibleRange mode.
                    option.IsVisible = s.TimeAxisSyncMode == TimeAxisSyncMode.None;
                    break;
                case "ClusteredTrend.TitleFontSize":
                case "ClusteredTrend.TitleColor":
                case "ClusteredTrend.TitleBackgroundColor":
                    // Title styling shows only when a title object exists and its mode is not
                    // None.
                    option.IsVisible = s.Title is { ChartTitleMode: not ChartTitleMode.None };
                    break;
            }

            switch (option.Category)
            {
                case "ThemeEntryCategory_Points":
                    // Point styling needs main data drawn and its points switched on.
                    option.IsVisible = s.MainDataPointKind != ClusteredTrendDataPointKind.None && s.ShowMainDataPoints;
                    break;
                case "ThemeEntryCategory_MinimumLine":
                    option.IsVisible = s.ShowMinimumLine;
                    break;
                case "ThemeEntryCategory_MaximumLine":
                    option.IsVisible = s.ShowMaximumLine;
                    break;
                case "ThemeEntryCategory_MedianLine":
                    option.IsVisible = s.ShowMedianLine;
                    break;
                case "ThemeEntryCategory_AverageLine":
                    option.IsVisible = s.ShowAverageLine;
                    break;
                case "ThemeEntryCategory_SigmaBand":
                    option.IsVisible = s.SigmaDisplay.DisplayMode != TrendSigmaDisplayMode.None;
                    break;
                case "ThemeEntryCategory_TrendLine":
                    // Each trend-style category shows only for the chosen graph style, e.g. a
                    // Column style shows ThemeEntryCategory_TrendColumn and hides the Line,
                    // Impulse and Band categories.
                    option.IsVisible = s.MainDataPointKind != ClusteredTrendDataPointKind.None && s.MainDataPointGraphStyle.TrendGraphStyleKind == TrendGraphStyleKind.Line;
                    break;
                case "ThemeEntryCategory_TrendColumn":
                    option.IsVisible = s.MainDataPointKind != ClusteredTrendDataPointKind.None && s.MainDataPointGraphStyle.TrendGraphStyleKind == TrendGraphStyleKind.Column;
                    break;
                case "ThemeEntryCategory_TrendImpulse":
                    option.IsVisible = s.MainDataPointKind != ClusteredTrendDataPointKind.None && s.MainDataPointGraphStyle.TrendGraphStyleKind == TrendGraphStyleKind.Impulse;
                    break;
                case "ThemeEntryCategory_TrendBand":
                    option.IsVisible = s.MainDataPointKind != ClusteredTrendDataPointKind.None && s.MainDataPointGraphStyle.TrendGraphStyleKind == TrendGraphStyleKind.Band;
                    break;
            }
        }

        protected override void OnOptionChanged(ViewItemSettingBase settings, ViewItemOptionOnChange onChange, string propertyName = null)
        {
            ClusteredTrendViewItemSettings s = (ClusteredTrendViewItemSettings)Model.Settings;
            // Maps the clustering mode to the chart's X axis type as a raw number: CaptureTime
            // gives 2, CounterpartResultValue gives 1, any other mode or no clustering gives 0.
            Chart.XAxisType = (SCClusteredTrendChartXAxisType)(s.Clustering != null
                ? s.Clustering.TrendClusteringMode == TrendClusteringMode.CaptureTime
                    ? 2
                    : s.Clustering.TrendClusteringMode == TrendClusteringMode.CounterpartResultValue ? 1 : 0
                : 0);
            Chart.ShowMinimumLine = s.ShowMinimumLine;
            Chart.ShowMaximumLine = s.ShowMaximumLine;
            Chart.ShowAverageLine = s.ShowAverageLine;
            Chart.ShowMedianLine = s.ShowMedianLine;
            Chart.ShowMainData = s.MainDataPointKind != ClusteredTrendDataPointKind.None;
            // A missing graph style is replaced with a new TrendGraphStyle, so the chart does not
            // receive null here.
            Chart.MainDataGraphStyle = s.MainDataPointGraphStyle ?? new TrendGraphStyle();
            Chart.ClusterCount = s.ClusterCount;
            Chart.ShowMainDataPoints = s.ShowMainDataPoints;
            Chart.YAxisScale = !IsAutoScaleOverrideApplied && s.YAxisScale != null ? s.YAxisScale : AxisScale.Default;
            // e.g. Decimals 3 yields the format string N3, built culture-invariant.
            Chart.YAxisNumberFormat = FormattableString.Invariant($"N{s.Decimals}");
            // A missing sigma setting is replaced with a new TrendSigmaDisplay.
            Chart.SigmaDisplay = s.SigmaDisplay ?? new TrendSigmaDisplay();
            // Limits come from the result graph entry's evaluation description and stay null
            // unless it is numerical.
            Chart.DefaultLimits = ResultGraph?[EffectiveResultDescription?.ResultID ?? Guid.Empty]?.EvaluationDescription as NumericalEvaluationDescription;
            Chart.Theme.LoadLocalValuesFromSerializedDictionary(s.ThemeOverrides, true);
            // The historical request waits for the cursor time or the visible range, matching the
            // query DoGetHistoricalData runs for that mode; any other mode keeps the previous
            // requirement.
            switch (s.TimeAxisSyncMode)
            {
                case TimeAxisSyncMode.None:
                    RequiredHistoricalSelection = new[] { ResultViewsEventType.CursorTimeChanged, ResultViewsEventType.SingleSelectedDoubleResultChanged };
                    break;
                case TimeAxisSyncMode.ToVisibleRange:
                    RequiredHistoricalSelection = new[] { ResultViewsEventType.VisibleTimeRangeChanged, ResultViewsEventType.SingleSelectedDoubleResultChanged };
                    break;
            }

            base.OnOptionChanged(settings, onChange, propertyName);
        }
    }
}
