/*
 * Builds the graph list for a cross-section chart from four point sources (current and snapshot
 * profiles, each for an X and a Y axis), plus limit lines and a one-point marker. Each source
 * setter turns an IEnumerable<CrossSectionPoint> into a LineGraphViewModel and then calls
 * UpdateDisplayedGraph, which resolves DisplayedAxis and the available current graphs into one
 * effective axis. That axis decides which limit lines are visible, which X label is used and which
 * graphs RebuildGraphs puts into Graphs. The active-position marker reads its point from the
 * displayed graph, so it is refreshed whenever that graph changes. Every setter ignores a value
 * equal to the stored one.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Media;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Model;
using CALREFEN.UI.WPF.Localization;
using CALREFEN.UI.WPF.Appearance.Default;
using CALREFEN.UI.WPF.Views.Control;
using CALREFEN.Math.Calculation.BasicMath;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    /// <summary>
    /// Keeps the X and Y variants of each profile side by side; only the variants of the effective
    /// axis reach Graphs, so switching axis needs no new data.
    /// </summary>
    public class CrossSectionChartViewModel : ChartViewModelBase
    {
        #region Fields

        /// <summary>
        /// Last value given to CurrentXSource, kept as given even when it is not a point sequence,
        /// so the setter's equality check compares against it.
        /// </summary>
        private object? _currentXSource;
        /// <summary>
        /// Built from _currentXSource and null whenever that source is not an
        /// IEnumerable&lt;CrossSectionPoint&gt;; the instance is reused across source changes and
        /// only its Points are replaced.
        /// </summary>
        private LineGraphViewModel? _currentXGraph;
        private object? _currentYSource;
        private LineGraphViewModel? _currentYGraph;
        private Color _currentColor = ChartDefaults.DefaultColor;
        /// <summary>
        /// Drives YLabel and the last title part; null leaves YLabel empty and drops that title
        /// part.
        /// </summary>
        private CalculationType? _sourceType;
        private string? _sourceName;
        private object? _snapshotXSource;
        private LineGraphViewModel? _snapshotXGraph;
        private object? _snapshotYSource;
        private LineGraphViewModel? _snapshotYGraph;
        private Color _snapshotColor = ChartDefaults.SnapshotColor;
        /// <summary>
        /// Axis requested by the caller, which may be Auto; the axis actually in use is
        /// _effectiveAxis.
        /// </summary>
        private CrossSectionCoordinateAxis _displayedAxis;
        /// <summary>
        /// Either _currentXGraph, _currentYGraph or null; the marker point and the name and type
        /// parts of the title depend on it.
        /// </summary>
        private GraphViewModel? _displayedGraph;
        /// <summary>
        /// Starts at XAxis and falls back to YAxis whenever no current graph can be shown.
        /// </summary>
        private CrossSectionCoordinateAxis _effectiveAxis = CrossSectionCoordinateAxis.XAxis;
        /// <summary>
        /// Index into _displayedGraph.Points, not a coordinate; null removes the marker graph.
        /// </summary>
        private int? _activePosition;
        private GraphViewModel? _activePositionGraph;
        private Color _activePositionColor = ChartDefaults.ActivePositionColor;

        #endregion

        #region Constructors

        public CrossSectionChartViewModel()
        {
            YAxisSamplingMode = ChartAxisSamplingMode.KeepExtremes;

            LimitsX = new ChartLimitsViewModel();
            // Newly supplied X limit lines take their visibility from the effective axis before
            // being merged, so lines for a hidden axis stay hidden.
            LimitsX.GraphsChanged += (s, e) =>
            {
                if (LimitsX.Graphs != null)
                {
                    foreach (var g in LimitsX.Graphs)
                    {
                        g.IsVisible = _effectiveAxis == CrossSectionCoordinateAxis.XAxis;
                    }
                }
                RebuildGraphs();
            };

            LimitsY = new ChartLimitsViewModel();
            LimitsY.GraphsChanged += (s, e) =>
            {
                if (LimitsY.Graphs != null)
                {
                    foreach (var g in LimitsY.Graphs)
                    {
                        g.IsVisible = _effectiveAxis == CrossSectionCoordinateAxis.YAxis;
                    }
                }
                RebuildGraphs();
            };

            // Runs once at construction, when no graph is displayed: the title holds only the
            // chart type text and XLabel uses the XAxis key.
            OnCultureChanged();
        }

        #endregion

        #region ViewModelBase implementation

        protected sealed override void OnCultureChanged()
        {
            // The key follows the effective axis: TraversorAxisLabel for XAxis, ConveyorAxisLabel
            // for YAxis.
            XLabel = new LazyLocalizationString(LocalizedObjectOperation.GetString(
                "CALREFEN.UI.WPF", "Text", _effectiveAxis == CrossSectionCoordinateAxis.XAxis ? "TraversorAxisLabel" : "ConveyorAxisLabel"));

            YLabel = _sourceType != null ?
                new LazyLocalizationString(EnumDescriptionReflector.GetDescription((CalculationType)_sourceType, true)) : null;

            UpdateTitle();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Joins name, chart type and source type with " / ", e.g. SourceName "A" and a set
        /// SourceType give "A / &lt;chart type text&gt; / &lt;type description&gt;"; the name and
        /// type parts appear only while a graph is displayed, so an empty chart shows the chart
        /// type text alone.
        /// </summary>
        private void UpdateTitle()
        {
            var titleSB = new StringBuilder();

            if (_displayedGraph != null && _sourceName != null)
            {
                titleSB.Append(_sourceName + " / ");
            }

            titleSB.Append(LocalizedObjectOperation.GetString("CALREFEN.UI.WPF", "Text", "ChartTypeCrossSection"));

            if (_displayedGraph != null && _sourceType != null)
            {
                titleSB.Append(" / " + EnumDescriptionReflector.GetDescription((CalculationType)_sourceType, true));
            }

            Title = new LazyLocalizationString(titleSB.ToString());
        }

        /// <summary>
        /// Null ActivePosition drops the marker graph; otherwise the graph is created once and
        /// given a single point copied from the displayed graph at that index.
        /// </summary>
        private void UpdateActivePositionGraph()
        {
            GraphViewModel? oldActivePositionGraph = _activePositionGraph;

            if (_activePosition == null)
            {
                _activePositionGraph = null;
            }
            else
            {
                if (_activePositionGraph == null)
                {
                    _activePositionGraph = new ScatterGraphViewModel() { Name = "ActivePosition" };
                }

                // No displayed graph or an index outside 0..Count-1 yields no point; e.g. index 5
                // on a 5-point graph keeps the marker graph but with an empty point list, since
                // the Points setter replaces null with an empty collection.
                ScatterPointViewModel? activePositionPoint =
                    _displayedGraph != null && _displayedGraph.Points != null && _activePosition >= 0 && _activePosition < _displayedGraph.Points.Count ?
                    new ScatterPointViewModel(_displayedGraph.Points[(int)_activePosition].Position) { Color = ActivePositionColor } : null;

                _activePositionGraph.Points = activePositionPoint != null ?
                    new ObservableCollection<PointViewModel>(new ScatterPointViewModel[] { activePositionPoint }) : null;
            }

            // Graphs only needs rebuilding when the marker instance appears or disappears; point
            // changes on an existing instance reach the chart through its own Points notification.
            if (oldActivePositionGraph != _activePositionGraph)
            {
                RebuildGraphs();
            }
        }

        /// <summary>
        /// Pass true when the displayed graph's points changed although the instance did not, so
        /// the marker is read again from the new points.
        /// </summary>
        private void UpdateDisplayedGraph(bool updateActivePositionGraph = false)
        {
            bool x = false;
            bool y = false;

            // With both current graphs and Auto, the spread of the X graph's X values decides: X =
            // 0, 1, 2 selects XAxis, while X = 5, 5, 5 selects YAxis.
            if (_currentXGraph != null && _currentYGraph != null && _displayedAxis == CrossSectionCoordinateAxis.Auto)
            {
                x = DetectMovingAxis();
                y = !x;
            }
            else if (_currentXGraph != null && (_displayedAxis == CrossSectionCoordinateAxis.XAxis || _displayedAxis == CrossSectionCoordinateAxis.Auto))
            {
                x = true;
            }
            else if (_currentYGraph != null && (_displayedAxis == CrossSectionCoordinateAxis.YAxis || _displayedAxis == CrossSectionCoordinateAxis.Auto))
            {
                y = true;
            }

            var oldDisplayedGraph = _displayedGraph;
            var oldEffectiveAxis = _effectiveAxis;

            if (x)
            {
                _displayedGraph = _currentXGraph;
                _effectiveAxis = CrossSectionCoordinateAxis.XAxis;
            }
            else if (y)
            {
                _displayedGraph = _currentYGraph;
                _effectiveAxis = CrossSectionCoordinateAxis.YAxis;
            }
            else
            {
                // Reached when nothing can be shown, including an explicitly requested axis whose
                // current graph is missing (XAxis requested while only a Y graph exists).
                _displayedGraph = null;
                _effectiveAxis = CrossSectionCoordinateAxis.YAxis;
            }

            // Only the limit lines of the effective axis are visible, so visibility follows an
            // axis change.
            if (oldEffectiveAxis != _effectiveAxis)
            {
                if (LimitsX.Graphs != null)
                {
                    foreach (var g in LimitsX.Graphs)
                    {
                        g.IsVisible = _effectiveAxis == CrossSectionCoordinateAxis.XAxis;
                    }
                }

                if (LimitsY.Graphs != null)
                {
                    foreach (var g in LimitsY.Graphs)
                    {
                        g.IsVisible = _effectiveAxis == CrossSectionCoordinateAxis.YAxis;
                    }
                }

                RebuildGraphs();
            }

            // Runs on every pass, not only on an axis change, because the title parts depend on
            // whether a graph is displayed.
            OnCultureChanged();

            // A different displayed graph invalidates the marker index, so the marker point is
            // read again and Graphs rebuilt.
            if (updateActivePositionGraph || oldDisplayedGraph != _displayedGraph)
            {
                UpdateActivePositionGraph();
                RebuildGraphs();
            }
        }

        /// <summary>
        /// Only called when _currentXGraph is non-null; any StdDev of its X values above zero
        /// counts as movement along X.
        /// </summary>
        private bool DetectMovingAxis()
        {
            var xStdDev = _currentXGraph!.Points.Select(p => p.X).ToList().StdDev();
            return xStdDev > 0;
        }

        /// <summary>
        /// Always creates a new collection in fixed order: the effective axis's limit lines, then
        /// snapshot, then current graph, then marker; graphs of the other axis are left out rather
        /// than hidden.
        /// </summary>
        private void RebuildGraphs()
        {
            var graphs = _effectiveAxis == CrossSectionCoordinateAxis.XAxis ? LimitsX.Graphs : LimitsY.Graphs;

            // Missing limit lines are treated as an empty list.
            var graphList = new ObservableCollection<GraphViewModel>(graphs ?? new LineGraphViewModel[0]);

            if (_effectiveAxis == CrossSectionCoordinateAxis.XAxis)
            {
                if (_snapshotXGraph != null)
                {
                    graphList.Add(_snapshotXGraph);
                }

                if (_currentXGraph != null)
                {
                    graphList.Add(_currentXGraph);
                }
            }
            else
            {
                if (_snapshotYGraph != null)
                {
                    graphList.Add(_snapshotYGraph);
                }

                if (_currentYGraph != null)
                {
                    graphList.Add(_currentYGraph);
                }
            }

            if (_activePositionGraph != null)
            {
                graphList.Add(_activePositionGraph);
            }

            Graphs = graphList;
        }

        #endregion

        #region Public interface

        #region X Axis

        public object? CurrentXSource
        {
            get => _currentXSource;
            set
            {
                // Reference comparison on object, so assigning the same enumerable again after
                // changing its contents is ignored; a new instance is needed to refresh the
                // points.
                if (value == _currentXSource) { return; }

                _currentXSource = value;
                OnPropertyChanged(nameof(CurrentXSource));

                var oldCurrentXGraph = _currentXGraph;
                // Any value that is not an IEnumerable<CrossSectionPoint>, including null, removes
                // the X graph.
                if (_currentXSource is IEnumerable<CrossSectionPoint> crossSectionPoints)
                {
                    if (_currentXGraph == null)
                    {
                        _currentXGraph = new LineGraphViewModel
                        {
                            Name = "CurrentCrossSection",
                            StrokeColor = CurrentColor
                        };
                    }
                    // The points are copied into a new collection here, so later changes to the
                    // source enumerable do not reach the graph.
                    _currentXGraph.Points = new(crossSectionPoints.Select(p => new PointViewModel(p.X, p.Y)));
                }
                else
                {
                    _currentXGraph = null;
                }

                // Rebuilds only when the graph was created or removed; replacing Points on the
                // existing instance is already observable.
                if (oldCurrentXGraph != _currentXGraph)
                {
                    RebuildGraphs();
                }

                // Forces a marker refresh because the point list changed even when the displayed
                // graph instance did not.
                UpdateDisplayedGraph(updateActivePositionGraph: true);
            }
        }

        public ChartLimitsViewModel LimitsX { get; private set; }

        #endregion

        #region Y Axis

        /// <summary>
        /// Same flow as CurrentXSource, feeding _currentYGraph; both current graphs carry the name
        /// CurrentCrossSection.
        /// </summary>
        public object? CurrentYSource
        {
            get => _currentYSource;
            set
            {
                if (value == _currentYSource) { return; }

                _currentYSource = value;
                OnPropertyChanged(nameof(CurrentYSource));

                var oldCurrentYGraph = _currentYGraph;
                if (_currentYSource is IEnumerable<CrossSectionPoint> crossSectionPoints)
                {
                    if (_currentYGraph == null)
                    {
                        _currentYGraph = new LineGraphViewModel
                        {
                            Name = "CurrentCrossSection",
                            StrokeColor = CurrentColor
                        };
                    }
                    _currentYGraph.Points = new(crossSectionPoints.Select(p => new PointViewModel(p.X, p.Y)));
                }
                else
                {
                    _currentYGraph = null;
                }

                if (oldCurrentYGraph != _currentYGraph)
                {
                    RebuildGraphs();
                }

                UpdateDisplayedGraph(updateActivePositionGraph: true);
            }
        }

        /// <summary>
        /// Recolors both current graphs at once and is also the stroke for current graphs created
        /// later.
        /// </summary>
        public Color CurrentColor
        {
            get => _currentColor;
            set
            {
                if (value == _currentColor) { return; }

                _currentColor = value;
                OnPropertyChanged(nameof(CurrentColor));

                if (_currentXGraph != null)
                {
                    _currentXGraph.StrokeColor = _currentColor;
                }

                if (_currentYGraph != null)
                {
                    _currentYGraph.StrokeColor = _currentColor;
                }
            }
        }

        public CalculationType? SourceType
        {
            get => _sourceType;
            set
            {
                if (value == _sourceType) { return; }

                _sourceType = value;
                OnPropertyChanged(nameof(SourceType));
                // YLabel is rebuilt from this value in OnCultureChanged, which
                // UpdateDisplayedGraph calls.
                UpdateTitle();
            }
        }

        /// <summary>
        /// Shown as the first title part, only while a graph is displayed.
        /// </summary>
        public string? SourceName
        {
            get => _sourceName;
            set
            {
                if (value == _sourceName) { return; }

                _sourceName = value;
                OnPropertyChanged(nameof(SourceName));
                UpdateTitle();
            }
        }

        public ChartLimitsViewModel LimitsY { get; private set; }

        #endregion

        #region Snapshot X graph

        /// <summary>
        /// Snapshot graphs never become the displayed graph; they sit beside the current graph of
        /// the same axis, and a null or non-sequence value removes them.
        /// </summary>
        public object? SnapshotXSource
        {
            get => _snapshotXSource;
            set
            {
                if (value == _snapshotXSource) { return; }

                _snapshotXSource = value;
                OnPropertyChanged(nameof(SnapshotXSource));

                var oldSnapshotXGraph = _snapshotXGraph;
                if (_snapshotXSource is IEnumerable<CrossSectionPoint> crossSectionPoints)
                {
                    if (_snapshotXGraph == null)
                    {
                        _snapshotXGraph = new LineGraphViewModel()
                        {
                            Name = "SnapshotCrossSection",
                            StrokeColor = SnapshotColor
                        };
                    }
                    _snapshotXGraph.Points = new(crossSectionPoints.Select(p => new PointViewModel(p.X, p.Y)));
                }
                else
                {
                    _snapshotXGraph = null;
                }

                if (oldSnapshotXGraph != _snapshotXGraph)
                {
                    RebuildGraphs();
                }

                // Re-runs the axis choice and the marker refresh even though the snapshot is never
                // the displayed graph.
                UpdateDisplayedGraph(updateActivePositionGraph: true);
            }
        }

        #endregion

        #region Snapshot Y graph

        /// <summary>
        /// Y-axis counterpart of SnapshotXSource with the same creation, reuse and removal rules.
        /// </summary>
        public object? SnapshotYSource
        {
            get => _snapshotYSource;
            set
            {
                if (value == _snapshotYSource) { return; }

                _snapshotYSource = value;
                OnPropertyChanged(nameof(SnapshotYSource));

                var oldSnapshotYGraph = _snapshotYGraph;
                if (_snapshotYSource is IEnumerable<CrossSectionPoint> crossSectionPoints)
                {
                    if (_snapshotYGraph == null)
                    {
                        _snapshotYGraph = new LineGraphViewModel()
                        {
                            Name = "SnapshotCrossSection",
                            StrokeColor = SnapshotColor
                        };
                    }
                    _snapshotYGraph.Points = new(crossSectionPoints.Select(p => new PointViewModel(p.X, p.Y)));
                }
                else
                {
                    _snapshotYGraph = null;
                }

                if (oldSnapshotYGraph != _snapshotYGraph)
                {
                    RebuildGraphs();
                }

                UpdateDisplayedGraph(updateActivePositionGraph: true);
            }
        }

        /// <summary>
        /// Recolors both snapshot graphs and is used for snapshot graphs created later.
        /// </summary>
        public Color SnapshotColor
        {
            get => _snapshotColor;
            set
            {
                if (value == _snapshotColor) { return; }

                _snapshotColor = value;
                OnPropertyChanged(nameof(SnapshotColor));

                if (_snapshotXGraph != null)
                {
                    _snapshotXGraph.StrokeColor = _snapshotColor;
                }

                if (_snapshotYGraph != null)
                {
                    _snapshotYGraph.StrokeColor = _snapshotColor;
                }
            }
        }

        #endregion

        /// <summary>
        /// Auto lets UpdateDisplayedGraph pick the axis from the data; XAxis or YAxis force it,
        /// even if that leaves the chart empty.
        /// </summary>
        public CrossSectionCoordinateAxis DisplayedAxis
        {
            get => _displayedAxis;
            set
            {
                if (value == _displayedAxis) { return; }

                _displayedAxis = value;
                OnPropertyChanged(nameof(DisplayedAxis));

                // No forced marker refresh: the marker is read again only if the displayed graph
                // instance changes.
                UpdateDisplayedGraph();
            }
        }

        public int? ActivePosition
        {
            get => _activePosition;
            set
            {
                if (value == _activePosition) { return; }

                _activePosition = value;
                OnPropertyChanged(nameof(ActivePosition));

                UpdateActivePositionGraph();
            }
        }

        /// <summary>
        /// The existing marker point is not recolored in place; when a marker graph exists, its
        /// point is recreated with the new color.
        /// </summary>
        public Color ActivePositionColor
        {
            get => _activePositionColor;
            set
            {
                if (value == _activePositionColor) { return; }

                _activePositionColor = value;
                OnPropertyChanged(nameof(ActivePositionColor));

                if (_activePositionGraph != null)
                {
                    UpdateActivePositionGraph();
                }
            }
        }

        #endregion
    }
}
