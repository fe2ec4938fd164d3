/*
 * Shows historical runs and measured units on a time axis and keeps a cursor that snaps to the
 * nearest unit's end time. DoGetHistoricalData asks the data source for the effective time range,
 * the focus time and the selected product names. ProcessData turns the reply into chart series,
 * ranges and unit and run lists, and stores them in the _pd fields. DoUpdateDisplay then copies
 * those fields into the bindable properties. When the cursor moves onto the oldest or newest
 * loaded unit and the data reports more units on that side, it queues a new fetch around that
 * time. A time range chosen in the context menu takes precedence over the settings and reloads the
 * data when it changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Numerics;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Math;
using CALREFEN.Platform.Windows.Toolkit.Product;
using CALREFEN.Toolkit.Product;
using CALREFEN.Toolkit.Product.Theming;
using CALREFEN.Toolkit.ResultView;
using UserInterface = CALREFEN.Toolkit.UserInterface;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.Dialogs;
using CALREFEN.UI.WPF.Localization;
using CALREFEN.UI.WPF.Theming;
using CALREFEN.UI.WPF.ViewModels.Result;
using Colors = System.Windows.Media.Colors;
using DateTime = System.DateTime;
using Math = System.Math;
using TimeSpan = System.TimeSpan;
using ToleranceLevel = CALREFEN.Common.Constants.ToleranceLevel;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    /// <summary>
    /// Acts as parent of the search popup, which reads SearchTimeRange and SelectedProducts from it
    /// and calls OnSearchPopupOk with the entry the user picks.
    /// </summary>
    public class ResultViewItemTimeRangeSelectorViewModel : ResultViewItemDataSourcedResultViewModelBase,
        IResultViewItemTimeRangeSelectorSearchPopupParent
    {
        #region fields

        private List<SCGraphViewModelBase> _graphs;
        private IRange _visibleXRange;
        private IRange _visibleXRangeLimit;
        /// <summary>
        /// _cursorTime is the shown cursor after snapping to a unit end, in local time; _focusTime
        /// is the time last requested from outside before snapping, and it is sent to the data
        /// source on each fetch.
        /// </summary>
        private DateTime? _cursorTime;
        private DateTime? _focusTime = null;

        /// <summary>
        /// Set only while DoUpdateDisplay writes CursorTime, so that writing back pending data
        /// neither replaces _focusTime nor queues another fetch.
        /// </summary>
        private bool _doNotUpdateFocusTime = false;

        private LazyLocalizationString _title;
        private bool _showTitleBar;
        private bool _showSearchButton;
        private bool _showProductFilterButton;
        private bool _showRefreshButton;
        private bool _showTimeRangeButton;
        private SelectorTimeRange _overrideTimeRange;
        private bool _cursorEnabled;

        /// <summary>
        /// The _pd fields hold data prepared by ProcessData until DoUpdateDisplay publishes it; the
        /// range and cursor setters also write them so a later display pass does not undo a user
        /// change. _pdRuns and _pdUnits are read directly by the lookup methods.
        /// </summary>
        private List<TimeRangeSelectorViewItemRunData> _pdRuns;
        private List<TimeRangeSelectorViewItemUnitData> _pdUnits;
        private List<SCGraphViewModelBase> _pdGraphs;
        private IRange _pdVisibleXRange;
        private IRange _pdVisibleXRangeLimit;
        private DateTime? _pdCursorTime;
        private bool _pdHasUnitsBefore;
        private bool _pdHasUnitsAfter;

        /// <summary>
        /// Replaced from the settings in OnOptionChanged; a null title in the settings falls back
        /// to a new ChartTitle.
        /// </summary>
        private ChartTitle _titleModel = new ChartTitle();
        #endregion fields

        #region constructors

        public ResultViewItemTimeRangeSelectorViewModel(
            ResultViewItemViewModel item)
            : base(item)
        {
            // The theme is built from the theme entries of the settings type; when
            // UserInterface.IsInProcess is true only the first entry is taken, otherwise
            // Take(int.MaxValue) keeps them all.
            Theme = ThemeManager2.CreateIndividualTheme(
                nameof(ResultViewItemTimeRangeSelectorViewModel),
                ViewItemSettingReflector
                    .GetThemeEntries(
                        typeof(TimeRangeSelectorViewItemSettings))
                    .Take(UserInterface.IsInProcess ? 1 : int.MaxValue));
            // This default is overwritten in OnOptionChanged from the settings'
            // AutoUpdateBehavior.
            DataPollingEnabledWhenShowingHistoricalData = true;
            OptionalHistoricalSelection = new ResultViewsEventType[] { ResultViewsEventType.SelectedProductsChanged };

            SearchPopup = new ResultViewItemTimeRangeSelectorSearchPopupViewModel(this);
            ProductFilterPopup = new ResultViewItemTimeRangeSelectorProductFilterPopupViewModel(this);
            // The callback rebuilds the menu items each time before the menu opens, so the checked
            // mode always reflects EffectiveTimeRange.
            TimeRangeContextMenu = new ContextCommandsPopupViewModel(TimeRangeContextMenuOnBeforeOpen);
        }

        #endregion constructors

        /// <summary>
        /// Returns the first run in list order whose start is at or before the given time; with
        /// runs ordered newest first this is the latest such run. Returns null when no data is
        /// loaded or no run qualifies.
        /// </summary>
        public TimeRangeSelectorViewItemRunData GetRunAtOrBefore(
            DateTime dateTime)
        {
            dateTime = dateTime.ToUniversalTime();
            return _pdRuns
                ?.FirstOrDefault(x => x.StartTime <= dateTime);
        }

        public TimeRangeSelectorViewItemUnitData GetNearestUnit(
            DateTime dateTime)
        {
            dateTime = dateTime.ToUniversalTime();
            // Starts at the largest tick count so the first unit is always accepted as the current
            // best.
            var minTimeDiff = System.Math.Abs(TimeSpan.MaxValue.Ticks);
            TimeRangeSelectorViewItemUnitData bestUnit = null;
            // Walks units in list order and stops at the first one farther away than the previous
            // one, so the list must be sorted by EndTime. With a sorted list the distance falls
            // and then rises, and the first rise marks the nearest unit. If _pdUnits is null, the
            // loop runs over nothing and the result is null.
            foreach (var unit in _pdUnits ?? Enumerable.Empty<TimeRangeSelectorViewItemUnitData>())
            {
                // Ties do not stop the loop, because the test below is strict, so of two equally
                // distant units the later one in the list wins.
                var timeDiff = System.Math.Abs((unit.EndTime - dateTime).Ticks);
                if (timeDiff > minTimeDiff)
                {
                    return bestUnit;
                }

                bestUnit = unit;
                minTimeDiff = timeDiff;
            }

            // Reached when the distance never rose, so the last unit is the nearest one. For
            // example, with units ending at 10:00, 9:00 and 8:00 and a time of 8:20, the distances
            // are 100, 40 and 20 minutes and 8:00 is returned. With 9:10 the distances are 50, 10
            // and 70 minutes, so the loop stops at 8:00 and returns 9:00. If the list is empty,
            // the result is null.
            return _pdUnits?.LastOrDefault();
        }

        /// <summary>
        /// Null when no run started at or before the time.
        /// </summary>
        public string GetProductAtOrBefore(
            DateTime dateTime)
        {
            return GetRunAtOrBefore(dateTime)?.ProductName;
        }

        #region ViewModel properties

        public List<SCGraphViewModelBase> Graphs
        {
            get => _graphs;
            set
            {
                // Compares by reference, so passing a new list always notifies, even if its
                // contents are equal.
                if (ReferenceEquals(value, _graphs))
                {
                    return;
                }
                _graphs = value;
                OnPropertyChanged(nameof(Graphs));
            }
        }

        public IRange VisibleXRange
        {
            get => _visibleXRange;
            set
            {
                if (Equals(value, _visibleXRange))
                {
                    return;
                }
                // Writing the pending field as well keeps DoUpdateDisplay from later restoring an
                // older range over the user's pan or zoom.
                _visibleXRange = _pdVisibleXRange = value;
                OnPropertyChanged(nameof(VisibleXRange));

                var view = View;
                if (view != null)
                {
                    if (_visibleXRange is null)
                    {
                        view.SetVisibleTimeRange(this, null);
                    }
                    else
                    {
                        // The ticks are read as local time whatever Kind the chart value carries,
                        // then converted to UTC. For example, 12:00 on a UTC+2 machine is sent to
                        // the view as 10:00 UTC. The range must hold DateTime values, or the casts
                        // throw.
                        DateTime min = new DateTime(((DateTime)_visibleXRange.Min).Ticks, DateTimeKind.Local).ToUniversalTime();
                        DateTime max = new DateTime(((DateTime)_visibleXRange.Max).Ticks, DateTimeKind.Local).ToUniversalTime();
                        view.SetVisibleTimeRange(this, new DateTimeRange(min, max));
                    }
                }
            }
        }

        public IRange VisibleXRangeLimit
        {
            get => _visibleXRangeLimit;
            set
            {
                if (Equals(value, _visibleXRangeLimit))
                {
                    return;
                }
                // Keeps the pending limit in step, for the same reason as VisibleXRange.
                _visibleXRangeLimit = _pdVisibleXRangeLimit = value;
                OnPropertyChanged(nameof(VisibleXRangeLimit));
            }
        }

        public DateTime? CursorTime
        {
            get => _cursorTime;
            set
            {
                // An Unspecified value is taken as local time and any other kind is converted to
                // local, so all later comparisons and the stored cursor use local time.
                value = value?.Kind == DateTimeKind.Unspecified
                    ? new DateTime(value.Value.Ticks, DateTimeKind.Local)
                    : value?.ToLocalTime();

                if (!_doNotUpdateFocusTime)
                {
                    // The unsnapped time is kept as the focus; DoGetHistoricalData sends it on the
                    // next fetch and DoUpdateDisplay prefers it over the pending cursor.
                    _focusTime = value;
                    var range = _visibleXRangeLimit;
                    var pdUnits = _pdUnits;
                    if (_focusTime.HasValue && range != null && pdUnits != null && pdUnits.Any())
                    {
                        var focusTimeUtc = _focusTime.Value.ToUniversalTime();
                        var minUtc = ((DateTime)range.Min).ToUniversalTime();
                        var maxUtc = ((DateTime)range.Max).ToUniversalTime();

                        // With units ordered newest first, Last() is the oldest unit, so this is
                        // true when the focus is at or before the oldest loaded unit; the next
                        // line checks the newest unit the same way.
                        bool isWithinFirstUnit = focusTimeUtc <= pdUnits.Last().EndTime;
                        bool isWithinLastUnit = focusTimeUtc >= pdUnits.First().EndTime;

                        if ((isWithinFirstUnit && _pdHasUnitsBefore) ||
                            (isWithinLastUnit && _pdHasUnitsAfter))
                        {
                            // Queues a fetch and a redraw so that data around the new focus time
                            // is loaded. This happens before the equality check below, so it can
                            // run even when the snapped cursor does not move.
                            EnqueueUpdates(
                                UpdateAction.GetData,
                                UpdateAction.UpdateDisplay);
                        }
                    }
                }

                // Snaps the cursor to the nearest unit end. For example, a click at 9:10 with
                // units ending at 9:00 and 10:00 puts the cursor at 9:00. With no units loaded,
                // the value stays as given.
                var bestUnit = value.HasValue ? GetNearestUnit(value.Value) : null;
                if (bestUnit != null)
                {
                    value = bestUnit.EndTime.ToLocalTime();
                }

                // The comparison is made after snapping, so clicks that snap to the same unit
                // raise no change and do not update the view.
                if (Equals(value, _cursorTime))
                {
                    return;
                }
                _pdCursorTime = _cursorTime = value;
                OnPropertyChanged(nameof(CursorTime));

                var view = View;
                if (view != null)
                {
                    // Passes the view the identity of the snapped unit, built from its run id,
                    // load id and creation time, or null when the cursor did not snap.
                    view.SetCursorTime(
                        this,
                        _cursorTime,
                        bestUnit is null
                            ? (GlobalMeasurementPointId?)null
                            : new GlobalMeasurementPointId(
                                bestUnit.RunId,
                                bestUnit.LoadId,
                                bestUnit.CreateTime));

                    // Local cursor time is fine here because GetRunAtOrBefore converts to UTC
                    // itself.
                    var run = _cursorTime.HasValue ? GetRunAtOrBefore(_cursorTime.Value) : null;

                    view.SetSelectedRun(this, run?.RunId);
                }
            }
        }

        public DateTimeRange SearchTimeRange
        {
            // Returns default(DateTimeRange) when no limit is set or it is not a DateRange; the
            // bounds are the local times set by ProcessData.
            get => VisibleXRangeLimit is DateRange r ? new DateTimeRange(r.Min, r.Max) : default;
        }

        public List<SlimProductDescription> SelectedProducts
        {
            // Null when no view is attached.
            get => View?.GetSelectedProducts();
        }

        public void OnSearchPopupOk(TimeRangeSelectorViewItemSearchPopupEntryData selectedEntry)
        {
            // Goes through the CursorTime setter, so the entry's time is snapped, recorded as
            // focus and pushed to the view like any other cursor change.
            CursorTime = selectedEntry.EndTime.ToLocalTime();
        }

        public LazyLocalizationString Title
        {
            get => _title;
            set
            {
                if (value == _title)
                {
                    return;
                }
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        private void UpdateTitle()
        {
            // A mode not handled below leaves Title unchanged.
            switch (_titleModel.ChartTitleMode)
            {
                case ChartTitleMode.Default:
                {
                    var r = VisibleXRangeLimit;
                    // Default mode shows the loaded interval bounds; before any data is loaded, or
                    // after DoClear, the limit is null and a generic text is used.
                    Title = VisibleXRangeLimit != null
                        ? new LocalizableText("ViewItem_TimeRangeSelector_DefaultTitle_MaxRange", r.Min, r.Max)
                        : "ViewItem_TimeRangeSelector_DefaultTitle_Default".ToLocalizableText();
                    break;
                }
                case ChartTitleMode.CustomTitleText:
                {
                    Title = new LazyLocalizationString(_titleModel.CustomTitle);
                    break;
                }
                case ChartTitleMode.NoTitle:
                {
                    Title = null;
                    break;
                }
            }
        }

        public bool ShowTitleBar
        {
            get => _showTitleBar;
            set
            {
                if (value == _showTitleBar)
                {
                    return;
                }
                _showTitleBar = value;
                OnPropertyChanged(nameof(ShowTitleBar));
            }
        }

        public ResultViewItemTimeRangeSelectorSearchPopupViewModel SearchPopup { get; }

        public bool ShowSearchButton
        {
            get => _showSearchButton;
            set
            {
                if (value == _showSearchButton)
                {
                    return;
                }
                _showSearchButton = value;
                OnPropertyChanged(nameof(ShowSearchButton));
            }
        }

        public ResultViewItemTimeRangeSelectorProductFilterPopupViewModel ProductFilterPopup { get; }

        public bool ShowProductFilterButton
        {
            get => _showProductFilterButton;
            set
            {
                if (value == _showProductFilterButton)
                {
                    return;
                }
                _showProductFilterButton = value;
                OnPropertyChanged(nameof(ShowProductFilterButton));
            }
        }

        public bool ShowRefreshButton
        {
            get => _showRefreshButton;
            set
            {
                if (value == _showRefreshButton)
                {
                    return;
                }
                _showRefreshButton = value;
                OnPropertyChanged(nameof(ShowRefreshButton));
            }
        }

        public ContextCommandsPopupViewModel TimeRangeContextMenu { get; }

        /// <summary>
        /// Each menu item is checked when its mode equals the mode of EffectiveTimeRange.
        /// </summary>
        private void TimeRangeContextMenuOnBeforeOpen()
        {
            TimeRangeContextMenu.Clear();

            SelectorTimeRangeMode
                modes = SelectorTimeRangeMode.Today,
                hours = SelectorTimeRangeMode.Last48Hours,
                days = SelectorTimeRangeMode.Last14Days,
                weeks = SelectorTimeRangeMode.Last8Weeks,
                months = SelectorTimeRangeMode.Last12Months,
                years = SelectorTimeRangeMode.Last10Years,
                items = SelectorTimeRangeMode.Last50Items,
                custom = SelectorTimeRangeMode.Custom;

            SelectorTimeRangeMode[] modesArray = new[]
            {
                modes,
                hours,
                days,
                weeks,
                months,
                years,
                items,
                custom
            };

            var stRange = EffectiveTimeRange;

            // The foreach variable is a fresh variable on each pass, so each command's lambda
            // keeps its own mode.
            foreach (var mode in modesArray)
            {
                TimeRangeContextMenu.AddItem(
                    new ContextCommandModel(
                        (LazyLocalizationString)EnumDescriptionReflector.GetDescription(mode, true).ToLocalizableText(),
                        new RelayCommand(() => OnTimeRangeSelected(mode)),
                        null,
                        stRange is { } && stRange.SelectorTimeRangeMode == mode,
                        null,
                        false));
            }

            // Null when no item is checked, for example when no time range is set.
            TimeRangeContextMenu.SelectedItem =
                TimeRangeContextMenu.List.Items.FirstOrDefault(x => x.Model.IsChecked);
        }

        private void OnTimeRangeSelected(
            SelectorTimeRangeMode mode)
        {
            // Custom opens a dialog prefilled with the current override's custom bounds; any other
            // mode sets an override with no bounds.
            if (mode == SelectorTimeRangeMode.Custom)
            {
                View.Editor.DialogHost.ShowTimeRangeInputDialog(
                    "ViewItem_TimeRangeSelector_EnterCustomTimeRangeDialog_Caption".Localize(),
                    "ViewItem_TimeRangeSelector_EnterCustomTimeRangeDialog_Message".Localize(),
                    OverrideTimeRange?.CustomStart,
                    OverrideTimeRange?.CustomEnd,
                    (fromTime, toTime) =>
                    {
                        // Reversed bounds are swapped, so an entry from 10:00 to 8:00 is stored as
                        // 8:00 to 10:00. If either bound is empty, both are kept as entered.
                        if (fromTime.HasValue && toTime.HasValue && fromTime > toTime)
                        {
                            OverrideTimeRange = new SelectorTimeRange(mode, toTime, fromTime);
                        }
                        else
                        {
                            OverrideTimeRange = new SelectorTimeRange(mode, fromTime, toTime);
                        }
                    },
                    false,
                    behavior: DialogBehavior.Default);
            }
            else
            {
                OverrideTimeRange = new SelectorTimeRange(mode, null, null);
            }
        }

        public bool ShowTimeRangeButton
        {
            get => _showTimeRangeButton;
            set
            {
                if (value == _showTimeRangeButton)
                {
                    return;
                }
                _showTimeRangeButton = value;
                OnPropertyChanged(nameof(ShowTimeRangeButton));
            }
        }

        protected SelectorTimeRange OverrideTimeRange
        {
            get => _overrideTimeRange;
            set
            {
                // Reloads only when the effective range changes, so setting an override equal to
                // the settings' range, or clearing an override that matched them, does not reload.
                var oldValue = EffectiveTimeRange;
                _overrideTimeRange = value;
                if (!Equals(oldValue, EffectiveTimeRange))
                {
                    Reload();
                }
            }
        }

        public SelectorTimeRange EffectiveTimeRange
        {
            get
            {
                var settings = Model?.Settings as TimeRangeSelectorViewItemSettings;
                // The override wins; without one the settings' range is used, and a new
                // SelectorTimeRange when there are no settings of this type.
                return OverrideTimeRange ??
                       (settings is null ? new SelectorTimeRange() : settings.SelectorTimeRange);
            }
        }

        public bool CursorEnabled
        {
            get => _cursorEnabled;
            set
            {
                if (value == _cursorEnabled)
                {
                    return;
                }
                _cursorEnabled = value;
                OnPropertyChanged(nameof(CursorEnabled));
            }
        }

        public override Theme3Base Theme { get; }

        public override object Result => null;

        #endregion ViewModel properties

        #region methods

        /// <summary>
        /// Accepts every value without storing it; this item has no result value, as Result shows.
        /// </summary>
        protected override bool SetValue(
            object value)
        {
            return true;
        }

        protected override void OnOptionChanged(
            ViewItemSettingBase settings,
            ViewItemOptionOnChange onChange,
            string propertyName = null)
        {
            var model = (TimeRangeSelectorViewItemSettings)settings;
            // Polling runs only in the WhenShowingHistoricalData mode, and the pause is converted
            // from milliseconds to seconds, so 5000 ms becomes 5.0.
            var autoUpdateBehavior = model.AutoUpdateBehavior ?? new AutoUpdateBehavior();
            DataPollingEnabledWhenShowingHistoricalData =
                autoUpdateBehavior.Mode == AutoUpdateBehaviorMode.WhenShowingHistoricalData;
            DataPollingMinPause = autoUpdateBehavior.IntervalMs / 1000d;

            ShowSearchButton = model.ShowSearchButton;
            ShowProductFilterButton = model.ShowProductFilterButton;
            ShowRefreshButton = model.ShowRefreshButton;
            ShowTimeRangeButton = model.ShowTimeRangeButton;

            _titleModel = model.Title ?? new ChartTitle();

            // The title bar stays visible with no title whenever any button is enabled, since the
            // buttons sit in it.
            ShowTitleBar = _titleModel.ChartTitleMode != ChartTitleMode.NoTitle || model.ShowSearchButton ||
                           model.ShowProductFilterButton || model.ShowRefreshButton || model.ShowTimeRangeButton;
            CursorEnabled = model.EnableCursor;

            // Only a change of the settings' time range reloads data; the other options just
            // update the flags above.
            if (propertyName == nameof(TimeRangeSelectorViewItemSettings.SelectorTimeRange))
            {
                Reload();
            }

            base.OnOptionChanged(settings, onChange, propertyName);
        }

        protected override void UpdateOptionVisibility(
            ViewItemSettingBase settings,
            IProperty option)
        {
            var s = (TimeRangeSelectorViewItemSettings)settings;
            // Shows each dependent style option only when the feature it styles is on. Unknown
            // option names are left as they are.
            switch (option.Name)
            {
                case "TimeRangeSelector.TitleFontSize":
                case "TimeRangeSelector.TitleColor":
                case "TimeRangeSelector.TitleBackgroundColor":
                    option.IsVisible = s.Title is { } && s.Title.ChartTitleMode != ChartTitleMode.NoTitle;
                    break;
                case "TimeRangeSelector.EvenRunsColor":
                case "TimeRangeSelector.UnevenRunsColor":
                    option.IsVisible = s.ShowLoadEnds || s.ShowRuns;
                    break;
                case "TimeRangeSelector.InvalidColor":
                    option.IsVisible = s.ShowInvalids;
                    break;
                case "TimeRangeSelector.WarningColor":
                    option.IsVisible = s.ShowWarnings;
                    break;
                case "TimeRangeSelector.ErrorColor":
                    option.IsVisible = s.ShowErrors;
                    break;
                case "TimeRangeSelector.RunsLineThickness":
                    option.IsVisible = s.ShowRuns;
                    break;
                case "TimeRangeSelector.IconSize":
                    option.IsVisible =
                        s.ShowProductFilterButton ||
                        s.ShowRefreshButton ||
                        s.ShowSearchButton ||
                        s.ShowTimeRangeButton;
                    break;
                case "TimeRangeSelector.CursorTextColor":
                case "TimeRangeSelector.CursorColor":
                    // Reads View.IsHistory, so this path needs a view to be attached.
                    option.IsVisible = View.IsHistory && s.EnableCursor;
                    break;
            }
        }

        protected override void DoClear()
        {
            // The pending fields are cleared first so a later DoUpdateDisplay cannot bring back
            // the old graphs. The setters below clear them as well.
            _pdGraphs = null;
            _pdVisibleXRange = null;
            _pdVisibleXRangeLimit = null;

            Graphs = null;
            VisibleXRange = null;
            VisibleXRangeLimit = null;

            // With the limit now null, Default mode falls back to the generic title.
            UpdateTitle();
        }

        protected override void DoGetLiveData(
            IViewItemLiveDataSource dataSource,
            ViewItemSetting model,
            ResultViewUserSelectionState selection)
        {
            // This item gets its data only through DoGetHistoricalData.
            throw new NotSupportedException();
        }

        protected override void DoGetHistoricalData(
            object dataSource,
            Guid requestId,
            ViewItemSetting model,
            ResultViewUserSelectionState selection)
        {
            var settings = (TimeRangeSelectorViewItemSettings)model.Settings;
            var effectiveTimeRange = EffectiveTimeRange;

            // Null when the selection has no product list.
            var productNames = selection.Products?.Select(x => x.Name).ToList();
            var ds = (ITimeRangeSelectorViewItemDataSource)dataSource;
            TimeRangeSelectorViewItemData data = null;
            // The fetch writes into data through the ref argument; the data is processed only when
            // the request completes and returns a result.
            if (RequestHistoricalDataCancellable(
                    ref data,
                    () => ds.GetTimeRangeSelectorViewItemData(requestId, effectiveTimeRange, _focusTime, productNames, 2000, 200000)))
            {
                if (data is not null)
                {
                    ProcessData(data, settings);
                }
            }
        }

        private void ProcessData(
            TimeRangeSelectorViewItemData data,
            TimeRangeSelectorViewItemSettings settings)
        {
            // Process the data
            var dsRunsBottom = new XyDataSeries<DateTime, double> { AcceptsUnsortedData = true };
            var dsRunsEven = new XyDataSeries<DateTime, double> { AcceptsUnsortedData = true };
            var dsRunsUneven = new XyDataSeries<DateTime, double> { AcceptsUnsortedData = true };
            var dsLoadEndsEven = new XyyDataSeries<DateTime, double>();
            var dsLoadEndsUneven = new XyyDataSeries<DateTime, double>();
            var dsInvalids = new XyyDataSeries<DateTime, double>();
            var dsWarnings = new XyyDataSeries<DateTime, double>();
            var dsErrors = new XyyDataSeries<DateTime, double>();

            var intervalStartTime = data.IntervalStartTime.ToLocalTime();
            var intervalEndTime = data.IntervalEndTime.ToLocalTime();

            // The cast requires the current range to be a DateRange or null. A copy is clamped so
            // the range bound to the chart is not changed in place.
            DateRange visibleXRange = (DateRange)VisibleXRange;
            if (visibleXRange != null)
            {
                visibleXRange = new DateRange(visibleXRange.Min, visibleXRange.Max);
                // Moves the window inside the new interval while keeping its width where possible.
                // For example, with an interval of 0:00 to 24:00 and a window of 20:00 to 26:00,
                // the shift is -2 h and the window becomes 18:00 to 24:00. If the window is wider
                // than the interval, the far bound is clipped to the interval too.
                if (visibleXRange.Max > intervalEndTime)
                {
                    var diff = intervalEndTime - visibleXRange.Max;
                    visibleXRange.Max = intervalEndTime;
                    visibleXRange.Min += diff;
                    if (visibleXRange.Min < intervalStartTime)
                    {
                        visibleXRange.Min = intervalStartTime;
                    }
                }
                else if (visibleXRange.Min < intervalStartTime)
                {
                    var diff = intervalStartTime - visibleXRange.Min;
                    visibleXRange.Min = intervalStartTime;
                    visibleXRange.Max += diff;
                    if (visibleXRange.Max > intervalEndTime)
                    {
                        visibleXRange.Max = intervalEndTime;
                    }
                }
            }
            else
            {
                // With no range yet, the whole interval is shown.
                visibleXRange = new DateRange(intervalStartTime, intervalEndTime);
            }

            _pdVisibleXRange = visibleXRange;
            _pdVisibleXRangeLimit = new DateRange(intervalStartTime, intervalEndTime);
            _pdHasUnitsBefore = data.HasUnitsBefore;
            _pdHasUnitsAfter = data.HasUnitsAfter;

            // With no cursor yet, the cursor defaults to the interval end, and any cursor is
            // clamped into the interval.
            var cursorTime = CursorTime ?? intervalEndTime;
            _pdCursorTime = cursorTime < intervalStartTime
                ? intervalStartTime
                : cursorTime > intervalEndTime
                    ? intervalEndTime
                    : cursorTime;

            var runs = data.Runs;
            var loadEnds = data.Units
                .Select(x => x.EndTime)
                .ToList();
            var invalids = data.Units
                .Where(x => x.Tolerance == ToleranceLevel.Invalid)
                .Select(x => x.EndTime)
                .ToList();
            var warnings = data.Units
                .Where(x => x.Tolerance == ToleranceLevel.Warning)
                .Select(x => x.EndTime)
                .ToList();
            var errors = data.Units
                .Where(x => x.Tolerance == ToleranceLevel.Error)
                .Select(x => x.EndTime)
                .ToList();

            // Set before display, so the cursor snapping and the lookups use the new units at
            // once.
            _pdUnits = data.Units;

            // Chooses a vertical band that encloses the shown markers: invalid and error stems
            // span 0 to 0.5, warnings 0.13 to 0.37 and load ends 0.18 to 0.32.
            var y0MinRuns = settings.ShowInvalids || settings.ShowErrors ? 0 : settings.ShowWarnings ? 0.13 : 0.18;
            var y1MaxRuns = settings.ShowInvalids || settings.ShowErrors ? 0.5 : settings.ShowWarnings ? 0.37 : settings.ShowLoadEnds ? 0.32 : -0.17;
            var yRange = (y1MaxRuns - y0MinRuns) * 2;
            if (settings.ShowRuns)
            {
                // Makes room below for the run lines. For example, with warnings only and runs on,
                // y0 = 0.13 and y1 = 0.37, so yRange = 0.48 and y0 becomes 0.13 - 0.0864 = 0.0436;
                // uneven runs are then drawn 0.0144 higher.
                y0MinRuns -= 0.18 * yRange;
            }

            // These four points go from the interval start to its end and back at both band
            // heights, so the transparent series spans the whole interval and band; the backward
            // step is why this series accepts unsorted data.
            dsRunsBottom.Append(intervalStartTime, y0MinRuns);
            dsRunsBottom.Append(intervalEndTime, y0MinRuns);
            dsRunsBottom.Append(intervalEndTime, y1MaxRuns);
            dsRunsBottom.Append(intervalStartTime, y1MaxRuns);

            _pdRuns = runs;
            if (runs != null && settings.ShowRuns)
            {
                foreach (var run in runs)
                {
                    var ds = run.IsEvenRun ? dsRunsEven : dsRunsUneven;
                    var y = run.IsEvenRun ? y0MinRuns : y0MinRuns + 0.03 * yRange;
                    var startTime = run.StartTime.ToLocalTime();
                    var endTime = run.EndTime.ToLocalTime();
                    ds.Append(startTime, y);
                    ds.Append(endTime, y);
                    // A NaN point after each run breaks the line so consecutive runs are not
                    // joined; runs may also arrive out of time order, which these series accept.
                    ds.Append(endTime, double.NaN);
                }
            }

            if (settings.ShowInvalids)
            {
                // Walks the list from its end; with units ordered newest first this appends in
                // rising time, which the Xyy series expect since they are not set to accept
                // unsorted data.
                var k = invalids.Count;
                while (--k >= 0)
                {
                    dsInvalids.Append(invalids[k].ToLocalTime(), 0.5, 0);
                }
            }

            if (settings.ShowWarnings)
            {
                var k = warnings.Count;
                while (--k >= 0)
                {
                    dsWarnings.Append(warnings[k].ToLocalTime(), 0.37, 0.13);
                }
            }

            if (settings.ShowErrors)
            {
                var k = errors.Count;
                while (--k >= 0)
                {
                    dsErrors.Append(errors[k].ToLocalTime(), 0.5, 0);
                }
            }

            if (runs != null && settings.ShowLoadEnds)
            {
                var i = runs.Count - 1;
                var k = loadEnds.Count;
                while (--k >= 0)
                {
                    var endTime = loadEnds[k];
                    // Moves i towards the start of the list while the earlier-listed run started
                    // at or before this load end. The color follows the parity of that index, not
                    // IsEvenRun. For example, with runs starting at 12:00, 8:00 and 4:00, a load
                    // end at 9:00 stops at index 1 (uneven), and one at 3:00 stays at index 2
                    // (even).
                    while (i >= 1 && runs[i - 1].StartTime <= endTime)
                    {
                        i--;
                    }

                    var ds = i % 2 == 0 ? dsLoadEndsEven : dsLoadEndsUneven;
                    ds.Append(loadEnds[k].ToLocalTime(), 0.32, 0.18);
                }
            }

            // All eight series are always created; hidden kinds just stay empty. The first one is
            // the transparent series that spans the interval and band.
            _pdGraphs = new()
            {
                new SCLineGraphViewModel()
                {
                    Data = dsRunsBottom,
                    StrokeColor = Colors.Transparent,
                    Antialiasing = false,
                },
                new SCLineGraphViewModel()
                {
                    Data = dsRunsEven,
                    StrokeColorThemeEntryKey = "EvenRunsColor",
                    StrokeThicknessThemeEntryKey = "RunsLineThickness",
                    ResamplingMode = ResamplingMode.Auto,
                    Antialiasing = false,
                },
                new SCLineGraphViewModel()
                {
                    Data = dsRunsUneven,
                    StrokeColorThemeEntryKey = "UnevenRunsColor",
                    StrokeThicknessThemeEntryKey = "RunsLineThickness",
                    ResamplingMode = ResamplingMode.Auto,
                    Antialiasing = false,
                },
                new SCStemGraphViewModel()
                {
                    Data = dsLoadEndsEven,
                    StrokeColorThemeEntryKey = "EvenRunsColor",
                    StrokeThickness = 1,
                    ResamplingMode = ResamplingMode.Auto,
                    Antialiasing = false,
                },
                new SCStemGraphViewModel()
                {
                    Data = dsLoadEndsUneven,
                    StrokeColorThemeEntryKey = "UnevenRunsColor",
                    StrokeThickness = 1,
                    ResamplingMode = ResamplingMode.Auto,
                    Antialiasing = false,
                },
                new SCStemGraphViewModel()
                {
                    Data = dsInvalids,
                    StrokeColorThemeEntryKey = "InvalidColor",
                    StrokeThickness = 1,
                    ResamplingMode = ResamplingMode.Auto,
                    Antialiasing = false,
                },
                new SCStemGraphViewModel()
                {
                    Data = dsWarnings,
                    StrokeColorThemeEntryKey = "WarningColor",
                    StrokeThickness = 1,
                    ResamplingMode = ResamplingMode.Auto,
                    Antialiasing = false,
                },
                new SCStemGraphViewModel()
                {
                    Data = dsErrors,
                    StrokeColorThemeEntryKey = "ErrorColor",
                    StrokeThickness = 1,
                    ResamplingMode = ResamplingMode.Auto,
                    Antialiasing = false,
                },
            };
        }

        protected override void DoUpdateDisplay()
        {
            // Publishes the pending data; the range setters write the same values back into the
            // pending fields.
            Graphs = _pdGraphs;
            VisibleXRange = _pdVisibleXRange;
            VisibleXRangeLimit = _pdVisibleXRangeLimit;

            // The flag keeps the setter from recording a focus time or queuing a fetch, but it
            // still snaps the cursor. _focusTime keeps its value, so later fetches and displays
            // still center on it.
            _doNotUpdateFocusTime = true;
            CursorTime = _focusTime ?? _pdCursorTime;
            _doNotUpdateFocusTime = false;

            // Raised again because the setter returns without notifying when the snapped time has
            // not changed.
            OnPropertyChanged(nameof(CursorTime));

            UpdateTitle();
        }

        public override void OnViewsEvent(
            object sender,
            ResultViewsEventArgs args)
        {
            // Graph-change events are ignored here; all other events go to the base handling.
            if (args.Type == ResultViewsEventType.ResultGraphChanged)
            {
                return;
            }

            base.OnViewsEvent(sender, args);
        }

        #endregion methods
    }
}
