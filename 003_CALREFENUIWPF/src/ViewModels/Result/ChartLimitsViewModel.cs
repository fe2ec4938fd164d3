using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Model;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    /// <summary>
    /// The view model for an evaluation limits control.
    /// </summary>
    public class ChartLimitsViewModel : ViewModelBase
    {
        private double _strokeThickness = ChartDefaults.LimitsStrokeThickness;
        private StrokeStyle _strokeStyle = ChartDefaults.LimitsStrokeStyle;
        /// <summary>
        /// Lines are drawn continuously by default, so no gap points are inserted.
        /// </summary>
        private bool _displayContinuous = true;
        private Color _nominalColor = ChartDefaults.NominalColor;
        private Color _upperWarningColor = ChartDefaults.WarningColor;
        private Color _lowerWarningColor = ChartDefaults.WarningColor;
        private Color _upperErrorColor = ChartDefaults.ErrorColor;
        private Color _lowerErrorColor = ChartDefaults.ErrorColor;

        /// <summary>
        /// Gets the collection of <see cref="GraphViewModel"/>s for this limits view.
        /// </summary>
        public GraphViewModel[]? Graphs { get; private set; }

        /// <summary>
        /// Is raised whenever the underlying collection refers to another array.
        /// </summary>
        /// <remarks>
        /// Views should watch this event instead of listening for PropertyChanged.
        /// </remarks>
        public event EventHandler? GraphsChanged;

        /// <summary>
        /// Notifies listeners of the <see cref="GraphsChanged"/> event.
        /// </summary>
        public void InvokeGraphsChanged()
        {
            // Listeners receive null instead of EventArgs.Empty.
            GraphsChanged?.Invoke(this, null);
        }

        private bool _showNominalBand = false;

        /// <summary>
        /// Gets or sets if the nominal value should showed as a band or as ordinary curves.
        /// </summary>
        public bool ShowNominalBand
        {
            get
            {
                return _showNominalBand;
            }
            set
            {
                if (value == _showNominalBand)
                    return;
                _showNominalBand = value;
                OnPropertyChanged(nameof(ShowNominalBand));
                // try to update dependent controls
                if (_nominalGraph is not null)
                    _nominalGraph.IsVisible = !(ShowNominalBand);
            }
        }

        /// <summary>
        /// Refreshes the <see cref="Graphs"/> collection of this view model forgetting all bands that may have been added by the last <see cref="SetEvaluationBands"/> call.
        /// </summary>
        public void ResetEvaluationBands()
        {
            _bands = null;
            if (_nominalGraph is not null)
                _nominalGraph.IsVisible = !(ShowNominalBand);
            GraphViewModel[] lines = new[] { _nominalGraph, _upperWarningGraph, _lowerWarningGraph, _upperErrorGraph, _lowerErrorGraph }.Where(x => { return x is not null; }).ToArray();
            if (_bands is not null)
                Graphs = _bands.Concat(lines).ToArray();
            else
                Graphs = lines;
        }

        /// <summary>
        /// Updates the <see cref="Graphs"/> collection of this view model by generating entries from the <paramref name="exactTolerance"/>, colored bands between existing graphs (defined by a previous <see cref="SetEvaluationBands"/> call), and hiding already existing graphs if it was set that the nominal value is to be represented as a band (see <see cref="ShowNominalBand"/>).
        /// </summary>
        /// <param name="exactTolerance">The tolerance to use for the bands. Bands are only created if they have already been created as lines.</param>
        public void SetEvaluationBands(ResultTolerance? exactTolerance)
        {
            // Each call starts a fresh list, so bands from a previous call are discarded.
            _bands = new List<GraphViewModel>();
            // The nominal band is built only when ShowNominalBand is on and a tolerance is given.
            if (ShowNominalBand && exactTolerance is not null)
            {
                if (exactTolerance.Value.HasFlag(ResultTolerance.NominalValue))
                {
                    // The band needs at least one warning or error line to take its edges from.
                    if (_upperWarningGraph is not null || _upperErrorGraph is not null || _lowerWarningGraph is not null || _lowerErrorGraph is not null)
                    {
                        SingleColorBandGraphViewModel nominalBand = new SingleColorBandGraphViewModel();
                        nominalBand.Name = "Nominal";
                        // The upper edge of the nominal band is the upper warning line, or else
                        // the upper error line. If neither exists, the lowest present lower line
                        // is shifted up by 10000 in Y, so a point at Y 5 becomes 10005. This makes
                        // the band reach far above the data.
                        nominalBand.Points = _upperWarningGraph is not null ? _upperWarningGraph.Points : (_upperErrorGraph is not null ? _upperErrorGraph.Points : new System.Collections.ObjectModel.ObservableCollection<PointViewModel>((_lowerWarningGraph ?? _lowerErrorGraph)!.Points.Select(x => new PointViewModel(x.X, x.Y + 10000)))); // upper does never have NaN points, so these points won't be missed
                        // The lower edge mirrors the upper one: lower warning, then lower error,
                        // or else the present upper line shifted down by 10000. A point at Y 5
                        // becomes -9995.
                        nominalBand.Points2 = _lowerWarningGraph is not null ? _lowerWarningGraph.Points : (_lowerErrorGraph is not null ? _lowerErrorGraph.Points : new System.Collections.ObjectModel.ObservableCollection<PointViewModel>((_upperWarningGraph ?? _upperErrorGraph)!.Points.Select(x => new PointViewModel(x.X, x.Y - 10000)))); // same here
                        nominalBand.FillColor = NominalColor;
                        nominalBand.FillColorThemeEntryKey = "LimitNominalColor";
                        nominalBand.Opacity = 0.2;
                        _bands.Add(nominalBand);
                        // While the band is shown, the nominal line is hidden so the two do not
                        // overlap.
                        if (_nominalGraph is not null)
                            _nominalGraph.IsVisible = false;
                    }
                }
            }
            if (exactTolerance is not null)
            {
                if (exactTolerance.Value.HasFlag(ResultTolerance.UpperWarning))
                {
                    if (_upperWarningGraph is not null)
                    {
                        SingleColorBandGraphViewModel upperWarningBand = new SingleColorBandGraphViewModel();
                        upperWarningBand.Name = "UpperWarning";
                        upperWarningBand.Points = _upperWarningGraph.Points;
                        // The upper warning band reaches up to the upper error line, or else 10000
                        // above its own line.
                        upperWarningBand.Points2 = _upperErrorGraph is not null ? _upperErrorGraph.Points : new System.Collections.ObjectModel.ObservableCollection<PointViewModel>(_upperWarningGraph.Points.Select(x => new PointViewModel(x.X, x.Y + 10000))); // upper warning does never have NaN points, so these points won't be missed
                        upperWarningBand.FillColor = UpperWarningColor;
                        upperWarningBand.FillColorThemeEntryKey = "LimitWarningColor";
                        upperWarningBand.Opacity = 0.2;
                        _bands.Add(upperWarningBand);
                    }
                }
                if (exactTolerance.Value.HasFlag(ResultTolerance.LowerWarning))
                {
                    if (_lowerWarningGraph is not null)
                    {
                        SingleColorBandGraphViewModel lowerWarningBand = new SingleColorBandGraphViewModel();
                        lowerWarningBand.Name = "LowerWarning";
                        lowerWarningBand.Points = _lowerWarningGraph.Points;
                        // The lower warning band reaches down to the lower error line, or else
                        // 10000 below its own line.
                        lowerWarningBand.Points2 = _lowerErrorGraph is not null ? _lowerErrorGraph.Points : new System.Collections.ObjectModel.ObservableCollection<PointViewModel>(_lowerWarningGraph.Points.Select(x => new PointViewModel(x.X, x.Y - 10000))); // lower warning does never have NaN points, so these points won't be missed
                        lowerWarningBand.FillColor = LowerWarningColor;
                        lowerWarningBand.FillColorThemeEntryKey = "LimitWarningColor";
                        lowerWarningBand.Opacity = 0.2;
                        _bands.Add(lowerWarningBand);
                    }
                }
                if (exactTolerance.Value.HasFlag(ResultTolerance.UpperError))
                {
                    if (_upperErrorGraph is not null)
                    {
                        SingleColorBandGraphViewModel upperErrorBand = new SingleColorBandGraphViewModel();
                        upperErrorBand.Name = "UpperError";
                        upperErrorBand.Points = _upperErrorGraph.Points;
                        // Error bands have no outer line to stop at, so they reach 10000 beyond
                        // their own line.
                        upperErrorBand.Points2 = new System.Collections.ObjectModel.ObservableCollection<PointViewModel>(_upperErrorGraph.Points.Select(x => new PointViewModel(x.X, x.Y + 10000))); // upper error does never have NaN points, so these points won't be missed
                        upperErrorBand.FillColor = UpperErrorColor;
                        upperErrorBand.FillColorThemeEntryKey = "LimitErrorColor";
                        upperErrorBand.Opacity = 0.2;
                        _bands.Add(upperErrorBand);
                    }
                }
                if (exactTolerance.Value.HasFlag(ResultTolerance.LowerError))
                {
                    if (_lowerErrorGraph is not null)
                    {
                        SingleColorBandGraphViewModel lowerErrorBand = new SingleColorBandGraphViewModel();
                        lowerErrorBand.Name = "LowerError";
                        lowerErrorBand.Points = _lowerErrorGraph.Points;
                        lowerErrorBand.Points2 = new System.Collections.ObjectModel.ObservableCollection<PointViewModel>(_lowerErrorGraph.Points.Select(x => new PointViewModel(x.X, x.Y - 10000))); // lower error does never have NaN points, so these points won't be missed
                        lowerErrorBand.FillColor = LowerErrorColor;
                        lowerErrorBand.FillColorThemeEntryKey = "LimitErrorColor";
                        lowerErrorBand.Opacity = 0.2;
                        _bands.Add(lowerErrorBand);
                    }
                }
            }
            // Bands are placed before the lines in the array. This assignment raises neither
            // PropertyChanged nor GraphsChanged.
            GraphViewModel[] lines = new[] { _nominalGraph, _upperWarningGraph, _lowerWarningGraph, _upperErrorGraph, _lowerErrorGraph }.Where(x => { return x is not null; }).ToArray();
            if (_bands is not null)
                Graphs = _bands.Concat(lines).ToArray();
            else
                Graphs = lines;
        }

        private object? _source;
        private object? _nominalSource;
        private object? _upperWarningSource;
        private object? _lowerWarningSource;
        private object? _upperErrorSource;
        private object? _lowerErrorSource;
        private LineGraphViewModel? _nominalGraph;
        private LineGraphViewModel? _upperWarningGraph;
        private LineGraphViewModel? _lowerWarningGraph;
        private LineGraphViewModel? _upperErrorGraph;
        private LineGraphViewModel? _lowerErrorGraph;

        /// <summary>
        /// Gets or sets the object that is used to compute the data point values for the limit lines.
        /// </summary>
        /// <remarks>
        /// Supported sources are <see cref="Limits"/> and <see cref="SpectralEvaluationDescription"/>.
        /// Any other value removes all limit graphs.
        /// </remarks>
        public object? Source
        {
            get
            {
                return _source;
            }
            set
            {
                // Reference comparison: assigning the same object again does not recompute
                // anything.
                if (value == _source)
                    return;
                _source = value;
                OnPropertyChanged(nameof(Source));
                if (_source is Limits)
                {
                    var l = (Limits)_source;
                    bool graphChanged = false;
                    UpdateLimitSource(nameof(l.Nominal), ref _nominalSource, ref _nominalGraph, ref graphChanged, l.Nominal, NominalColor, "LimitNominalColor");
                    UpdateLimitSource(nameof(l.UpperWarning), ref _upperWarningSource, ref _upperWarningGraph, ref graphChanged, l.UpperWarning, UpperWarningColor, "LimitWarningColor");
                    UpdateLimitSource(nameof(l.LowerWarning), ref _lowerWarningSource, ref _lowerWarningGraph, ref graphChanged, l.LowerWarning, LowerWarningColor, "LimitWarningColor");
                    UpdateLimitSource(nameof(l.UpperError), ref _upperErrorSource, ref _upperErrorGraph, ref graphChanged, l.UpperError, UpperErrorColor, "LimitErrorColor");
                    UpdateLimitSource(nameof(l.LowerError), ref _lowerErrorSource, ref _lowerErrorGraph, ref graphChanged, l.LowerError, LowerErrorColor, "LimitErrorColor");
                    if (graphChanged)
                    {
                        // Only the line graphs are listed here; bands from an earlier
                        // SetEvaluationBands call are not included.
                        Graphs = new LineGraphViewModel?[] { _nominalGraph, _upperWarningGraph, _lowerWarningGraph, _upperErrorGraph, _lowerErrorGraph }.OfType<GraphViewModel>().ToArray();
                        OnPropertyChanged(nameof(Graphs));
                        InvokeGraphsChanged();
                    }
                }
                else if (_source is SpectralEvaluationDescription)
                {
                    var l = (SpectralEvaluationDescription)_source;
                    bool graphChanged = false;
                    // X values come from the first line of the wavelength array and Y values from
                    // Data[0], paired by index, so both must have at least as many entries.
                    UpdateLimitSource("Nominal", ref _nominalSource, ref _nominalGraph, ref graphChanged, l.NominalValue is null ? null : (l.NominalValue!.WavelengthArray!.GetLine(0)).Select((x, i) => { return new CALREFEN.Toolkit.Model.NullablePoint(x, ((CALREFEN.Common.Data.SpectralArgument)l.NominalValue!).Data[0]![i]); }), NominalColor, "LimitNominalColor");
                    UpdateLimitSource("UpperWarning", ref _upperWarningSource, ref _upperWarningGraph, ref graphChanged, l.MaxWarningValue is null ? null : (l.MaxWarningValue!.WavelengthArray!.GetLine(0)).Select((x, i) => { return new CALREFEN.Toolkit.Model.NullablePoint(x, ((CALREFEN.Common.Data.SpectralArgument)l.MaxWarningValue!).Data[0]![i]); }), UpperWarningColor, "LimitWarningColor");
                    UpdateLimitSource("LowerWarning", ref _lowerWarningSource, ref _lowerWarningGraph, ref graphChanged, l.MinWarningValue is null ? null : (l.MinWarningValue!.WavelengthArray!.GetLine(0)).Select((x, i) => { return new CALREFEN.Toolkit.Model.NullablePoint(x, ((CALREFEN.Common.Data.SpectralArgument)l.MinWarningValue!).Data[0]![i]); }), LowerWarningColor, "LimitWarningColor");
                    UpdateLimitSource("UpperError", ref _upperErrorSource, ref _upperErrorGraph, ref graphChanged, l.MaxErrorValue is null ? null : (l.MaxErrorValue!.WavelengthArray!.GetLine(0)).Select((x, i) => { return new CALREFEN.Toolkit.Model.NullablePoint(x, ((CALREFEN.Common.Data.SpectralArgument)l.MaxErrorValue!).Data[0]![i]); }), UpperErrorColor, "LimitErrorColor");
                    UpdateLimitSource("LowerError", ref _lowerErrorSource, ref _lowerErrorGraph, ref graphChanged, l.MinErrorValue is null ? null : (l.MinErrorValue!.WavelengthArray!.GetLine(0)).Select((x, i) => { return new CALREFEN.Toolkit.Model.NullablePoint(x, ((CALREFEN.Common.Data.SpectralArgument)l.MinErrorValue!).Data[0]![i]); }), LowerErrorColor, "LimitErrorColor");
                    if (graphChanged)
                    {
                        // Unlike the Limits branch, this keeps the bands from the last
                        // SetEvaluationBands call in front of the lines.
                        GraphViewModel[] lines = new GraphViewModel?[] { _nominalGraph, _upperWarningGraph, _lowerWarningGraph, _upperErrorGraph, _lowerErrorGraph }.Where(x => { return x is not null; }).ToArray()!;
                        if (_bands is not null)
                            Graphs = _bands.Concat(lines).ToArray();
                        else
                            Graphs = lines;
                        OnPropertyChanged(nameof(Graphs));
                        InvokeGraphsChanged();
                    }
                }
                else
                {
                    // Every source type other than Limits or SpectralEvaluationDescription clears
                    // all graphs and their cached sources.
                    _nominalGraph = null;
                    _nominalSource = null;
                    _upperWarningGraph = null;
                    _upperWarningSource = null;
                    _lowerWarningGraph = null;
                    _lowerWarningSource = null;
                    _upperErrorGraph = null;
                    _upperErrorSource = null;
                    _lowerErrorGraph = null;
                    _lowerErrorSource = null;
                    Graphs = null;
                    OnPropertyChanged(nameof(Graphs));
                    InvokeGraphsChanged();
                }
            }
        }

        private List<GraphViewModel>? _bands;

        private void UpdateLimitSource(string name, ref object? source, ref LineGraphViewModel? graph, ref bool graphChanged, object? limit, Color color, string? colorThemeEntryKey = null)
        {
            // This is a reference comparison. Passing the same limit object again, even with
            // changed contents, leaves the graph untouched.
            if (source == limit)
                return;
            source = limit;
            var oldGraph = graph;
            // Anything that is not a sequence of NullablePoint, including null, removes this
            // limit's graph.
            if (source is IEnumerable<CALREFEN.Toolkit.Model.NullablePoint>)
            {
                // Style, colour, theme keys, infinity extension and auto-range flags are copied
                // only when the graph is created. Later changes reach it through the property
                // setters, and a reused graph keeps its settings.
                if (graph is null)
                    graph = new LineGraphViewModel() { Name = name, StrokeColor = color, StrokeColorThemeEntryKey = colorThemeEntryKey, StrokeStyle = StrokeStyle, StrokeStyleThemeEntryKey = colorThemeEntryKey is null ? null : "LimitLineStyle", StrokeThickness = StrokeThickness, StrokeThicknessThemeEntryKey = colorThemeEntryKey is null ? null : "LimitLineThickness", ExtendsToNegativeInfinity = ExtendsToNegativeInfinity, ExtendsToPositiveInfinity = ExtendsToPositiveInfinity, IncludeInXAutoRangeComputations = IncludeInAutoRangeComputations, IncludeInYAutoRangeComputations = IncludeInAutoRangeComputations };
                // A missing X becomes NaN, while Y keeps its null so the renderer can break the
                // line there.
                var points = new System.Collections.ObjectModel.ObservableCollection<PointViewModel>(((IEnumerable<CALREFEN.Toolkit.Model.NullablePoint>)source).Select(p => { return new PointViewModel(p.X.GetValueOrDefault(double.NaN), p.Y); }));
                // With DisplayContinuous off, a point with a null Y is inserted between neighbours
                // whose Y values differ. For Y values 1, 1, 2 the result is 1, 1, gap, 2, so level
                // changes are drawn as separate segments instead of a connecting slope.
                if (!DisplayContinuous)
                    for (int i = 1; i < points.Count; ++i)
                    {
                        var p1 = points[i - 1];
                        var p2 = points[i];
                        if (p1.Y.HasValue && p2.Y.HasValue && !(p1.Y == p2.Y))
                        {
                            points.Insert(i, new PointViewModel(p1.X, null));
                            // This skips over the inserted gap point so it is not compared with
                            // its neighbours.
                            ++i;
                        }
                    }
                graph.Points = points;
            }
            else
                graph = null;
            // This flag is only set when the graph instance itself is replaced, created or
            // dropped. When an existing graph just receives new Points, it stays false, so the
            // caller does not rebuild Graphs.
            graphChanged |= !(oldGraph == graph);
        }

        /// <summary>
        /// Gets or sets if the last limit horizontal limit line is supposed to extend to negative infinity.
        /// </summary>
        /// <remarks>
        /// This value is passed to the <see cref="GraphViewModel"/>s used to realize the graph.
        /// </remarks>
        public bool ExtendsToNegativeInfinity
        {
            get
            {
                return _extendsToNegativeInfinity;
            }
            set
            {
                if (value == _extendsToNegativeInfinity)
                    return;
                _extendsToNegativeInfinity = value;
                OnPropertyChanged(nameof(ExtendsToNegativeInfinity));
                // Only line graphs receive this value; bands keep theirs.
                if (Graphs is not null)
                    foreach (var g in Graphs.OfType<LineGraphViewModel>())
                        g.ExtendsToNegativeInfinity = _extendsToNegativeInfinity;
            }
        }

        private bool _extendsToNegativeInfinity;

        /// <summary>
        /// Gets or sets if the last limit horizontal limit line is supposed to extend to positive infinity.
        /// </summary>
        /// <remarks>
        /// This value is passed to the <see cref="GraphViewModel"/>s used to realize the graph.
        /// </remarks>
        public bool ExtendsToPositiveInfinity
        {
            get
            {
                return _extendsToPositiveInfinity;
            }
            set
            {
                if (value == _extendsToPositiveInfinity)
                    return;
                _extendsToPositiveInfinity = value;
                OnPropertyChanged(nameof(ExtendsToPositiveInfinity));
                if (Graphs is not null)
                    foreach (var g in Graphs.OfType<LineGraphViewModel>())
                        g.ExtendsToPositiveInfinity = _extendsToPositiveInfinity;
            }
        }

        private bool _extendsToPositiveInfinity;

        /// <summary>
        /// Gets or sets if the bands that the limits describe are supposed to be part of the auto ranging.
        /// </summary>
        /// <remarks>
        /// This value is passed to the <see cref="ChartLimitsViewModel.Graphs"/>s used to realize the graph.
        /// </remarks>
        public bool IncludeInAutoRangeComputations
        {
            get
            {
                return _includeInAutoRangeComputations;
            }
            set
            {
                if (value == _includeInAutoRangeComputations)
                    return;
                _includeInAutoRangeComputations = value;
                OnPropertyChanged(nameof(IncludeInAutoRangeComputations));
                if (this.Graphs is not null)
                    foreach (var g in this.Graphs)
                    {
                        // Unlike the stroke settings, this is applied to every graph, bands
                        // included.
                        g.IncludeInXAutoRangeComputations = g.IncludeInYAutoRangeComputations = _includeInAutoRangeComputations;
                    }
            }
        }

        private bool _includeInAutoRangeComputations;

        /// <summary>
        /// Gets or sets the stroke thickness for the limit lines.
        /// </summary>
        public double StrokeThickness
        {
            get
            {
                return _strokeThickness;
            }
            set
            {
                if (value == _strokeThickness)
                    return;
                _strokeThickness = value;
                OnPropertyChanged(nameof(StrokeThickness));
                if (Graphs is not null)
                    foreach (var g in Graphs.OfType<LineGraphViewModel>())
                        g.StrokeThickness = _strokeThickness;
            }
        }

        /// <summary>
        /// Gets or sets the stroke style used for the limit lines.
        /// </summary>
        public StrokeStyle StrokeStyle
        {
            get
            {
                return _strokeStyle;
            }
            set
            {
                if (value == _strokeStyle)
                    return;
                _strokeStyle = value;
                OnPropertyChanged(nameof(StrokeStyle));
                if (Graphs is not null)
                    foreach (var g in Graphs.OfType<LineGraphViewModel>())
                        g.StrokeStyle = _strokeStyle;
            }
        }

        /// <summary>
        /// Gets or sets if the curves that represent the limits are supposed to be displayed continuous or rather not to connect points where the argument is not strictly increasing (or not strictly decreasing).
        /// </summary>
        public bool DisplayContinuous
        {
            get
            {
                return _displayContinuous;
            }
            set
            {
                if (value == _displayContinuous)
                    return;
                _displayContinuous = value;
                // This only affects graphs whose points are built after the change; existing
                // points are not rebuilt.
                OnPropertyChanged(nameof(DisplayContinuous));
            }
        }

        /// <summary>
        /// Gets or sets the color that is used by the nominal value limit.
        /// </summary>
        public Color NominalColor
        {
            get
            {
                return _nominalColor;
            }
            set
            {
                if (value == _nominalColor)
                    return;
                _nominalColor = value;
                OnPropertyChanged(nameof(NominalColor));
                // Only the line's stroke changes. A nominal band built earlier keeps its previous
                // fill colour until SetEvaluationBands runs again.
                if (_nominalGraph is not null)
                    _nominalGraph.StrokeColor = _nominalColor;
            }
        }

        /// <summary>
        /// Gets or sets the color that is used by the upper warning limit.
        /// </summary>
        public Color UpperWarningColor
        {
            get
            {
                return _upperWarningColor;
            }
            set
            {
                if (value == _upperWarningColor)
                    return;
                _upperWarningColor = value;
                OnPropertyChanged(nameof(UpperWarningColor));
                if (_upperWarningGraph is not null)
                    _upperWarningGraph.StrokeColor = _upperWarningColor;
            }
        }

        /// <summary>
        /// Gets or sets the color that is used by the lower warning limit.
        /// </summary>
        public Color LowerWarningColor
        {
            get
            {
                return _lowerWarningColor;
            }
            set
            {
                if (value == _lowerWarningColor)
                    return;
                _lowerWarningColor = value;
                OnPropertyChanged(nameof(LowerWarningColor));
                if (_lowerWarningGraph is not null)
                    _lowerWarningGraph.StrokeColor = _lowerWarningColor;
            }
        }

        /// <summary>
        /// Gets or sets the color that is used by the upper error limit.
        /// </summary>
        public Color UpperErrorColor
        {
            get
            {
                return _upperErrorColor;
            }
            set
            {
                if (value == _upperErrorColor)
                    return;
                _upperErrorColor = value;
                OnPropertyChanged(nameof(UpperErrorColor));
                if (_upperErrorGraph is not null)
                    _upperErrorGraph.StrokeColor = _upperErrorColor;
            }
        }

        /// <summary>
        /// Gets or sets the color that is used by the lower error limit.
        /// </summary>
        public Color LowerErrorColor
        {
            get
            {
                return _lowerErrorColor;
            }
            set
            {
                if (value == _lowerErrorColor)
                    return;
                _lowerErrorColor = value;
                OnPropertyChanged(nameof(LowerErrorColor));
                if (_lowerErrorGraph is not null)
                    _lowerErrorGraph.StrokeColor = _lowerErrorColor;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ChartLimitsViewModel"/> class.
        /// </summary>
        public ChartLimitsViewModel()
            : base()
        {
        }
    }
}
