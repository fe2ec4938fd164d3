/*
 * Builds the graphs, limit lines, axis labels and title of a time-based trend chart from a single
 * source object. Setting TrendSource or ShowTrendPoints runs UpdateFromTrendSource, and so does
 * changing a point style while the scatter graph exists. That method turns either a plain sequence
 * of TrendPoint values or a double-valued ITrendResult into a line graph, an optional colored
 * scatter graph and five limit series. It then refreshes the title, and RebuildGraphs merges the
 * limit graphs with the trend graphs into Graphs only if a graph reference changed. X values are
 * OLE Automation date doubles, matching IsXDateTime, and labels and title are recomputed by
 * OnCultureChanged.
 */
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Model;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.WPF.Localization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Input;
using System.Windows.Media;
using ToleranceLevel = CALREFEN.Common.Constants.ToleranceLevel;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    /// <summary>
    /// Implements a view model for a trend chart.
    /// </summary>
    public class TrendChartViewModel : ChartViewModelBase
    {
        #region [private fields]

        /// <summary>
        /// Holds whatever was assigned to TrendSource; only an IEnumerable&lt;TrendPoint&gt; or an
        /// ITrendResult produces graphs, and any other value, null included, clears them.
        /// </summary>
        private object _trendSource;
        /// <summary>
        /// Line graph of the trend. For a TrendPoint sequence an existing instance is reused; for a
        /// trend result a new one is created on every update, and that difference decides whether
        /// RebuildGraphs runs.
        /// </summary>
        private LineGraphViewModel _trendGraph;
        /// <summary>
        /// Scatter graph of individual points, built only from a double trend result while
        /// ShowTrendPoints is true; whether it is null also decides if the point style setters
        /// trigger a rebuild.
        /// </summary>
        private ScatterGraphViewModel _trendPointGraph;

        /// <summary>
        /// The style and the two area colors are stored and announced here but are not applied to
        /// any graph in this class.
        /// </summary>
        private TrendGraphStyle _trendGraphStyle;
        private Color _trendPositiveAreaColor;
        private Color _trendNegativeAreaColor;
        private Color _trendColor = ChartDefaults.DefaultColor;
        private double _trendStrokeThickness = ChartDefaults.StrokeThickness;

        /// <summary>
        /// Used as the Y-axis label fallback and as the last title segment; null leaves both out.
        /// </summary>
        private CalculationType? _trendSourceType;
        private string _trendSourceTypeLabel;
        private string _trendSourceName;
        private bool _showTrendPoints;
        private ICommand _trendPointsClickCommand;
        /// <summary>
        /// Point colors and sizes per tolerance level; they are read only when the scatter graph is
        /// built, so a change means regenerating the points.
        /// </summary>
        private Color _undeterminedTrendPointColor = ChartDefaults.UndeterminedColor;
        private double _undeterminedTrendPointSize = ChartDefaults.PointSize;
        private Color _invalidTrendPointColor = ChartDefaults.InvalidColor;
        private double _invalidTrendPointSize = ChartDefaults.PointSize;
        private Color _normalTrendPointColor = ChartDefaults.DefaultColor;
        private double _normalTrendPointSize = ChartDefaults.PointSize;
        private Color _warningTrendPointColor = ChartDefaults.WarningColor;
        private double _warningTrendPointSize = ChartDefaults.PointSize;
        private Color _errorTrendPointColor = ChartDefaults.ErrorColor;
        private double _errorTrendPointSize = ChartDefaults.PointSize;

        /// <summary>
        /// Defaults to true, so the title includes the localized chart type text.
        /// </summary>
        private bool _showChartType = true;

        #endregion

        /// <summary>
        /// Gets or sets the data source for the trend graph.
        /// </summary>
        public object TrendSource
        {
            get => _trendSource;
            set
            {
                // For an object-typed property == compares references, so assigning a different
                // collection with the same content still triggers a full update.
                if (value == _trendSource)
                {
                    return;
                }

                _trendSource = value;
                OnPropertyChanged(nameof(TrendSource));
                UpdateFromTrendSource();
            }
        }

        /// <summary>
        /// Updates the view model data from the trend source. This can consist of a collection of trend points or a trend result.
        /// </summary>
        private void UpdateFromTrendSource()
        {
            // The old references are kept so the end of the method can tell whether Graphs must be
            // rebuilt; replacing a graph reference is the only change that triggers RebuildGraphs.
            var oldTrend = _trendGraph;
            var oldTrendPoints = _trendPointGraph;

            // A plain point sequence carries no tolerance data, so no scatter points and no limits
            // are produced here; the scatter graph, Limits.Source, name and type label keep their
            // previous values.
            if (_trendSource is IEnumerable<TrendPoint>)
            {
                // ??= keeps an existing line graph, so its color and thickness stay as the setters
                // last pushed them and only its Points are swapped; oldTrend then equals
                // _trendGraph, and RebuildGraphs is skipped unless the scatter reference changed.
                _trendGraph ??= new LineGraphViewModel
                {
                    Name = "Trend",
                    StrokeColor = TrendColor,
                    StrokeThickness = TrendStrokeThickness
                };

                // ToOADate turns each timestamp into a double count of days with the time of day
                // as the fraction, e.g. 06:00 adds .25 and 18:00 adds .75; the sequence is
                // enumerated once here and copied into a new collection.
                _trendGraph.Points = new ObservableCollection<PointViewModel>(((IEnumerable<TrendPoint>)_trendSource).Select(p => new PointViewModel(p.X.ToOADate(), p.Y)));
            }
            else if (_trendSource is ITrendResult trendResult)
            {
                var trendRes = trendResult.Value;
                // Only double elements are charted; any other element type clears the line, the
                // points and the limits.
                if (trendRes.ElementType == ResultType.DoubleTrendElement)
                {
                    // A fresh instance is created each time, unlike the sequence branch, so every
                    // update from a trend result changes the reference and leads to RebuildGraphs.
                    // Invalid elements get a null Y value, so the line keeps their timestamp but
                    // has no value there.
                    _trendGraph = new LineGraphViewModel
                    {
                        Name = "Trend",
                        StrokeColor = TrendColor,
                        StrokeThickness = TrendStrokeThickness,
                        Points = new ObservableCollection<PointViewModel>(trendRes.Elements.Cast<DoubleTrendElement>().Select(dte => new PointViewModel(dte.Timestamp.ToOADate(), dte.Tolerance == ToleranceLevel.Invalid ? (double?)null : dte.Data)))
                    };

                    // Points are built only while ShowTrendPoints is true; toggling it reruns this
                    // method through the property setter.
                    if (ShowTrendPoints)
                    {
                        // Invalid elements are filtered out before Select assigns Index, so i
                        // counts only the remaining points: for elements Ok, Invalid, Warning, the
                        // Warning point gets Index 1 although it is the third element. Color and
                        // size follow the tolerance: Ok uses the Normal settings, Warning and
                        // Error their own, and any other level gets the Undetermined settings. The
                        // current TrendPointsClickCommand is copied into each point.
                        _trendPointGraph = new ScatterGraphViewModel()
                        {
                            Name = "TrendPoints",
                            Points = new ObservableCollection<PointViewModel>(trendRes.Elements.Cast<DoubleTrendElement>().Where(dte => dte.Tolerance != ToleranceLevel.Invalid).Select((dte, i) =>
                                new ScatterPointViewModel(dte.Timestamp.ToOADate(), dte.Data)
                                {
                                    Color = dte.Tolerance == ToleranceLevel.Ok ? NormalTrendPointColor
                                          : dte.Tolerance == ToleranceLevel.Warning ? WarningTrendPointColor
                                          : dte.Tolerance == ToleranceLevel.Error ? ErrorTrendPointColor
                                          : dte.Tolerance == ToleranceLevel.Invalid ? InvalidTrendPointColor
                                          : UndeterminedTrendPointColor,
                                    Size = dte.Tolerance == ToleranceLevel.Ok ? NormalTrendPointSize
                                         : dte.Tolerance == ToleranceLevel.Warning ? WarningTrendPointSize
                                         : dte.Tolerance == ToleranceLevel.Error ? ErrorTrendPointSize
                                         : dte.Tolerance == ToleranceLevel.Invalid ? InvalidTrendPointSize
                                         : UndeterminedTrendPointSize,
                                    ClickCommand = TrendPointsClickCommand,
                                    Index = i
                                }))
                        };
                    }
                    else
                    {
                        // Clearing the reference here is what removes the points through
                        // RebuildGraphs when ShowTrendPoints is turned off.
                        _trendPointGraph = null;
                    }

                    // Each series is a deferred LINQ query over trendRes.Elements, so it is
                    // re-evaluated whenever it is enumerated rather than copied now; an element
                    // without EvaluationData yields a point with a null value at its timestamp.
                    var limits = new Limits()
                    {
                        UpperError = trendRes.Elements.Cast<DoubleTrendElement>().Select(dte => new NullablePoint(dte.Timestamp.ToOADate(), dte.EvaluationData?.MaxErrorValue)),
                        UpperWarning = trendRes.Elements.Cast<DoubleTrendElement>().Select(dte => new NullablePoint(dte.Timestamp.ToOADate(), dte.EvaluationData?.MaxWarningValue)),
                        Nominal = trendRes.Elements.Cast<DoubleTrendElement>().Select(dte => new NullablePoint(dte.Timestamp.ToOADate(), dte.EvaluationData?.NominalValue)),
                        LowerWarning = trendRes.Elements.Cast<DoubleTrendElement>().Select(dte => new NullablePoint(dte.Timestamp.ToOADate(), dte.EvaluationData?.MinWarningValue)),
                        LowerError = trendRes.Elements.Cast<DoubleTrendElement>().Select(dte => new NullablePoint(dte.Timestamp.ToOADate(), dte.EvaluationData?.MinErrorValue))
                    };

                    // Limit graphs reach Graphs only through RebuildGraphs; the constructor's
                    // GraphsChanged handler runs it whenever ChartLimitsViewModel raises that
                    // event.
                    Limits.Source = limits;

                    // Both go through their setters: the name refreshes the title, and the unit
                    // label calls OnCultureChanged, which recomputes YLabel; a null Info sets both
                    // to null.
                    TrendSourceName = trendResult.Info?.ResultLabel;
                    TrendSourceTypeLabel = trendResult.Info?.UnitLabel;
                }
                else
                {
                    // A non-double trend result clears the limits too, but leaves the name and
                    // type label as they were.
                    _trendGraph = null;
                    _trendPointGraph = null;
                    Limits.Source = null;
                }
            }
            else
            {
                // Any other source, null included, clears the two trend graphs but keeps
                // Limits.Source, the name and the type label.
                _trendGraph = null;
                _trendPointGraph = null;
            }

            // Runs after the graph fields are set, because UpdateTitle adds the name and type only
            // while _trendGraph is non-null.
            UpdateTitle();

            // Example: replacing a double trend result with null turns _trendGraph from an
            // instance into null, so Graphs is rebuilt with the limit graphs alone.
            if (oldTrend != _trendGraph || oldTrendPoints != _trendPointGraph)
            {
                RebuildGraphs();
            }
        }

        /// <summary>
        /// Gets or sets the trend graph style.
        /// </summary>
        public TrendGraphStyle TrendGraphStyle
        {
            get
            {
                return _trendGraphStyle;
            }
            set
            {
                if (value == _trendGraphStyle)
                {
                    return;
                }

                _trendGraphStyle = value;
                OnPropertyChanged(nameof(TrendGraphStyle));
            }
        }

        /// <summary>
        /// Gets or sets the color of the graph area above the nominal value.
        /// </summary>
        public Color TrendPositiveAreaColor
        {
            get
            {
                return _trendPositiveAreaColor;
            }
            set
            {
                if (value == _trendPositiveAreaColor)
                {
                    return;
                }

                _trendPositiveAreaColor = value;
                OnPropertyChanged(nameof(TrendPositiveAreaColor));
            }
        }

        /// <summary>
        /// Gets or sets the color of the graph area below the nominal value.
        /// </summary>
        public Color TrendNegativeAreaColor
        {
            get
            {
                return _trendNegativeAreaColor;
            }
            set
            {
                if (value == _trendNegativeAreaColor)
                {
                    return;
                }

                _trendNegativeAreaColor = value;
                OnPropertyChanged(nameof(TrendNegativeAreaColor));
            }
        }

        /// <summary>
        /// Gets or sets the color of the trend graph.
        /// </summary>
        public Color TrendColor
        {
            get
            {
                return _trendColor;
            }
            set
            {
                if (value == _trendColor)
                {
                    return;
                }

                _trendColor = value;
                OnPropertyChanged(nameof(TrendColor));

                // The existing line graph is updated in place and keeps its reference, so no
                // rebuild is needed; graphs created later read TrendColor when built.
                if (_trendGraph != null)
                {
                    _trendGraph.StrokeColor = _trendColor;
                }
            }
        }

        /// <summary>
        /// Gets or sets the stroke thickness of the trend graph.
        /// </summary>
        public double TrendStrokeThickness
        {
            get
            {
                return _trendStrokeThickness;
            }
            set
            {
                if (value == _trendStrokeThickness)
                {
                    return;
                }

                _trendStrokeThickness = value;
                OnPropertyChanged(nameof(TrendStrokeThickness));

                // Same in-place update as TrendColor, applied to the stroke thickness.
                if (_trendGraph != null)
                {
                    _trendGraph.StrokeThickness = _trendStrokeThickness;
                }
            }
        }

        /// <summary>
        /// Gets or sets the type of the trend data.
        /// </summary>
        public CalculationType? TrendSourceType
        {
            get
            {
                return _trendSourceType;
            }
            set
            {
                if (value == _trendSourceType)
                {
                    return;
                }

                _trendSourceType = value;
                OnPropertyChanged(nameof(TrendSourceType));
                // The type serves as the Y-axis label fallback and as a title segment, so
                // OnCultureChanged recomputes both.
                OnCultureChanged();
            }
        }

        /// <summary>
        /// Gets or sets the Type label of the trend data (describes the unit and not the performed calculation).
        /// </summary>
        public string TrendSourceTypeLabel
        {
            get
            {
                return _trendSourceTypeLabel;
            }
            set
            {
                if (value == _trendSourceTypeLabel)
                {
                    return;
                }

                _trendSourceTypeLabel = value;
                OnPropertyChanged(nameof(TrendSourceTypeLabel));
                // This label takes precedence over TrendSourceType for the Y axis;
                // OnCultureChanged also rebuilds the title.
                OnCultureChanged();
            }
        }

        /// <summary>
        /// Gets or sets the name of the trend.
        /// </summary>
        public string TrendSourceName
        {
            get
            {
                return _trendSourceName;
            }
            set
            {
                if (value == _trendSourceName)
                {
                    return;
                }

                _trendSourceName = value;
                OnPropertyChanged(nameof(TrendSourceName));
                // Only the title uses the name, and it appears there only while a trend line
                // exists.
                UpdateTitle();
            }
        }

        #region [scatter points]

        /// <summary>
        /// Gets or sets a value indicating whether to display individual trend points.
        /// </summary>
        public bool ShowTrendPoints
        {
            get
            {
                return _showTrendPoints;
            }
            set
            {
                if (value == _showTrendPoints)
                {
                    return;
                }

                _showTrendPoints = value;
                OnPropertyChanged(nameof(ShowTrendPoints));
                // The scatter graph is created or dropped only inside UpdateFromTrendSource, hence
                // the rerun; for a TrendPoint sequence the setting changes nothing.
                UpdateFromTrendSource();
            }
        }

        /// <summary>
        /// Gets or sets the command to be executed when a trend graph point is clicked.
        /// </summary>
        public ICommand TrendPointsClickCommand
        {
            get
            {
                return _trendPointsClickCommand;
            }
            set
            {
                if (value == _trendPointsClickCommand)
                {
                    return;
                }

                _trendPointsClickCommand = value;
                OnPropertyChanged(nameof(TrendPointsClickCommand));

                // Existing points received the old command when they were built, so it is
                // reassigned on each point directly instead of regenerating the graph; without a
                // scatter graph the new command is used at the next build.
                if (_trendPointGraph != null)
                {
                    foreach (ScatterPointViewModel point in _trendPointGraph.Points)
                    {
                        point.ClickCommand = _trendPointsClickCommand;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the color of points representing points with the tolerance level 'undetermined'.
        /// </summary>
        public Color UndeterminedTrendPointColor
        {
            get
            {
                return _undeterminedTrendPointColor;
            }
            set
            {
                if (value == _undeterminedTrendPointColor)
                {
                    return;
                }

                _undeterminedTrendPointColor = value;
                OnPropertyChanged(nameof(UndeterminedTrendPointColor));

                // Colors and sizes are baked into each point at build time, so a change
                // regenerates everything from the source, including a new line graph and a call to
                // RebuildGraphs; while no scatter graph exists the value is only stored for the
                // next build.
                if (_trendPointGraph != null)
                {
                    UpdateFromTrendSource();
                }
            }
        }

        /// <summary>
        /// Gets or sets the size of points representing points with the tolerance level 'undetermined'.
        /// </summary>
        public double UndeterminedTrendPointSize
        {
            get
            {
                return _undeterminedTrendPointSize;
            }
            set
            {
                if (value == _undeterminedTrendPointSize)
                {
                    return;
                }

                _undeterminedTrendPointSize = value;
                OnPropertyChanged(nameof(UndeterminedTrendPointSize));

                // Same rebuild rule as UndeterminedTrendPointColor: regenerate only while a
                // scatter graph exists.
                if (_trendPointGraph != null)
                {
                    UpdateFromTrendSource();
                }
            }
        }

        /// <summary>
        /// Gets or sets the color of points representing points with the tolerance level 'invalid'.
        /// </summary>
        public Color InvalidTrendPointColor
        {
            get
            {
                return _invalidTrendPointColor;
            }
            set
            {
                if (value == _invalidTrendPointColor)
                {
                    return;
                }

                _invalidTrendPointColor = value;
                OnPropertyChanged(nameof(InvalidTrendPointColor));

                if (_trendPointGraph != null)
                {
                    UpdateFromTrendSource();
                }
            }
        }

        /// <summary>
        /// Gets or sets the size of points representing points with the tolerance level 'invalid'.
        /// </summary>
        public double InvalidTrendPointSize
        {
            get
            {
                return _invalidTrendPointSize;
            }
            set
            {
                if (value == _invalidTrendPointSize)
                {
                    return;
                }

                _invalidTrendPointSize = value;
                OnPropertyChanged(nameof(InvalidTrendPointSize));

                if (_trendPointGraph != null)
                {
                    UpdateFromTrendSource();
                }
            }
        }

        /// <summary>
        /// Gets or sets the color of points representing points with the tolerance level 'normal'.
        /// </summary>
        public Color NormalTrendPointColor
        {
            get
            {
                return _normalTrendPointColor;
            }
            set
            {
                if (value == _normalTrendPointColor)
                {
                    return;
                }

                _normalTrendPointColor = value;
                OnPropertyChanged(nameof(NormalTrendPointColor));

                // Applies to elements whose tolerance is Ok; same rebuild rule as the other point
                // styles.
                if (_trendPointGraph != null)
                {
                    UpdateFromTrendSource();
                }
            }
        }

        /// <summary>
        /// Gets or sets the size of points representing points with the tolerance level 'normal'.
        /// </summary>
        public double NormalTrendPointSize
        {
            get
            {
                return _normalTrendPointSize;
            }
            set
            {
                if (value == _normalTrendPointSize)
                {
                    return;
                }

                _normalTrendPointSize = value;
                OnPropertyChanged(nameof(NormalTrendPointSize));

                // Size for elements whose tolerance is Ok; regenerates only while a scatter graph
                // exists.
                if (_trendPointGraph != null)
                {
                    UpdateFromTrendSource();
                }
            }
        }

        /// <summary>
        /// Gets or sets the color of points representing points with the tolerance level 'warning'.
        /// </summary>
        public Color WarningTrendPointColor
        {
            get
            {
                return _warningTrendPointColor;
            }
            set
            {
                if (value == _warningTrendPointColor)
                {
                    return;
                }

                _warningTrendPointColor = value;
                OnPropertyChanged(nameof(WarningTrendPointColor));

                // Applies to elements whose tolerance is Warning; same rebuild rule as the other
                // point styles.
                if (_trendPointGraph != null)
                {
                    UpdateFromTrendSource();
                }
            }
        }

        /// <summary>
        /// Gets or sets the size of points representing points with the tolerance level 'warning'.
        /// </summary>
        public double WarningTrendPointSize
        {
            get
            {
                return _warningTrendPointSize;
            }
            set
            {
                if (value == _warningTrendPointSize)
                {
                    return;
                }

                _warningTrendPointSize = value;
                OnPropertyChanged(nameof(WarningTrendPointSize));

                if (_trendPointGraph != null)
                {
                    UpdateFromTrendSource();
                }
            }
        }

        /// <summary>
        /// Gets or sets the color of points representing points with the tolerance level 'error'.
        /// </summary>
        public Color ErrorTrendPointColor
        {
            get
            {
                return _errorTrendPointColor;
            }
            set
            {
                if (value == _errorTrendPointColor)
                {
                    return;
                }

                _errorTrendPointColor = value;
                OnPropertyChanged(nameof(ErrorTrendPointColor));

                // Applies to elements whose tolerance is Error; same rebuild rule as the other
                // point styles.
                if (_trendPointGraph != null)
                {
                    UpdateFromTrendSource();
                }
            }
        }

        /// <summary>
        /// Gets or sets the size of points representing points with the tolerance level 'error'.
        /// </summary>
        public double ErrorTrendPointSize
        {
            get
            {
                return _errorTrendPointSize;
            }
            set
            {
                if (value == _errorTrendPointSize)
                {
                    return;
                }

                _errorTrendPointSize = value;
                OnPropertyChanged(nameof(ErrorTrendPointSize));

                if (_trendPointGraph != null)
                {
                    UpdateFromTrendSource();
                }
            }
        }
        #endregion

        /// <summary>
        /// Gets the limits graphs.
        /// </summary>
        public ChartLimitsViewModel Limits { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether the title shall describe the chart's type.
        /// </summary>
        public bool ShowChartType
        {
            get
            {
                return _showChartType;
            }
            set
            {
                if (value == _showChartType)
                {
                    return;
                }

                _showChartType = value;
                OnPropertyChanged(nameof(ShowChartType));
                // Both the chart type text and the " / " separator after the name depend on this
                // flag.
                UpdateTitle();
            }
        }

        public TrendChartViewModel()
            : base()
        {
            // Limits must exist before any source can be set, because UpdateFromTrendSource and
            // RebuildGraphs dereference it without a null check.
            Limits = new ChartLimitsViewModel
            {
                ExtendsToNegativeInfinity = true,
                ExtendsToPositiveInfinity = true
            };

            // This handler is the only path by which changed limit graphs reach Graphs.
            Limits.GraphsChanged += (s, e) =>
            {
                RebuildGraphs();
            };

            // Labels show hours and minutes only; "HH" is the 24-hour clock format.
            XLabelFormat = "HH:mm";
            // Marks X values as dates, matching the OLE Automation date doubles produced by
            // ToOADate in UpdateFromTrendSource.
            IsXDateTime = true;

            // Sets the initial axis labels and title; no source is set yet, so the title holds
            // only the chart type text and YLabel is null.
            OnCultureChanged();
        }

        /// <summary>
        /// Called when the application's culture has changed.
        /// </summary>
        protected override void OnCultureChanged()
        {
            // The X label is looked up by resource key on each call, so a culture change yields
            // the text in the new culture.
            XLabel = new LazyLocalizationString(LocalizedObjectOperation.GetString("CALREFEN.UI.WPF", "Text", "TimeAxisLabel"));
            // Precedence is a non-empty TrendSourceTypeLabel, else the description of
            // TrendSourceType, else null. For example, label "mm" with a type set gives "mm", and
            // an empty label with a type set gives that type's description.
            YLabel = !string.IsNullOrEmpty(TrendSourceTypeLabel) ? new LazyLocalizationString(TrendSourceTypeLabel) : TrendSourceType.HasValue ? new LazyLocalizationString(EnumDescriptionReflector.GetDescription(TrendSourceType.GetValueOrDefault(), true)) : null;
            UpdateTitle();
        }

        /// <summary>
        /// Updates the title.
        /// </summary>
        private void UpdateTitle()
        {
            // The title is built as plain text and then wrapped, so it must be rebuilt whenever
            // the name, type, flag, trend graph or culture changes.
            StringBuilder title = new StringBuilder();

            if (_trendGraph != null && _trendSourceName != null)
            {
                // Example: name "A", ShowChartType true and a type set give "A / <trend text> /
                // <type description>"; with ShowChartType false the same inputs give "A / <type
                // description>".
                title.Append(_trendSourceName + (ShowChartType ? " / " : string.Empty));
            }

            if (ShowChartType)
            {
                title.Append(LocalizedObjectOperation.GetString("CALREFEN.UI.WPF", "Text", "ChartTypeTrend"));
            }

            // Like the name, the type description is added only while a trend line exists.
            if (_trendGraph != null && _trendSourceType.HasValue)
            {
                title.Append(" / " + EnumDescriptionReflector.GetDescription(_trendSourceType.GetValueOrDefault(), true));
            }

            Title = new LazyLocalizationString(title.ToString());
        }

        /// <summary>
        /// Updates all graphs that shall be displayed.
        /// </summary>
        private void RebuildGraphs()
        {
            // Limits.Graphs may be null; an empty array then takes its place, so the collection
            // starts empty.
            var limitsGraphs = Limits.Graphs ?? new LineGraphViewModel[0];
            // A new collection is built on each call, in the order limit graphs, then trend line,
            // then scatter points.
            var graphs = new ObservableCollection<GraphViewModel>(limitsGraphs);

            if (_trendGraph != null)
            {
                graphs.Add(_trendGraph);
            }

            if (_trendPointGraph != null)
            {
                graphs.Add(_trendPointGraph);
            }

            // The new collection replaces Graphs as a whole; the old collection is not edited.
            Graphs = graphs;
        }
    }
}
