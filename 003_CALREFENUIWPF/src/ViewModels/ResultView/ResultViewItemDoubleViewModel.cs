/*
 * Holds one selected numeric result and shows it either as a value box or as a trend chart,
 * switching between the two with ShowTrend. Data comes in two ways. The live and historical fetch
 * methods store data in _doubleData or _trendData, and DoUpdateDisplay pushes it into the active
 * display. Results can also be set directly through DoubleResult, TrendResult or SetValue. Both
 * paths end in the two UpdateValue overloads, which fill the display view models and point Value
 * at the active one. RegisterView registers a view with the buffer for the model's result type,
 * and OnOptionChanged copies the settings into both displays and sets which selection events the
 * item needs.
 */
namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CALREFEN.Common;
    using CALREFEN.Common.Extensions;
    using CALREFEN.Math;
    using CALREFEN.Math.Calculation;
    using CALREFEN.Toolkit;
    using CALREFEN.Toolkit.Product;
    using CALREFEN.Toolkit.ResultView;
    using CALREFEN.UI.WPF.ViewModels.Controls;
    using CALREFEN.UI.WPF.ViewModels.Result;

    /// <summary>
    /// This type reads single result data and displays it as a numeric box or as a trend chart.
    /// </summary>
    public class ResultViewItemDoubleViewModel : ResultViewItemDataSourcedChartViewModelBase
    {
        /// <summary>
        /// The latest double and trend results are cached separately, so toggling ShowTrend or
        /// changing options can redraw the newly active display without fetching again.
        /// </summary>
        private IDoubleResult _doubleResult;
        private ITrendResult _trendResult;
        /// <summary>
        /// Chooses the active display; every method here branches on it to pick the value or trend
        /// path.
        /// </summary>
        private bool _showTrend;

        /// <summary>
        /// Holds whichever of _doubleValue or _trendValue is currently shown; it is only set by the
        /// UpdateValue overloads when their display is the active one.
        /// </summary>
        private object _value;
        /// <summary>
        /// Both display view models are created once in the constructor and kept for the item's
        /// lifetime; only their contents and settings change.
        /// </summary>
        private readonly ValueBoxViewModel _doubleValue;
        private readonly AdtTrendChartViewModel _trendValue;

        /// <summary>
        /// Data fetched by DoGetLiveData or DoGetHistoricalData that DoUpdateDisplay has not yet
        /// applied.
        /// </summary>
        private DoubleViewItemData _doubleData;
        private TrendViewItemData _trendData;
        /// <summary>
        /// Tells the live trend query whether to fetch a complete trend (true) or only newer
        /// points; DoClear sets it to true and a successful live fetch clears it.
        /// </summary>
        private bool _getComplete;

        /// <summary>
        /// Gets the current result: the trend result when the trend is shown, otherwise the double result.
        /// </summary>
        public override object Result
        {
            // The cast gives both branches of the conditional the common type IResult.
            get => this.ShowTrend ? (IResult)this.TrendResult : this.DoubleResult;
        }

        /// <summary>
        /// Gets the visual theme of the currently displayed view item.
        /// </summary>
        public override Toolkit.Product.Theming.Theme3Base Theme
        {
            get => this.ShowTrend ? this._trendValue.Theme : this._doubleValue.Theme;
        }

        /// <inheritdoc cref="ResultViewItemViewModelBase.ThemeOverridesPropertyName" />
        public override string ThemeOverridesPropertyName
        {
            // These names match the DoubleViewItemSettings properties whose serialized overrides
            // OnOptionChanged loads into the matching display theme.
            get => this.ShowTrend ? "TrendThemeOverrides" : "ValueThemeOverrides";
        }

        /// <summary>
        /// Gets or sets the view ID for trend.
        /// </summary>
        public Guid TrendID { get; set; }

        /// <summary>
        /// Gets or sets the view ID for double.
        /// </summary>
        public Guid ValueID { get; set; }

        /// <summary>
        /// Gets or sets the double result value to display.
        /// </summary>
        /// <value>The double result value to display.</value>
        public IDoubleResult DoubleResult
        {
            get
            {
                return this._doubleResult;
            }

            set
            {
                // Reference comparison: assigning the same instance again skips the redraw and
                // leaves WaitForClearStartTime untouched.
                if (value == this._doubleResult)
                {
                    return;
                }

                this._doubleResult = value;
                this.UpdateValue(this._doubleResult);
                // A result has arrived, so any pending wait for a clearing query is reset.
                this.WaitForClearStartTime = null;
            }
        }

        /// <summary>
        /// Gets or sets the trend result value to display.
        /// </summary>
        /// <value>The trend result value to display.</value>
        public ITrendResult TrendResult
        {
            get
            {
                return this._trendResult;
            }

            set
            {
                if (value == this._trendResult)
                {
                    return;
                }

                this._trendResult = value;
                // A directly assigned trend is treated as complete, so it replaces the chart
                // contents instead of being appended.
                this.UpdateValue(trendDataIsComplete: true, result: this._trendResult);
                this.WaitForClearStartTime = null;
            }
        }

        /// <inheritdoc cref="ResultViewItemViewModelBase.RegisterView(IViewResultBuffer, Guid)" />
        public override void RegisterView(IViewResultBuffer viewBuffer, Guid productID)
        {
            // Avoid registering multiple times.
            if (!this.ViewID.IsEmpty())
            {
                // Removing the earlier registrations first keeps the buffer from holding stale
                // view IDs for this item.
                this.UnregisterView(viewBuffer);
            }

            // Each registration gets its own clone with ResultType overridden, so the shared Model
            // is never modified.
            var valueViewInfo = this.Model.Clone();
            valueViewInfo.ResultType = ResultViewType.Value;
            // Only the view type matching Model.ResultType is registered; the other ID stays
            // Guid.Empty, and UnregisterView then skips it.
            this.ValueID = this.Model.ResultType == ResultViewType.Value ? viewBuffer.RegisterViewResult(new ViewInfo(valueViewInfo), productID) : Guid.Empty;

            var trendViewInfo = this.Model.Clone();
            trendViewInfo.ResultType = ResultViewType.Trend;
            this.TrendID = this.Model.ResultType == ResultViewType.Trend ? viewBuffer.RegisterViewResult(new ViewInfo(trendViewInfo), productID) : Guid.Empty;

            // ViewID follows the active display, and the ShowTrend setter repeats this selection
            // when the mode changes.
            this.ViewID = this.ShowTrend ? this.TrendID : this.ValueID;
            this.NeedsRegister = false;
        }

        /// <inheritdoc cref="ResultViewItemViewModelBase.UnregisterView(IViewResultBuffer)" />
        public override void UnregisterView(IViewResultBuffer viewBuffer)
        {
            // Detaching happens before the null check, so it still runs when no buffer is passed.
            this.DetachFromLiveDataSource();

            if (viewBuffer == null)
            {
                return;
            }

            // Each ID is unregistered only when set and is then reset, so a second call does
            // nothing to the buffer.
            if (!this.ValueID.IsEmpty())
            {
                viewBuffer.UnregisterViewResult(this.ValueID);
                this.ValueID = Guid.Empty;
            }

            if (!this.TrendID.IsEmpty())
            {
                viewBuffer.UnregisterViewResult(this.TrendID);
                this.TrendID = Guid.Empty;
            }

            this.ViewID = Guid.Empty;
        }

        /// <summary>
        /// Set the view item result value to <paramref name="value"/> if that value is valid,
        /// and clear the value to the default value if <paramref name="value"/> is <c>null</c>
        /// or the default value. If neither condition applies, do nothing.
        /// </summary>
        /// <param name="value">
        /// The new result value to set for this view item.
        /// This can be <c>null</c>, which clears the display value to the default value.
        /// </param>
        /// <returns><c>true</c> iff the view item value changed because of this call.</returns>
        protected override bool SetValue(object value)
        {
            // Each result kind is compared by reference with its cache; an identical instance
            // reports no change.
            if (value is IDoubleResult asDoubleResult)
            {
                if (asDoubleResult == this._doubleResult)
                {
                    return false;
                }

                this._doubleResult = asDoubleResult;
                this.UpdateValue(asDoubleResult);
                return true;
            }

            if (value is ITrendResult asTrendResult)
            {
                if (asTrendResult == this._trendResult)
                {
                    return false;
                }

                this._trendResult = asTrendResult;
                this.UpdateValue(trendDataIsComplete: true, result: asTrendResult);
                return true;
            }

            // When the value is neither result kind and the view result holds no value, both
            // caches and both displays are cleared: the box shows NaN and the chart is reset to
            // empty.
            if (this.ViewResult?.Value == null)
            {
                this._doubleResult = null;
                this._trendResult = null;
                this.UpdateValue((IDoubleResult)null);
                this.UpdateValue(trendDataIsComplete: true, result: null);

                return true;
            }

            // Otherwise nothing is changed, and the return value only reports whether the passed
            // value was null.
            return value == null;
        }

        /// <summary>
        /// Gets or sets a value indicating whether show trend.
        /// </summary>
        /// <value>The show trend.</value>
        public bool ShowTrend
        {
            get
            {
                return this._showTrend;
            }

            set
            {
                if (value == this._showTrend)
                {
                    return;
                }

                this._showTrend = value;
                this.OnPropertyChanged(nameof(this.ShowTrend));

                // The newly active display is refreshed from the cached result, and UpdateValue
                // then sets Value to it because _showTrend is already updated.
                if (this._showTrend)
                {
                    this.UpdateValue(trendDataIsComplete: true, result: this._trendResult);
                }
                else
                {
                    this.UpdateValue(this._doubleResult);
                }

                // Switches ViewID to the registration of the new mode and resets ResultGroupID to
                // null.
                this.ViewID = this.ShowTrend ? this.TrendID : this.ValueID;
                this.ResultGroupID = null;
            }
        }

        /// <summary>
        /// Gets or sets the view model currently displayed, which is either the value box or the trend chart.
        /// </summary>
        public object Value
        {
            get => this._value;
            set
            {
                // Reference comparison, so change notification is raised only when a different
                // display object is assigned.
                if (value == this._value)
                {
                    return;
                }

                this._value = value;
                this.OnPropertyChanged("Value");
            }
        }

        private void UpdateValue(IDoubleResult result)
        {
            if (this.Model == null)
            {
                return;
            }

            // While a model check marker is visible on the box, updates are skipped, so the marked
            // state stays on screen until the validity is replaced elsewhere.
            if (this._doubleValue.Validity?.ModelCheckResult?.IsVisible ?? false)
            {
                return;
            }

            var settings = this.Model?.Settings as DoubleViewItemSettings;

            // A missing result shows NaN with warning level -2; otherwise the value and the
            // result's Error cast to int are used.
            this._doubleValue.Value = result != null ? result.Value : double.NaN;
            this._doubleValue.WarningLevel = result != null ? (int)result.Error : -2;

            // Fall back to the limits of the result description when the result carries no evaluation data.
            var dataTreeLimits = result?.EvaluationData ?? ResultGraph?[EffectiveResultDescription?.ResultID ?? Guid.Empty]?.EvaluationDescription as NumericalEvaluationDescription;

            // Limits are shown only when a limit source exists, at least one limit is defined in
            // it, and Value_ShowLimits is on; a missing settings object counts as off.
            var useLimits = dataTreeLimits != null && dataTreeLimits.IsAnyLimitDefined && (settings?.Value_ShowLimits ?? false);
            this._doubleValue.ShowLimits = useLimits;

            // Limit values are copied only when a source exists; otherwise the previous values
            // stay on the box, but ShowLimits is already false.
            if (dataTreeLimits != null)
            {
                this._doubleValue.ErrorMaxValue = dataTreeLimits.MaxErrorValue;
                this._doubleValue.ErrorMinValue = dataTreeLimits.MinErrorValue;
                this._doubleValue.WarningMaxValue = dataTreeLimits.MaxWarningValue;
                this._doubleValue.WarningMinValue = dataTreeLimits.MinWarningValue;
                this._doubleValue.NominalValue = dataTreeLimits.NominalValue;
            }

            this._doubleValue.ShowValue = result != null;
            // Validity is rebuilt on every call from the result and the data source if it is an
            // IResultTraceDataSource; when Value_ShowInvalidOrUnsafeMarkers is off its
            // ModelCheckResult is removed, so no marker appears.
            var validity = ResultValidityViewModel.Create((IResult)result, this.DataSource as IResultTraceDataSource);
            if (settings?.Value_ShowInvalidOrUnsafeMarkers == false && validity != null)
            {
                validity.ModelCheckResult = null;
            }

            this._doubleValue.Validity = validity;

            // The box is always updated, but it becomes the displayed Value only in value mode.
            if (!this._showTrend)
            {
                this.Value = this._doubleValue;
            }
        }

        private void UpdateValue(bool trendDataIsComplete, ITrendResult result, DateTimeRange? forcedTimeRange = null)
        {
            if (this.Model == null)
            {
                return;
            }

            // Complete data replaces the chart contents and can force the visible time range;
            // partial data only appends the newer points to what is already drawn.
            if (trendDataIsComplete)
            {
                this._trendValue.SetTrend(result, forcedTimeRange);
            }
            else
            {
                this._trendValue.AppendTrend(result);
            }

            // As with the value box, the chart is updated in both modes but shown only in trend
            // mode.
            if (this._showTrend)
            {
                this.Value = this._trendValue;
            }
        }

        /// <summary>
        /// Gets or sets the earliest time from which to wait for first data of a new query that will clear everything.
        /// </summary>
        /// <value>The wait for clear start time.</value>
        public DateTime? WaitForClearStartTime { get; set; }

        /// <inheritdoc cref="ResultViewItemDoubleViewModel"/>
        public ResultViewItemDoubleViewModel(ResultViewItemViewModel item)
            : base(item)
        {
            // Each display gets its own theme built from the DoubleViewItemSettings theme entries
            // for its prefix; when running in process only the first two entries are used,
            // otherwise all of them.
            this._doubleValue = new ValueBoxViewModel()
            {
                Theme = CALREFEN.UI.WPF.Theming.ThemeManager2.CreateIndividualTheme(
                    "ResultViewItemDoubleViewModel.Value",
                    global::CALREFEN.Platform.Windows.Toolkit.Product.ViewItemSettingReflector.GetThemeEntries(typeof(DoubleViewItemSettings), "DoubleBox", nameof(DoubleViewItemSettings.ValueThemeOverrides), ".", "ThemeEntryLabel_", "ThemeEntryCategory_")
                      .Take(UserInterface.IsInProcess ? 2 : int.MaxValue)),
            };
            this._trendValue = new AdtTrendChartViewModel(false)
            {
                ShowPoints = true,
                Theme = CALREFEN.UI.WPF.Theming.ThemeManager2.CreateIndividualTheme(
                    "ResultViewItemDoubleViewModel.Trend",
                    global::CALREFEN.Platform.Windows.Toolkit.Product.ViewItemSettingReflector.GetThemeEntries(typeof(DoubleViewItemSettings), "TrendChart", nameof(DoubleViewItemSettings.TrendThemeOverrides), ".", "ThemeEntryLabel_", "ThemeEntryCategory_")
                      .Take(UserInterface.IsInProcess ? 2 : int.MaxValue)),
            };
        }

        /// <inheritdoc cref="ResultViewItemViewModelBase.CanApplyAutoScaleOverride"/>
        public override bool CanApplyAutoScaleOverride
        {
            get
            {
                var settings = this.Model?.Settings as DoubleViewItemSettings;
                // The override is offered only in trend mode with a configured Y scale whose mode
                // is not Normal.
                return this.ShowTrend && settings?.Trend_YAxisScale != null && settings.Trend_YAxisScale.AxisScaleMode != AxisScaleMode.Normal;
            }
        }

        /// <inheritdoc cref="ResultViewItemViewModelBase.ToggleAutoScaleOverride"/>
        protected override void ToggleAutoScaleOverride()
        {
            // The base call runs first so IsAutoScaleOverrideApplied already holds the toggled
            // state when the Y scale is chosen below.
            base.ToggleAutoScaleOverride();
            var settings = this.Model?.Settings as DoubleViewItemSettings;
            if (settings == null)
            {
                return;
            }

            // While the override is applied, or when no Y scale is configured, the chart falls
            // back to AxisScale.Default; otherwise the configured scale is used.
            this._trendValue.YAxisScale = !this.IsAutoScaleOverrideApplied && settings.Trend_YAxisScale != null ? settings.Trend_YAxisScale : AxisScale.Default;
        }

        /// <summary>Clears the view item so the previous display is removed.</summary>
        protected override void DoClear()
        {
            // Dropping pending data and setting _getComplete means the next live trend query
            // fetches the full trend again.
            this._doubleData = null;
            this._trendData = null;
            this._getComplete = true;
            // With no pending data, trend mode only invalidates the chart scene, while value mode
            // shows NaN through UpdateValue(null).
            this.DoUpdateDisplay();
        }

        /// <summary>Gets the live data for the display. The data is typically retrieved from the view buffer.</summary>
        /// <param name="dataSource">The data source to use for fetching data.</param>
        /// <param name="model">The model from which the options are taken.</param>
        /// <param name="selection">Optional selection data from a hosting result grid or null.</param>
        protected override void DoGetLiveData(IViewItemLiveDataSource dataSource, ViewItemSetting model, ResultViewUserSelectionState selection)
        {
            // A direct cast: settings of another type throw InvalidCastException.
            var options = (DoubleViewItemSettings)model.Settings;
            var result = this.EffectiveResultDescription;

            if (this.ShowTrend)
            {
                // The data source is cast to the interface for the active mode, so it must
                // implement the trend interface in trend mode and the double interface in value
                // mode.
                var duration = options.Trend_Duration2;
                var filter = options.Trend_Filter ?? new TrendFilter();

                var ds = (ITrendViewItemLiveDataSource)dataSource;
                if (result != null)
                {
                    // Fetches the newest trend for the configured duration and filter, capped at
                    // 100000 points, either complete or incremental as _getComplete says.
                    this._trendData = ds.GetNewestTrendViewItemData(this.InstanceId, result.ResultID, duration, filter, this._getComplete, 100000);
                }
                else
                {
                    this._trendData = null;
                }

                // Once a fetch returns data, _getComplete becomes false and later queries are
                // incremental; a null fetch keeps the current flag. For example, true &= (data
                // returned) gives false, and only DoClear sets it back to true.
                this._getComplete &= this._trendData == null;
            }
            else
            {
                var filter = options.Value_Filter ?? new TrendFilter();

                var ds = (IDoubleViewItemLiveDataSource)dataSource;
                if (result != null)
                {
                    // In value mode, only the newest value that passes Value_Filter is fetched,
                    // with no duration.
                    this._doubleData = ds.GetNewestDoubleViewItemData(this.InstanceId, result.ResultID, filter);
                }
                else
                {
                    this._doubleData = null;
                }
            }
        }

        /// <summary>
        /// Gets the historical display data.
        /// </summary>
        /// <param name="dataSource">The historical data source to use for data retrieval.</param>
        /// <param name="requestId">The unique ID, identifying you request. Save this request ID in order to be able to cancel this request.</param>
        /// <param name="model">The model from which the options are taken.</param>
        /// <param name="selection">Optional object with information about what the user has selected in a hosting UI component.</param>
        protected override void DoGetHistoricalData(object dataSource, Guid requestId, ViewItemSetting model, ResultViewUserSelectionState selection)
        {
            var options = (DoubleViewItemSettings)model.Settings;
            var result = this.EffectiveResultDescription;

            if (this.ShowTrend)
            {
                // Product names from the host selection narrow the trend query; a null product
                // list is passed on as null.
                var productNames = selection.Products?.Select(x => x.Name).ToList();
                var filter = options.Trend_Filter ?? new TrendFilter();

                var ds = (ITrendViewItemDataSource)dataSource;
                // The time axis mode chooses the query window: a cursor time plus duration, or the
                // host grid's visible range. Any other mode starts no request and leaves
                // _trendData unchanged.
                switch (options.Trend_TimeAxisSyncMode)
                {
                    case TimeAxisSyncMode.ScrollBar:
                        {
                            // A missing cursor time becomes the default DateTime.
                            var time = selection.CursorTime ?? default;
                            var duration = options.Trend_Duration2;
                            this.RequestHistoricalDataCancellable(ref this._trendData, () =>
                            {
                                // Without a result description the request returns null, unless a
                                // preview data source exists, which is queried with Guid.Empty.
                                if (result == null && !this.HasPreviewDataSource)
                                {
                                    return null;
                                }

                                return ds.GetTrendViewItemData(requestId, result?.ResultID ?? Guid.Empty, time, duration, filter, productNames, 100000);
                            });
                        }

                        break;
                    case TimeAxisSyncMode.HostGrid:
                        {
                            // A missing visible range becomes the default DateTimeRange.
                            var timeRange = selection.VisibleTimeRange ?? default;
                            this.RequestHistoricalDataCancellable(ref this._trendData, () =>
                            {
                                if (result == null && !this.HasPreviewDataSource)
                                {
                                    return null;
                                }

                                return ds.GetTrendViewItemData(requestId, result?.ResultID ?? Guid.Empty, timeRange, filter, productNames, 100000);
                            });
                        }

                        break;
                }
            }
            else
            {
                var measurementPoint = selection.CurrentMeasurementPoint ?? default;

                var ds = (IDoubleViewItemDataSource)dataSource;
                // A value is fetched for the current measurement point, using index 1 when none is
                // selected; with no result and no preview source the pending data becomes null and
                // the box will show NaN.
                this._doubleData = result != null || this.HasPreviewDataSource ? ds.GetDoubleViewItemData(result?.ResultID ?? Guid.Empty, measurementPoint.RunId, measurementPoint.UnitId, measurementPoint.UnitCreateTime, measurementPoint.Index ?? 1) : null;
            }
        }

        /// <summary>Updates the display using the data fetched last.</summary>
        protected override void DoUpdateDisplay()
        {
            if (this.ShowTrend)
            {
                // Trend data is applied once and then released, so repeated display updates do not
                // append the same points again; with nothing pending the chart is only redrawn.
                if (this._trendData != null)
                {
                    this.UpdateValue(this._trendData.IsComplete, this._trendData.Result, this._trendData.ForcedTimeRange);
                    this._trendData = null;
                }
                else
                {
                    this._trendValue.Scene.Invalidate();
                }
            }
            else
            {
                // Value data is not released, so each display update shows the last fetched value
                // again, or NaN if none was fetched.
                this.UpdateValue(this._doubleData?.Result);
            }
        }

        /// <inheritdoc cref="ResultViewItemViewModelBase.OptionsFilter(IProperty)" />
        protected override bool OptionsFilter(IProperty option)
        {
            // Only options whose names carry the active mode's prefix, Value_ or Trend_, are
            // listed.
            if (!this.ShowTrend)
            {
                return option.Name.StartsWith("Value_");
            }
            else
            {
                return option.Name.StartsWith("Trend_");
            }
        }

        /// <inheritdoc cref="ResultViewItemViewModelBase.UpdateOptionVisibility(ViewItemSettingBase, IProperty)" />
        protected override void UpdateOptionVisibility(ViewItemSettingBase settings, IProperty option)
        {
            var doubleViewItemSettings = (DoubleViewItemSettings)settings;

            // Visibility is set by option name and then by category; when an option matches both
            // switches, the category rule wins because it runs last.
            switch (option.Name)
            {
                case "DoubleBox.TitleFontSize":
                case "DoubleBox.TitleColor":
                case "DoubleBox.TitleBackgroundColor":
                    option.IsVisible = doubleViewItemSettings.Value_Title != null && doubleViewItemSettings.Value_Title.ChartTitleMode != ChartTitleMode.Hide;
                    break;
                case "TrendChart.TitleFontSize":
                case "TrendChart.TitleColor":
                case "TrendChart.TitleBackgroundColor":
                    option.IsVisible = doubleViewItemSettings.Trend_Title != null && doubleViewItemSettings.Trend_Title.ChartTitleMode != ChartTitleMode.Hide;
                    break;
                // The duration applies only to the ScrollBar mode, since HostGrid takes its window
                // from the host's visible range.
                case nameof(DoubleViewItemSettings.Trend_Duration2):
                    option.IsVisible = doubleViewItemSettings.Trend_TimeAxisSyncMode == TimeAxisSyncMode.ScrollBar;
                    break;
                case nameof(DoubleViewItemSettings.Trend_ColorizeResults):
                case nameof(DoubleViewItemSettings.Trend_SharpEdges):
                    // Colorizing and sharp edges are offered only for the Columns and Impulses
                    // graph styles.
                    option.IsVisible = doubleViewItemSettings.Trend_GraphStyle.TrendGraphStyleKind == TrendGraphStyleKind.Columns || doubleViewItemSettings.Trend_GraphStyle.TrendGraphStyleKind == TrendGraphStyleKind.Impulses;
                    break;
                case nameof(DoubleViewItemSettings.Trend_ShowGapsBetweenLoads):
                    option.IsVisible = doubleViewItemSettings.Trend_GraphStyle.TrendGraphStyleKind == TrendGraphStyleKind.ValuesLines || doubleViewItemSettings.Trend_GraphStyle.TrendGraphStyleKind == TrendGraphStyleKind.MinMaxBand;
                    break;
                case nameof(DoubleViewItemSettings.Trend_XAxisPositionDecimals):
                    option.IsVisible = doubleViewItemSettings.Trend_XAxisLabelMode == TrendXAxisLabelMode.Position;
                    break;
                case "DoubleBox.LimitFontSize":
                    option.IsVisible = doubleViewItemSettings.Value_ShowLimits;
                    break;
                case "TrendChart.ErrorPointColor":
                case "TrendChart.NormalPointColor":
                case "TrendChart.UnknownPointColor":
                case "TrendChart.InvalidPointColor":
                case "TrendChart.WarningPointColor":
                    // Point colors are needed when points are shown, or when Columns or Impulses
                    // are colorized by result.
                    option.IsVisible = doubleViewItemSettings.Trend_ShowPoints ||
                        ((doubleViewItemSettings.Trend_GraphStyle.TrendGraphStyleKind == TrendGraphStyleKind.Columns || doubleViewItemSettings.Trend_GraphStyle.TrendGraphStyleKind == TrendGraphStyleKind.Impulses) && doubleViewItemSettings.Trend_ColorizeResults);
                    break;
                case "TrendChart.NormalPointSize":
                case "TrendChart.UnknownPointSize":
                case "TrendChart.InvalidPointSize":
                case "TrendChart.WarningPointSize":
                case "TrendChart.ErrorPointSize":
                    option.IsVisible = doubleViewItemSettings.Trend_ShowPoints;
                    break;
                case "TrendChart.TrendImpulseLineThickness":
                    option.IsVisible = doubleViewItemSettings.Trend_GraphStyle.TrendGraphStyleKind == TrendGraphStyleKind.Impulses;
                    break;
                case "TrendChart.TrendImpulsePositiveColor":
                case "TrendChart.TrendImpulseNegativeColor":
                    option.IsVisible = doubleViewItemSettings.Trend_GraphStyle.TrendGraphStyleKind == TrendGraphStyleKind.Impulses && !doubleViewItemSettings.Trend_ColorizeResults;
                    break;
            }

            // Category rules hide whole theme groups: limits follow Value_ShowLimits, markers
            // follow Trend_ShowInvalidOrUnsafeMarkers, and line, band and column entries follow
            // the graph style.
            switch (option.Category)
            {
                case "ThemeEntryCategory_Limits":
                    option.IsVisible = doubleViewItemSettings.Value_ShowLimits;
                    break;
                case "ThemeEntryCategory_Markers":
                    option.IsVisible = doubleViewItemSettings.Trend_ShowInvalidOrUnsafeMarkers;
                    break;
                case "ThemeEntryCategory_TrendLine":
                    option.IsVisible = doubleViewItemSettings.Trend_GraphStyle.TrendGraphStyleKind == TrendGraphStyleKind.ValuesLines;
                    break;
                case "ThemeEntryCategory_TrendBand":
                    option.IsVisible = doubleViewItemSettings.Trend_GraphStyle.TrendGraphStyleKind == TrendGraphStyleKind.MinMaxBand;
                    break;
                case "ThemeEntryCategory_TrendColumn":
                    option.IsVisible = doubleViewItemSettings.Trend_GraphStyle.TrendGraphStyleKind == TrendGraphStyleKind.Columns && !doubleViewItemSettings.Trend_ColorizeResults;
                    break;
            }
        }

        /// <inheritdoc cref="ResultViewItemViewModelBase.OnOptionChanged(ViewItemSettingBase, ViewItemOptionOnChange, string)" />
        protected override void OnOptionChanged(ViewItemSettingBase settings, ViewItemOptionOnChange onChange, string propertyName = null)
        {
            this.UpdateTitle();
            var doubleViewItemSettings = (DoubleViewItemSettings)this.Model.Settings;

            // Value_Decimals becomes a fixed point format, for example 3 gives "F3".
            this._doubleValue.ValueFormat = "F" + doubleViewItemSettings.Value_Decimals.ToString();
            this._doubleValue.Theme.LoadLocalValuesFromSerializedDictionary(doubleViewItemSettings.ValueThemeOverrides, true);

            // Trend mode needs a selected double result in both live and historical use, plus a
            // cursor time or a visible time range depending on the sync mode; product selection is
            // optional.
            if (this.ShowTrend)
            {
                this.OptionalHistoricalSelection = new[] { ResultViewsEventType.SelectedProductsChanged };
                this.RequiredLiveSelection = new[] { ResultViewsEventType.SingleSelectedDoubleResultChanged };
                switch (doubleViewItemSettings.Trend_TimeAxisSyncMode)
                {
                    case TimeAxisSyncMode.ScrollBar:
                        this.RequiredHistoricalSelection = new[] { ResultViewsEventType.CursorTimeChanged, ResultViewsEventType.SingleSelectedDoubleResultChanged };
                        break;
                    case TimeAxisSyncMode.HostGrid:
                        this.RequiredHistoricalSelection = new[] { ResultViewsEventType.VisibleTimeRangeChanged, ResultViewsEventType.SingleSelectedDoubleResultChanged };
                        break;
                }
            }
            else
            {
                // Value mode needs the selected result and, for historical use, the current
                // measurement point; no optional selection is used.
                this.OptionalHistoricalSelection = null;
                this.RequiredLiveSelection = new[] { ResultViewsEventType.SingleSelectedDoubleResultChanged };
                this.RequiredHistoricalSelection = new[] { ResultViewsEventType.SingleSelectedDoubleResultChanged, ResultViewsEventType.CurrentMeasurementPointChanged };
            }

            this._trendValue.ResultGraph = this.ResultGraph;
            // All effective result IDs form one stacking group for the chart.
            this._trendValue.StackingGroups = new List<List<Guid>> { this.EffectiveResultDescriptions.Select(x => x.ResultID).ToList() };
            this._trendValue.GraphStyle = doubleViewItemSettings.Trend_GraphStyle ?? new TrendGraphStyle();
            this._trendValue.SharpEdges = doubleViewItemSettings.Trend_SharpEdges;
            this._trendValue.ColorizeResults = doubleViewItemSettings.Trend_ColorizeResults;
            this._trendValue.Duration = doubleViewItemSettings.Trend_Duration2 ?? new TrendDuration();
            this._trendValue.XAxisLabelMode = doubleViewItemSettings.Trend_XAxisLabelMode;
            // Both chart number formats are built with invariant culture, for example 2 decimals
            // gives "N2".
            this._trendValue.XAxisPositionNumberFormat = FormattableString.Invariant($"N{doubleViewItemSettings.Trend_XAxisPositionDecimals}");
            this._trendValue.ShowGapsBetweenLoads = doubleViewItemSettings.Trend_ShowGapsBetweenLoads;
            this._trendValue.ShowPoints = doubleViewItemSettings.Trend_ShowPoints;
            this._trendValue.ShowInvalidOrUnsafeMarkers = doubleViewItemSettings.Trend_ShowInvalidOrUnsafeMarkers;
            // Same Y scale rule as ToggleAutoScaleOverride, so the override stays in effect when
            // other options change.
            this._trendValue.YAxisScale = !this.IsAutoScaleOverrideApplied && doubleViewItemSettings.Trend_YAxisScale != null ? doubleViewItemSettings.Trend_YAxisScale : AxisScale.Default;
            this._trendValue.YAxisNumberFormat = FormattableString.Invariant($"N{doubleViewItemSettings.Trend_Decimals}");
            this._trendValue.Theme.LoadLocalValuesFromSerializedDictionary(doubleViewItemSettings.TrendThemeOverrides, true);

            // In process without a preview data source, refresh the display with the current results.
            if (UserInterface.IsInProcess && !this.HasPreviewDataSource)
            {
                // In process without a preview source, the cached result is redrawn at once so
                // option changes show without a new fetch.
                if (this.ShowTrend)
                {
                    this.UpdateValue(true, this._trendResult);
                }
                else
                {
                    this.UpdateValue(this._doubleResult);
                }
            }

            // The base handler runs last, after both displays carry the new settings.
            base.OnOptionChanged(settings, onChange, propertyName);
        }

        /// <summary>Updates the title to display in the view.</summary>
        protected virtual void UpdateTitle()
        {
            var settings = this.Model.Settings as DoubleViewItemSettings;
            // Only the title of the active display is recomputed; the other keeps its previous
            // text until the mode changes and options are applied again.
            if (this.ShowTrend)
            {
                this._trendValue.Title.Text = this.TitleGenerator?.ComputeSingleResultTitle(this, settings?.Trend_Title, this.EffectiveResultDescription);
            }
            else
            {
                this._doubleValue.Title = this.TitleGenerator?.ComputeSingleResultTitle(this, settings?.Value_Title, this.EffectiveResultDescription);
            }
        }
    }
}
