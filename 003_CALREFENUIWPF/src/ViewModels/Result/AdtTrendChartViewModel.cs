/*
 * Holds the settings and data behind a trend chart of numeric results over time or load count, and
 * drives its zoom and pan. SetTrends and AppendTrends rebuild RenderData under UpdateLock: they
 * reuse the existing AdtTrendData for each result id, trim it to MaxTrendLength and to the current
 * Duration, then refresh the legend and the simulation flag. Display setters raise a property
 * change and invalidate Scene. Zooming freezes a copy of RenderData in ZoomedRenderData and
 * narrows VisibleXRange. Appends then keep changing RenderData while the frozen copy stays on
 * screen, until Home clears all zoom state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Toolkit.Product;
using CALREFEN.Math.Calculation;
using System.Windows;
using CALREFEN.Babel;
using CALREFEN.Math;
using CALREFEN.Toolkit.Model;
using Callania.Rendering.Wpf.Util;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewModels.ResultView;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    /// <summary>
    /// Also serves as the legend's owner: it is passed to ChartLegendViewModel, and legend
    /// selection changes come back through OnLegendSelectionChanged.
    /// </summary>
    public class AdtTrendChartViewModel : AdtChartViewModelBase, ILocalizableViewModel
    {
        /// <summary>
        /// Upper bound on elements per trend, applied after each append and before the
        /// duration-based trimming.
        /// </summary>
        public const int MaxTrendLength = 100000;

        /// <summary>
        /// Generated anew each time the type is loaded, so it cannot collide with a result id; it
        /// is used only as the id of the legend entry for limits.
        /// </summary>
        public static readonly Guid LimitsId = Guid.NewGuid();

        /// <summary>
        /// Created in the constructor; most display setters below call its Invalidate after
        /// notifying.
        /// </summary>
        public override AdtChartSceneBase Scene { get; }
        public SCChartTextViewModel Title { get; }

        private LazyLocalizationString _yAxisLabel;
        public LazyLocalizationString YAxisLabel
        {
            get => _yAxisLabel;
            set
            {
                // Reference or string equality here, so assigning the same instance raises no
                // notification.
                if (value == _yAxisLabel)
                    return;
                _yAxisLabel = value;
                OnPropertyChanged(nameof(YAxisLabel));
            }
        }

        private TrendGraphStyle _graphStyle = new TrendGraphStyle();
        public TrendGraphStyle GraphStyle
        {
            get => _graphStyle;
            set
            {
                // Uses Equals, so assigning an equal but different style object keeps the old
                // instance and triggers no redraw.
                if (Equals(value, _graphStyle))
                    return;
                // Null is rejected after the equality check, so the field never becomes null.
                _graphStyle = value ?? throw new NullReferenceException(nameof(value));
                OnPropertyChanged();
                Scene.Invalidate();
            }
        }

        private bool _sharpEdges = true;
        public bool SharpEdges
        {
            get => _sharpEdges;
            set
            {
                if (value == _sharpEdges)
                    return;
                _sharpEdges = value;
                OnPropertyChanged();
                Scene.Invalidate();
            }
        }

        private bool _colorizeResults = true;
        public bool ColorizeResults
        {
            get => _colorizeResults;
            set
            {
                if (value == _colorizeResults)
                    return;
                _colorizeResults = value;
                OnPropertyChanged();
                Scene.Invalidate();
            }
        }

        /// <summary>
        /// Plain property without notification; it is read only when UpdateLegend rebuilds the
        /// entries, so a change shows up only at the next rebuild.
        /// </summary>
        public bool IndividualResultStyles { get; set; }

        private CALREFEN.Toolkit.Product.Theming.Theme3Base _theme;
        public CALREFEN.Toolkit.Product.Theming.Theme3Base Theme
        {
            get => _theme;
            set
            {
                if (ReferenceEquals(value, _theme))
                    return;
                _theme = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// UpdateLegend does nothing while this is null; every id in StackingGroups must have an
        /// entry here, or First in UpdateLegend throws.
        /// </summary>
        public List<ResultDescription> ResultInfos { get; set; }
        public ResultGraph ResultGraph { get; set; }

        /// <summary>
        /// Passed into each new render data; when null, UpdateLegend treats all ResultInfos, in
        /// their list order, as one group.
        /// </summary>
        public List<List<Guid>> StackingGroups { get; set; }

        public ChartLegendViewModel Legend { get; }

        /// <summary>
        /// Only the live RenderData trend with the same result id gets its visibility changed, not
        /// the frozen zoom copy; the limits entry matches no trend and only causes a redraw.
        /// </summary>
        public override void OnLegendSelectionChanged(ChartLegendEntryListItemViewModel item)
        {
            // Skipped while UpdateLegend is replacing the entries, so newly created entries cannot
            // feed back into trend visibility.
            if (_updatingLegend)
                return;
            lock (UpdateLock)
            {
                var trendData = RenderData.Trends.FirstOrDefault(x => x.ResultId == item.ResultId);
                if (trendData != null)
                    trendData.IsVisible = item.IsSelected;
            }
            Scene.Invalidate();
        }

        /// <summary>
        /// Guards RenderData, ZoomedRenderData and the zoom ranges; append, set, zoom, pan and Home
        /// all take it, and nested locking from the same thread (SetTrends into AppendTrends,
        /// ZoomByAt into Home) is allowed by Monitor.
        /// </summary>
        public object UpdateLock { get; } = new object();

        #region trend data

        private bool _showGapsBetweenLoads;
        public bool ShowGapsBetweenLoads
        {
            get => _showGapsBetweenLoads;
            set
            {
                if (value == _showGapsBetweenLoads)
                    return;
                _showGapsBetweenLoads = value;
                OnPropertyChanged();
                Scene.Invalidate();
            }
        }

        private bool _showPoints;
        public bool ShowPoints
        {
            get => _showPoints;
            set
            {
                if (value == _showPoints)
                    return;
                _showPoints = value;
                OnPropertyChanged();
                Scene.Invalidate();
            }
        }

        private bool _showInvalidOrUnsafeMarkers;
        public bool ShowInvalidOrUnsafeMarkers
        {
            get => _showInvalidOrUnsafeMarkers;
            set
            {
                if (value == _showInvalidOrUnsafeMarkers)
                    return;
                _showInvalidOrUnsafeMarkers = value;
                OnPropertyChanged();
                Scene.Invalidate();
            }
        }

        private ResultValidityViewModel _validity;
        public ResultValidityViewModel Validity
        {
            get => _validity;
            set
            {
                if (ReferenceEquals(value, _validity))
                    return;
                _validity = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The duration is captured into RenderData only when AppendTrends builds it, so a change
        /// here affects trimming and zoom mode only from the next append.
        /// </summary>
        private TrendDuration _duration = new TrendDuration();
        public TrendDuration Duration
        {
            get => _duration;
            set
            {
                if (Equals(value, _duration))
                    return;
                _duration = value ?? throw new NullReferenceException(nameof(value));
                OnPropertyChanged();
                // Re-derived here because Default label mode depends on the duration mode.
                UpdateEffectiveXAxisLabelMode();

                // Drops any zoom, since ranges from the old duration no longer apply.
                Home(animate: false);
            }
        }

        private TrendXAxisLabelMode _xAxisLabelMode;
        public TrendXAxisLabelMode XAxisLabelMode
        {
            get => _xAxisLabelMode;
            set
            {
                if (value == _xAxisLabelMode)
                    return;
                _xAxisLabelMode = value;
                OnPropertyChanged();

                UpdateEffectiveXAxisLabelMode();
            }
        }

        /// <summary>
        /// Starts as UtcDateTime and is changed only through UpdateEffectiveXAxisLabelMode.
        /// </summary>
        private TrendXAxisLabelMode _effectiveXAxisLabelMode = TrendXAxisLabelMode.UtcDateTime;
        public TrendXAxisLabelMode EffectiveXAxisLabelMode
        {
            get => _effectiveXAxisLabelMode;
            private set
            {
                if (value == _effectiveXAxisLabelMode)
                    return;
                _effectiveXAxisLabelMode = value;
                OnPropertyChanged();
                Scene.Invalidate();
            }
        }

        private void UpdateEffectiveXAxisLabelMode()
        {
            // Default picks LoadNumber for LoadCountPerGraph and UtcDateTime for any other
            // duration mode; the three explicit modes pass straight through; any other value
            // leaves the effective mode unchanged.
            switch (XAxisLabelMode)
            {
                case TrendXAxisLabelMode.Default:
                    // Runs when XAxisLabelMode or Duration changes, so Default follows the
                    // duration mode.
                    if (Duration.TrendDurationMode == TrendDurationMode.LoadCountPerGraph)
                    {
                        EffectiveXAxisLabelMode = TrendXAxisLabelMode.LoadNumber;
                        break;
                    }
                    EffectiveXAxisLabelMode = TrendXAxisLabelMode.UtcDateTime;
                    break;

                case TrendXAxisLabelMode.LoadNumber:
                case TrendXAxisLabelMode.UtcDateTime:
                case TrendXAxisLabelMode.LocalDateTime:
                    EffectiveXAxisLabelMode = XAxisLabelMode;
                    break;
            }
        }

        /// <summary>
        /// Only notifies; unlike most display settings it does not invalidate the scene.
        /// </summary>
        private string _xAxisPositionNumberFormat;
        public string XAxisPositionNumberFormat
        {
            get => _xAxisPositionNumberFormat;
            set
            {
                if (value == _xAxisPositionNumberFormat)
                    return;
                _xAxisPositionNumberFormat = value;
                OnPropertyChanged();
            }
        }

        private AxisScale _yAxisScale = new AxisScale();
        public AxisScale YAxisScale
        {
            get => _yAxisScale;
            set
            {
                if (Equals(value, _yAxisScale))
                    return;
                _yAxisScale = value ?? throw new NullReferenceException(nameof(value));
                OnPropertyChanged();
                Scene.Invalidate();
            }
        }

        /// <summary>
        /// Only notifies; no scene invalidation, matching XAxisPositionNumberFormat.
        /// </summary>
        private string _yAxisNumberFormat;
        public string YAxisNumberFormat
        {
            get => _yAxisNumberFormat;
            set
            {
                if (value == _yAxisNumberFormat)
                    return;
                _yAxisNumberFormat = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region setting trend data

        /// <summary>
        /// Wraps a single result in a list and replaces the chart contents with it.
        /// </summary>
        public void SetTrend(ITrendResult trendResult, DateTimeRange? forcedTimeRange)
        {
            SetTrends(new List<ITrendResult> { trendResult }, forcedTimeRange);
        }

        /// <summary>
        /// Empties every existing trend first, so AppendTrends reuses the same AdtTrendData objects
        /// (and their visibility) but refills them only from the new results.
        /// </summary>
        public void SetTrends(List<ITrendResult> trendResults, DateTimeRange? forcedTimeRange)
        {
            lock (UpdateLock)
            {
                if (RenderData != null)
                    foreach (var trend in RenderData.Trends)
                        trend.Clear();

                AppendTrends(trendResults);

                // RenderData is never null here, because AppendTrends always assigns a new
                // instance.
                RenderData.ForcedTimeRange = forcedTimeRange;
            }
        }

        public void AppendTrend(ITrendResult trendResult)
        {
            AppendTrends(new List<ITrendResult> { trendResult });
        }

        /// <summary>
        /// Any trend from the previous data whose result id is absent from trendResults is dropped,
        /// because only matched or new trends go into newTrends. Null lists and null entries are
        /// ignored.
        /// </summary>
        public void AppendTrends(List<ITrendResult> trendResults)
        {
            lock (UpdateLock)
            {
                var oldTrends = RenderData?.Trends ?? new List<AdtTrendData>();
                var newTrends = new List<AdtTrendData>();
                // Snapshot of Duration, so the render data and the trimming below use the same
                // value.
                var trendDuration = Duration;
                RenderData = new AdtTrendChartRenderData(newTrends, trendDuration,
                    StackingGroups, ResultGraph);

                foreach (var trendResult in (trendResults ?? Enumerable.Empty<ITrendResult>()).Where(x => x != null))
                {
                    // The id used both to find an existing trend from the previous data and to
                    // look up the result in ResultGraph.
                    var resultId = trendResult.GetResultOrEmptyId();
                    var trend = oldTrends.FirstOrDefault(x => x.ResultId == resultId) ??
                                new AdtTrendData(resultId);
                    // A null Value, a null Elements or an empty list all make this false and lead
                    // to a placeholder trend instead.
                    if (trendResult.Value?.Elements?.Count > 0)
                    {
                        AppendTrendInternal(trendResult, trend);
                    } else
                    {
                        // evalDesc is null when ResultGraph is null, the id is unknown, or the
                        // description is not numerical; it is passed to MakePlaceholder as is.
                        var evalDesc = ResultGraph?[resultId]?.EvaluationDescription as NumericalEvaluationDescription;
                        trend.MakePlaceholder(evalDesc);
                    }
                    
                    newTrends.Add(trend);
                }
                // make sure all elements in our trend are not older than the duration
                TrimTrendsToDuration(newTrends, trendDuration);
                // only update our legend if there are some new results
                if (!oldTrends.SequenceEqual(newTrends))
                    UpdateLegend();

                // If SimFlag is present, there was simulated data in the last trend data.
                var hasSim = newTrends.Any(x => x.Elements.Last().ResultFlags.HasFlag(ResultFlags.SimulatedValue));
                // Replaces any earlier validity value: it becomes Sim or null, depending only on
                // this append.
                Validity = hasSim ? ResultValidityViewModel.Sim : null;

                if (ZoomedRenderData == null)
                {
                    // Only invalidate the scene directly if there is no zoomed RenderData.
                    // Otherwise, all changes are stored in the ZoomedRenderData and must only
                    // be visible after a reset zoom (at which point ZoomedRenderData is set
                    // to null).
                    Scene.Invalidate();
                }
            }
        }

        /// <summary>
        /// Each element is cast to DoubleTrendElement, so a result holding another element type
        /// throws InvalidCastException partway through, after earlier elements were already added.
        /// </summary>
        private static void AppendTrendInternal(ITrendResult trendResult, AdtTrendData trend)
        {
            foreach (DoubleTrendElement element in trendResult.Value.Elements.Cast<DoubleTrendElement>())
                trend.AddElement(element);
            // trim our elements to MaxTrendLength
            trend.TrimElementsToCount(MaxTrendLength);
        }

        /// <summary>
        /// An empty list returns early, which also keeps Max in the time-based branch from running
        /// on an empty sequence.
        /// </summary>
        private static void TrimTrendsToDuration(List<AdtTrendData> trends, TrendDuration duration)
        {
            if (!trends.Any()) return;
            // LoadCount caps elements per trend; LoadCountPerGraph removes leading elements until
            // the trend's LoadCount fits; any other mode trims by time against one shared window.
            switch (duration.TrendDurationMode)
            {
                case TrendDurationMode.LoadCount:
                    // make sure all elements are visible
                    var loadCount = duration.ToCount();
                    foreach (var trend in trends)
                        trend.TrimElementsToCount(loadCount);
                    break;
                case TrendDurationMode.LoadCountPerGraph:
                    // make sure all elements are visible
                    var loadCountPerGraph = duration.ToCount();
                    foreach (var trend in trends)
                        while (trend.LoadCount > loadCountPerGraph)
                            trend.RemoveFirstElement();
                    break;
                default:
                    // make sure all elements are visible
                    var timeSpan = duration.ToTimeSpan();
                    // find max time by going through all the trends to find the one with the max
                    // time value and then getting that time stamp
                    var maxTime = trends.Select(x => x.Elements.Last().Timestamp).Max();
                    // calculate smallest time that is displayed by subtracting the horizontal
                    // duration from the maximum
                    DateTime? smallestTime = timeSpan == null ? (DateTime?) null :
                        maxTime - timeSpan.Value;
                    // The index only advances when the current trend stays, because RemoveAt
                    // shifts the next trend into position i.
                    for (int i = 0; i < trends.Count;)
                    {
                        var trend = trends[i];
                        // remove all points between the smallest time displayed and the largest
                        while (trend.Elements.Count > 0 && smallestTime > trend.Elements[0].Timestamp)
                            trend.RemoveFirstElement();
                        // Remove any trends that have no elements left
                        if (trend.Elements.Count == 0)
                            trends.RemoveAt(i);
                        else
                            i++;
                    }

                    break;
            }
        }
        /// <summary>
        /// Rebuilds the legend entries only when the id sequence changed, then sets each entry's
        /// IsVisible from the current RenderData; without a legend, infos or graph it does nothing.
        /// </summary>
        private void UpdateLegend()
        {
            if (Legend == null || ResultInfos == null || ResultGraph == null || _updatingLegend)
                return;

            var groups = StackingGroups ??
                new List<List<Guid>> { ResultInfos?.Select(x => x.ResultID).ToList() };

            // Read from the live RenderData, which AppendTrends has just replaced.
            var hasLimitTrends = RenderData.Trends.Any(x => x.HasLimits);

            var allResultIds = groups.SelectMany(x => x).ToList();
            // Pairs each id with its position across all groups; the position picks the per-result
            // color key when IndividualResultStyles is set, e.g. position 22 gives "Result02Color"
            // because of the modulo 20.
            var items = allResultIds
                .Select((x, i) => new
                {
                    R = ResultInfos.First(y => y.ResultID == x),
                    i = i,
                })
                .ToList();
            // Added only to the sequence compared against the current entries; the limits entry
            // itself is always appended to a rebuilt list.
            if (hasLimitTrends)
                allResultIds.Add(LimitsId);
            // A null Items collection makes the comparison null, which is not true, so a legend
            // without entries is always built.
            if (Legend.Entries.Items?.Select(x => x.ResultId).SequenceEqual(allResultIds) != true)
            {
                // Blocks OnLegendSelectionChanged and nested UpdateLegend calls while the new
                // entries (all created selected) are assigned.
                _updatingLegend = true;
                Legend.Entries.Items = new UIObservableCollection<ChartLegendEntryListItemViewModel>(
                    items.Select(x => new ChartLegendEntryListItemViewModel(Legend, x.R.ResultID)
                    {
                        ColorThemeEntryKey = IndividualResultStyles
                                                 ? $"Result{x.i % 20:D2}Color"
                                                 : "TrendLineColor",
                        Label = ResultGraph[x.R.ResultID] != null
                            ? ResultGraph[x.R.ResultID].GetLocalizableResultNameWithRootInputs(true)
                            : new LazyLocalizationString(x.R.GetResultName()),
                        IsSelected = true
                    }).Concat(new[]
                    {
                        new ChartLegendEntryListItemViewModel(Legend, LimitsId)
                        {
                            // Limits use a fixed theme color key regardless of
                            // IndividualResultStyles.
                            ColorThemeEntryKey = "LimitErrorColor",
                            Label = "ChartLegendLabel_Limits".ToLocalizableText(),
                            IsSelected = true,
                        },
                    }));
                _updatingLegend = false;
            }
            // An entry is visible when its result has a trend in RenderData; the limits entry only
            // when some trend has limits.
            bool isVisible(ChartLegendEntryListItemViewModel x) =>
                RenderData.Trends.Select(x => x.ResultId).Contains(x.ResultId) ||
                hasLimitTrends && x.ResultId == LimitsId;
            foreach (var chartLegendEntryListItemViewModel in Legend.Entries.Items)
                chartLegendEntryListItemViewModel.IsVisible = isVisible(chartLegendEntryListItemViewModel);
        }
        #endregion
        
        /// <summary>
        /// Reentrancy flag shared by UpdateLegend and OnLegendSelectionChanged.
        /// </summary>
        private bool _updatingLegend;

        /// <summary>
        /// Fields with initializers are assigned directly, not through setters, so no Invalidate
        /// call reaches Scene before it is created here; without a legend, UpdateLegend is a no-op.
        /// </summary>
        public AdtTrendChartViewModel(bool withLegend)
        {
            Title = new SCChartTextViewModel();
            Legend = withLegend ? new ChartLegendViewModel(this) : null;
            Scene = new AdtTrendChartScene(this);
            ResetZoomCommand = new RelayCommand(ResetZoom, CanResetZoom);
        }

        /// <summary>
        /// Null until the first SetTrends or AppendTrends; each append replaces it with a new
        /// instance.
        /// </summary>
        internal AdtTrendChartRenderData RenderData { get; private set; }

        /// <summary>
        /// Non-null means the chart shows a frozen, zoomed copy; the setter refreshes
        /// ResetZoomCommand so its CanExecute follows this state.
        /// </summary>
        internal AdtTrendChartRenderData ZoomedRenderData
        {
            get => _zoomedRenderData;
            private set
            {
                if (value == _zoomedRenderData)
                    return;
                _zoomedRenderData = value;
                UpdateCommands(ResetZoomCommand);
            }
        }

#region Zoom

        /// <summary>
        /// Holds a DoubleRange when the duration mode is LoadCount and a TimeRange otherwise, as
        /// the casts in the zoom methods expect; a null VisibleXRange means the whole data range.
        /// </summary>
        internal object DataXRange { get; set; }
        internal object VisibleXRange { get; set; }

        /// <summary>
        /// Maps a mouse point to a model x value (double or DateTime, matching the range types);
        /// while it is null, zoom and pan calls return early.
        /// </summary>
        internal Func<Point, object> MouseMappingFunc { get; set; }
        internal Func<object, double> XToMouseXMappingFunc { get; set; }

        public RelayCommand ResetZoomCommand { get; }

        private void ResetZoom()
        {
            Home(animate: true);
        }
        /// <summary>
        /// Enables ResetZoom only while a frozen zoom copy exists.
        /// </summary>
        private bool CanResetZoom()
        {
            return ZoomedRenderData != null;
        }

        public void StopZoomOrHomeAnimations()
        {
            var zoomedRenderData = ZoomedRenderData;
            ZoomedRenderData = zoomedRenderData;
        }

        /// <summary>
        /// Clears the frozen copy and all range and mapping state, so the live RenderData is shown
        /// again and zoom calls wait until MouseMappingFunc is assigned anew.
        /// </summary>
        public void Home(bool animate)
        {
            lock (UpdateLock)
            {
                ZoomedRenderData = null;
                DataXRange = null;
                VisibleXRange = null;
                MouseMappingFunc = null;
                Scene.Invalidate();
            }
        }

        /// <summary>
        /// Maps both corners to model x, clips the span to DataXRange and applies it only if longer
        /// than 1e-10, so a click without a drag leaves the visible range unchanged.
        /// </summary>
        public void ZoomToRect(Point fromMousePos, Point toMousePos, bool animate)
        {
            lock (UpdateLock)
            {
                if (MouseMappingFunc == null)
                    return;

                // The first zoom freezes a copy; its duration mode decides between load-count and
                // time ranges, so LoadCountPerGraph uses the time branch.
                var data = GetOrCreateZoomedRenderData();
                if (data.Duration.TrendDurationMode == TrendDurationMode.LoadCount)
                {
                    var modelX0 = (double) MouseMappingFunc.Invoke(fromMousePos);
                    var modelX1 = (double) MouseMappingFunc.Invoke(toMousePos);

                    var range = new DoubleRange(modelX0, modelX1);
                    range.Intersect((DoubleRange) DataXRange);
                    if (range.Length > 1E-10)
                        VisibleXRange = range;
                }
                else
                {
                    var modelX0 = (DateTime) MouseMappingFunc.Invoke(fromMousePos);
                    var modelX1 = (DateTime) MouseMappingFunc.Invoke(toMousePos);

                    var range = new TimeRange(modelX0, modelX1);
                    range.Intersect((TimeRange) DataXRange);
                    if (range.Length.TotalMilliseconds > 1E-10)
                        VisibleXRange = range;
                }

                data.Trends.ForEach(x => x.Cleared = true);
                Scene.Invalidate();
            }
        }

        /// <summary>
        /// Scales the distance of each visible bound from the model point under the mouse: visible
        /// 0..100, point 40, factor 0.5 gives 20..70, so factors below 1 zoom in and above 1 zoom
        /// out.
        /// </summary>
        public void ZoomByAt(double zoomFactor, Point mousePos, bool animate)
        {
            lock (UpdateLock)
            {
                var modelPos = GetModelPos(mousePos);
                if (modelPos == null)
                    return;

                var data = GetOrCreateZoomedRenderData();
                if (data.Duration.TrendDurationMode == TrendDurationMode.LoadCount)
                {
                    var dataRange = (DoubleRange) DataXRange;
                    var visibleRange = (DoubleRange) (VisibleXRange ?? DataXRange);
                    var targetRange = new DoubleRange(
                        (double) modelPos + (visibleRange.Min - (double) modelPos) * zoomFactor,
                        (double) modelPos + (visibleRange.Max - (double) modelPos) * zoomFactor);

                    // A range at least as long as the data resets zoom entirely; otherwise each
                    // bound is clamped to the data range.
                    if (targetRange.Length >= dataRange.Length)
                        Home(animate);
                    else
                        VisibleXRange = new DoubleRange(
                            System.Math.Max(dataRange.Min, targetRange.Min),
                            System.Math.Min(dataRange.Max, targetRange.Max));
                }
                else
                {
                    var dataRange = (TimeRange) DataXRange;
                    var visibleRange = (TimeRange) (VisibleXRange ?? DataXRange);
                    var targetRange = new TimeRange(
                        (DateTime) modelPos + TimeSpan.FromMilliseconds(
                            (visibleRange.Min - (DateTime) modelPos).TotalMilliseconds * zoomFactor),
                        (DateTime) modelPos + TimeSpan.FromMilliseconds(
                            (visibleRange.Max - (DateTime) modelPos).TotalMilliseconds * zoomFactor));

                    if (targetRange.Length >= dataRange.Length)
                        Home(animate);
                    else
                        VisibleXRange = new TimeRange(
                            dataRange.Min > targetRange.Min ? dataRange.Min : targetRange.Min,
                            dataRange.Max < targetRange.Max ? dataRange.Max : targetRange.Max);
                }

                data.Trends.ForEach(x => x.Cleared = true);
                Scene.Invalidate();
            }
        }

        /// <summary>
        /// Moves the range that was visible at the click by the model distance from the click point
        /// to the current point: range 20..70 dragged from 50 to 60 becomes 10..60, so content
        /// follows the pointer. ZoomedRenderData must already exist.
        /// </summary>
        public void PanTo(Point clickMousePos, object clickVisibleRange, Point mousePos)
        {
            lock (UpdateLock)
            {
                var modelPos0 = GetModelPos(clickMousePos);
                var modelPos1 = GetModelPos(mousePos);

                if (modelPos0 == null || modelPos1 == null)
                    return;

                if (ZoomedRenderData.Duration.TrendDurationMode == TrendDurationMode.LoadCount)
                {
                    var visibleRange = (DoubleRange)clickVisibleRange;

                    var modelMove = (double) modelPos0 - (double) modelPos1;

                    var targetRange = new DoubleRange(visibleRange.Min + modelMove, visibleRange.Max + modelMove);

                    var dataRange = (DoubleRange) DataXRange;
                    // When the shifted range crosses a data edge it keeps its length and is placed
                    // against that edge instead.
                    VisibleXRange = dataRange.Min > targetRange.Min ? new DoubleRange(dataRange.Min, dataRange.Min + targetRange.Length)
                        : dataRange.Max < targetRange.Max ? new DoubleRange(dataRange.Max, dataRange.Max - targetRange.Length)
                            : targetRange;
                }
                else
                {
                    var visibleRange = (TimeRange)clickVisibleRange;

                    var modelMove = (DateTime) modelPos0 - (DateTime) modelPos1;

                    var targetRange = new TimeRange(visibleRange.Min + modelMove, visibleRange.Max + modelMove);

                    var dataRange = (TimeRange)DataXRange;
                    VisibleXRange = dataRange.Min > targetRange.Min ? new TimeRange(dataRange.Min, dataRange.Min + targetRange.Length)
                        : dataRange.Max < targetRange.Max ? new TimeRange(dataRange.Max, dataRange.Max - targetRange.Length)
                            : targetRange;
                }

                Scene.Invalidate();
            }
        }

        /// <summary>
        /// Returns null while no mapping is assigned; callers use that null to skip work.
        /// </summary>
        public object GetModelPos(Point mousePos)
        {
            return MouseMappingFunc?.Invoke(mousePos);
        }

        public double? GetMouseXPos(object modelXPos)
        {
            return XToMouseXMappingFunc?.Invoke(modelXPos);
        }

        public List<Rect> GraphBoundingRects { get; set; }

#endregion

        /// <summary>
        /// Copies RenderData once, on the first zoom step, so later appends do not change the
        /// zoomed view; returns null if no data has been set yet.
        /// </summary>
        private AdtTrendChartRenderData GetOrCreateZoomedRenderData()
        {
            if (ZoomedRenderData == null && RenderData != null)
                ZoomedRenderData = RenderData.GetCopyForFreeze();
            return ZoomedRenderData;
        }

        private AdtTrendChartRenderData _zoomedRenderData;
        private List<RenderText> _tickLabels;
        /// <summary>
        /// Notifies only when a different list instance is assigned, not when the list contents
        /// change.
        /// </summary>
        public List<RenderText> TickLabels
        {
            get => _tickLabels;
            set
            {
                if (ReferenceEquals(value, _tickLabels))
                    return;
                _tickLabels = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only requests a redraw; it changes no state here.
        /// </summary>
        public void Localize()
        {
            Scene.Invalidate();
        }
    }
}
