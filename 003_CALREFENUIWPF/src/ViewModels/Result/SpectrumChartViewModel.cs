/*
 * Turns measurement data of several shapes (snapshots, point lists, raw spectra, spectrum results,
 * spectrum arrays, result lists and channel scans) into line graphs for a spectrum chart. It also
 * maintains limit bands, delta graphs, title, axis labels, validity and an information popup.
 * Setting CurrentSpectraSource or SnapshotSpectraSource runs HandleSpectraSourceUpdate, which
 * fills that source's object-to-graph dictionary, links at most one result to the limits,
 * refreshes Validity and calls RebuildGraphs; UpdateDeltaGraphs then derives DeltaGraphs from the
 * current source according to DeltaDisplay. RebuildGraphs applies legend selection and rebuilds
 * Graphs in a fixed order, while the culture hook refreshes title and labels from the SourceInfo
 * captured for the current source.
 */
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Math.Calculation;
using CALREFEN.Platform.Windows.Toolkit.Product;
using CALREFEN.Toolkit.Product;
using CALREFEN.Toolkit.ResultView;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.Localization;
using CALREFEN.UI.WPF.ViewModels.Popup;
using CALREFEN.UI.WPF.ViewModels.ResultView;
using CALREFEN.UI.WPF.ViewModels.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Media;

namespace CALREFEN.UI.WPF.ViewModels.Result;

public class SpectrumChartViewModel : ChartViewModelBase
{
    public SpectrumChartViewModel()
    {
        YAxisSamplingMode = ChartAxisSamplingMode.KeepExtremes;
        Limits = new ChartLimitsViewModel();
        // Subscribing here means any change to the limit graphs, not only a source change,
        // rebuilds the combined Graphs collection so limit lines stay in sync with the spectra.
        Limits.GraphsChanged += (s, e) => RebuildGraphs();

        // Each instance gets its own fresh Guid string; the property stays settable, so a caller
        // may replace it after construction.
        UniqueId = Guid.NewGuid().ToString();
        // OnCultureChanged is sealed in this class, so this constructor call cannot reach a
        // derived override. With no source yet, it yields an empty title, the generic wavelength X
        // label and an empty Y label.
        OnCultureChanged();
    }

    /// <summary>
    /// Accepts any shape HandleSpectraSourceUpdate recognises; anything else, including null,
    /// clears the current graphs. The check below compares object references, so assigning the same
    /// list instance again does nothing even if its contents changed, and a caller must assign a
    /// new instance to force a redraw.
    /// </summary>
    public object? CurrentSpectraSource
    {
        get => _currentSpectraSource;
        set
        {
            if (value == _currentSpectraSource) return;
            _currentSpectraSource = value;
            OnPropertyChanged(nameof(CurrentSpectraSource));
            // Order matters here: the returned SourceInfo must be stored before OnCultureChanged
            // reads it for title and labels, and UpdateDeltaGraphs reads the new source
            // afterwards. Only the current source passes a limits dictionary, so only it can link
            // a result to the limits.
            CurrentSpectraSourceInfo = HandleSpectraSourceUpdate("CurrentSpectrum", _currentSpectraSource, CurrentSpectrumToGraph, CurrentSpectrumToLimits, _currentSpectraColor, _currentSpectraStrokeThickness, _currentSpectraFillMode, _currentSpectraFillColor, null);
            UpdateDeltaGraphs();
            OnCultureChanged();
        }
    }
    /// <summary>
    /// Passed to ResultValidityViewModel.Create on every result-bearing source update; changing it
    /// alone does not recompute Validity until the next source update.
    /// </summary>
    public IResultTraceDataSource? TraceDataSource { get; set; }

    public ResultValidityViewModel? Validity
    {
        get => _validity;
        set
        {
            if (value == _validity) return;
            _validity = value;
            OnPropertyChanged(nameof(Validity));
        }
    }
    /// <summary>
    /// Recolours graphs already built for the current source in place; graphs built later receive
    /// the colour through the color argument of HandleSpectraSourceUpdate. The fill mode and fill
    /// colour setters below follow the same pattern.
    /// </summary>
    public Color CurrentSpectraColor
    {
        get => _currentSpectraColor;
        set
        {
            if (value == _currentSpectraColor) return;
            _currentSpectraColor = value;
            OnPropertyChanged(nameof(CurrentSpectraColor));
            foreach (var graph in CurrentSpectrumToGraph.Values)
            {
                graph.StrokeColor = _currentSpectraColor;
            }
        }
    }
    public LineGraphFillMode CurrentSpectraFillMode
    {
        get => _currentSpectraFillMode;
        set
        {
            if (value == _currentSpectraFillMode) return;
            _currentSpectraFillMode = value;
            OnPropertyChanged(nameof(CurrentSpectraFillMode));
            foreach (var graph in CurrentSpectrumToGraph.Values)
            {
                graph.FillMode = _currentSpectraFillMode;
            }
        }
    }
    public Color CurrentSpectraFillColor
    {
        get => _currentSpectraFillColor;
        set
        {
            if (value == _currentSpectraFillColor) return;
            _currentSpectraFillColor = value;
            OnPropertyChanged(nameof(CurrentSpectraFillColor));
            foreach (var graph in CurrentSpectrumToGraph.Values)
            {
                graph.FillColor = _currentSpectraFillColor;
            }
        }
    }

    private object? _currentSpectraSource;
    /// <summary>
    /// Name and types of the current source as last returned by HandleSpectraSourceUpdate. It is
    /// null for snapshots, point lists, result lists without spectra and unrecognised or null
    /// sources, in which case UpdateTitle produces an empty title and UpdateAxisLabels falls back
    /// to the generic labels.
    /// </summary>
    protected SourceInfo? CurrentSpectraSourceInfo;
    private ResultValidityViewModel? _validity;

    // EXTENDED SPECTRUM to LINEGRAPH (may contain several spectra and channelscans)
    protected readonly IDictionary<object, LineGraphViewModel> CurrentSpectrumToGraph = new Dictionary<object, LineGraphViewModel>();
    // EXTENDED SPECTRUM to EXTENDED ARRAY (more than one array might be available, but only a single link to a limit)
    protected readonly IDictionary<object, object> CurrentSpectrumToLimits = new Dictionary<object, object>();

    private Color _currentSpectraColor = ChartDefaults.DefaultColor;
    private readonly double _currentSpectraStrokeThickness = ChartDefaults.StrokeThickness;
    private Color _currentSpectraFillColor = Colors.DimGray;
    private LineGraphFillMode _currentSpectraFillMode;

    /// <summary>
    /// Uses the same dispatch as the current source but without a limits dictionary, so a snapshot
    /// never becomes the limit source. Its SourceInfo is discarded, so title and axis labels keep
    /// describing the current source. UpdateDeltaGraphs runs afterwards because the Snapshot delta
    /// mode reads this field.
    /// </summary>
    public object? SnapshotSpectraSource
    {
        get => _snapshotSpectraSource;
        set
        {
            if (value == _snapshotSpectraSource) return;
            _snapshotSpectraSource = value;
            OnPropertyChanged(nameof(SnapshotSpectraSource));

            HandleSpectraSourceUpdate("SnapshotSpectrum", _snapshotSpectraSource, SnapshotSpectrumToGraph, null, _snapshotSpectraColor, _snapshotSpectraStrokeThickness, _snapshotSpectraFillMode, _snapshotSpectraColor, null);
            UpdateDeltaGraphs();
        }
    }

    protected readonly IDictionary<object, LineGraphViewModel> SnapshotSpectrumToGraph = new Dictionary<object, LineGraphViewModel>();
    private object? _snapshotSpectraSource;
    private readonly Color _snapshotSpectraColor = ChartDefaults.SnapshotColor;
    private readonly double _snapshotSpectraStrokeThickness = ChartDefaults.StrokeThickness;
    private readonly LineGraphFillMode _snapshotSpectraFillMode;

    /// <summary>
    /// Static, so it is created once and shared by all instances. Every additional-point graph
    /// carries this same id, so a single legend entry with this id shows or hides all of them
    /// together.
    /// </summary>
    public static readonly Guid AdditionalPointResultId = Guid.NewGuid();

    private List<IResult>? _resultsFromAdditionalPoints;

    public List<IResult>? ResultsFromAdditionalPoints
    {
        get => _resultsFromAdditionalPoints;
        set
        {
            if (value == _resultsFromAdditionalPoints) return;
            _resultsFromAdditionalPoints = value;
            OnPropertyChanged(nameof(ResultsFromAdditionalPoints));
            // Only ISpectrumResult items become graphs; other results are ignored. Styling comes
            // solely from theme keys. A null list yields an empty list, so RebuildGraphs can
            // always concatenate it. The new graphs reach Graphs when RebuildGraphs runs, which
            // this setter does not call.
            ResultsFromAdditionalPointsGraphs = _resultsFromAdditionalPoints?.OfType<ISpectrumResult>().Select(x => new LineGraphViewModel
            {
                ResultId = AdditionalPointResultId,
                StrokeColorThemeEntryKey = "AdditionalPointResultColor",
                StrokeStyleThemeEntryKey = "AdditionalPointResultLineStyle",
                StrokeThicknessThemeEntryKey = "AdditionalPointResultLineThickness",
                Points = ConvertToPoints(x.Value)
            }).ToList<GraphViewModel>() ?? new List<GraphViewModel>();
        }
    }

    protected List<GraphViewModel> ResultsFromAdditionalPointsGraphs = new();

    private Dictionary<Guid, SpectralEvaluationDescription> _defaultLimits = new();

    /// <summary>
    /// Used as the limit source only when the current source has no linked result; reassigning
    /// reruns that choice. Comparison is by reference, so editing the same dictionary in place does
    /// not trigger an update.
    /// </summary>
    public Dictionary<Guid, SpectralEvaluationDescription> DefaultLimits
    {
        get => _defaultLimits;
        set
        {
            if (value == _defaultLimits) return;
            _defaultLimits = value;
            OnPropertyChanged(nameof(DefaultLimits));
            UpdateLimitsForEmptyOrNoLimits();
        }
    }

    /// <summary>
    /// Chooses what the limits view shows. A result linked from the current source wins; otherwise
    /// a single default description is used.
    /// </summary>
    private void UpdateLimitsForEmptyOrNoLimits()
    {
        var dict = _defaultLimits;
        // Every branch of HandleSpectraSourceUpdate clears this dictionary before adding at most
        // one entry, so the first value is the single linked result. On an empty dictionary
        // FirstOrDefault yields a default pair whose Value is null. It always reads the current
        // source's links, even during a snapshot update.
        var firstValue = CurrentSpectrumToLimits.FirstOrDefault().Value as IResult;
        if (firstValue is not null)
        {
            Limits.Source = firstValue.EvaluationData;
            if (firstValue.EvaluationData is SpectralEvaluationDescription { IsEnabled: true } spectralEvalDesc &&
                firstValue is ISpectrumResult spectrum)
            {
                // ExactTolerance is computed once and stored on the description object itself, so
                // later calls, and any other holder of the same description, reuse it instead of
                // evaluating the spectrum again.
                if (!spectralEvalDesc.ExactTolerance.HasValue)
                    spectralEvalDesc.ExactTolerance = spectralEvalDesc.EvaluateExact(spectrum.Value);

                Limits.SetEvaluationBands(spectralEvalDesc.ExactTolerance);
            }
            else
            {
                // A linked result without an enabled spectral evaluation still becomes
                // Limits.Source but shows no evaluation bands.
                Limits.ResetEvaluationBands();
            }
        }
        else
        {
            // Example: with one default entry, that description is shown; with zero or two entries
            // there is no single choice, so Limits.Source becomes null.
            Limits.Source = dict.Count == 1
                ? dict.Values.First()
                : null;
        }
    }

    /// <summary>
    /// Created once in the constructor and never replaced, so the GraphsChanged subscription made
    /// there stays valid for the object's lifetime.
    /// </summary>
    public ChartLimitsViewModel Limits { get; }

    public List<GraphViewModel>? DeltaGraphs
    {
        get => _deltaGraphs;
        set
        {
            if (value == _deltaGraphs) return;
            _deltaGraphs = value;
            OnPropertyChanged(nameof(DeltaGraphs));
            // Delta graphs are kept apart from Graphs, so the base notification is raised here for
            // views that draw them.
            OnGraphsChanged();
        }
    }

    /// <summary>
    /// Derives difference spectra from the current source and draws them on the Delta axis. Only a
    /// source that is a List&lt;IResult&gt; qualifies; a single result, an array result or a raw
    /// spectrum gives no deltas. Within the list, results sharing an id form a group whose first
    /// element is the current one, matching the grouping HandleSpectraSourceUpdate uses.
    /// </summary>
    protected void UpdateDeltaGraphs()
    {
        var currentSpectrumSource = CurrentSpectraSource as List<IResult>;
        if (currentSpectrumSource == null)
        {
            DeltaGraphs = null;
            return;
        }

        string colorThemeKey;
        List<Tuple<Guid, Spectrum>> deltas;
        try
        {
            switch (DeltaDisplay)
            {
                // Each group contributes its first result's difference to the nominal of its own
                // SpectralEvaluationDescription. Groups whose first result has no such
                // description, or whose DeltaNominal returns null, are dropped.
                case SpectrumDeltaDisplay.Nominal:
                    deltas = currentSpectrumSource.OfType<ISpectrumResult>()
                        .GroupBy(ResultExtensions.GetResultOrEmptyId)
                        .Select(x => new { Spectrum = x.First(), DeltaNominal = x.First().EvaluationData is SpectralEvaluationDescription description ? description.DeltaNominal(x.First().Value) : null })
                        .Where(x => x.DeltaNominal != null)
                        .Select(x => new Tuple<Guid, Spectrum>(x.Spectrum.GetResultOrEmptyId(), x.DeltaNominal!))
                        .ToList();
                    colorThemeKey = "DeltaNominalZeroLineColor";
                    break;
                // Example: a group [r0, r1, r2] yields r0.Value - r1.Value keyed by r0's id; r2 is
                // ignored, and a group with a single element yields nothing.
                case SpectrumDeltaDisplay.Previous:
                    // Consider all lists with more than one item and then the first two consecutive items in this list
                    deltas = currentSpectrumSource.OfType<ISpectrumResult>()
                        .GroupBy(ResultExtensions.GetResultOrEmptyId)
                        .Select(x => x.ToList())
                        .Where(x => x.Count >= 2)
                        .Select(x => new Tuple<Guid, Spectrum>(x[0].GetResultOrEmptyId(), x[0].Value - x[1].Value))
                        .ToList();
                    colorThemeKey = "DeltaPreviousZeroLineColor";
                    break;
                case SpectrumDeltaDisplay.Snapshot:
                    // The snapshot's data may be either an ISpectrumResult or a bare Spectrum. Any
                    // other snapshot data, or a snapshot source that is not a Snapshot, leaves no
                    // reference and clears the deltas.
                    var snapshot = _snapshotSpectraSource as Snapshot;
                    var snapshotSpectrum = (snapshot?.Data as ISpectrumResult)?.Value ?? snapshot?.Data as Spectrum;
                    if (snapshotSpectrum == null)
                    {
                        DeltaGraphs = null;
                        return;
                    }
                    // Note: Allow multiple spectra in source from result lists
                    var spectra = ((IEnumerable<IResult>)currentSpectrumSource)
                        .OfType<ISpectrumResult>()
                        .GroupBy(ResultExtensions.GetResultOrEmptyId)
                        .Select(x => x.First())
                        .ToList();
                    deltas = new List<Tuple<Guid, Spectrum>>();
                    foreach (var spectrum in spectra)
                    {
                        // A throwaway description uses the snapshot as both source and nominal.
                        // Adapting it to each spectrum before calling DeltaNominal gives one
                        // difference per group, all against the same snapshot.
                        var limits = new SpectralEvaluationDescription
                        {
                            SourceSpectrum = snapshotSpectrum,
                            NominalValue = snapshotSpectrum
                        };
                        limits = limits.CreateDescriptionAdaptedToSpectrum(spectrum.Value);
                        deltas.Add(new Tuple<Guid, Spectrum>(spectrum.GetResultOrEmptyId(), limits.DeltaNominal(spectrum.Value)));
                    }
                    colorThemeKey = "DeltaSnapshotZeroLineColor";
                    break;
                // None, and any other mode, clears the delta graphs.
                default:
                    DeltaGraphs = null;
                    return;
            }
        }
        catch (Exception ex)
        {
            // e.g. nominal not available, too much data, spectra not matching, etc.
            Logger.Warning(ex);
            // A failure while building deltas in any mode removes all delta graphs rather than
            // showing a partial set.
            DeltaGraphs = null;
            return;
        }

        foreach (var delta in deltas)
        {
            delta.Item2.RoundOnValues(10);
        }

        // The count decides the presentation: none clears, one becomes a two-colour band, and
        // several become separate lines plus a shared zero line.
        if (deltas.Count == 0)
        {
            DeltaGraphs = null;
        }
        else if (deltas.Count == 1)
        {
            // A single delta is drawn as a band against a Y2 series of zeros, one per wavelength
            // in row 0. The positive and negative fill keys colour the two sides, and
            // colorThemeKey colours the zero line.
            DualColorBandGraphViewModel bandGraph = new()
            {
                AxisId = "Delta",
                Points = ConvertToPoints(deltas[0].Item2),
                Y2s = Enumerable.Repeat(0.0, deltas[0].Item2.WavelengthArray.Data[0].Length).ToList(),
                PositiveFillColorThemeEntryKey = "DeltaBandPositiveFillColor",
                NegativeFillColorThemeEntryKey = "DeltaBandNegativeFillColor",
                StrokeColor2ThemeEntryKey = colorThemeKey,
                StrokeThicknessThemeEntryKey = "DeltaZeroLineThickness",
                ResultId = deltas[0].Item1
            };
            DeltaGraphs = new List<GraphViewModel> { bandGraph };
        }
        else
        {
            List<GraphViewModel> graphs = new();
            // Example: the twelfth delta (i = 11) uses Result01Color and Result01LineThickness,
            // because the index wraps modulo 10 and is formatted with two digits.
            graphs.AddRange(deltas.Select((x, i) => new LineGraphViewModel
            {
                AxisId = "Delta",
                Points = ConvertToPoints(x.Item2),
                StrokeColorThemeEntryKey = $"Result{i%10:D2}Color",
                StrokeThicknessThemeEntryKey = $"Result{i%10:D2}LineThickness",
                ResultId = x.Item1
            }));
            // The zero line spans x from 0 to 2000. Its ResultId is Guid.Empty, so only a legend
            // entry whose ResultId is Guid.Empty can change its visibility.
            graphs.Add(new LineGraphViewModel
            {
                AxisId = "Delta",
                Points = { new PointViewModel(0, 0), new PointViewModel(2000, 0) },
                StrokeColorThemeEntryKey = colorThemeKey,
                StrokeThicknessThemeEntryKey = "DeltaZeroLineThickness",
                ResultId = Guid.Empty
            });
            DeltaGraphs = graphs;
        }

        // Legend selection is applied here because RebuildGraphs does not include delta graphs.
        // Graphs without a matching legend entry keep their default visibility.
        if (DeltaGraphs is not null)
        {
            foreach (var legendEntry in Legend.Entries.Items)
            {
                foreach (var graph in DeltaGraphs)
                {
                    if (graph.ResultId == legendEntry.ResultId)
                    {
                        graph.IsVisible = legendEntry.IsSelected;
                    }
                }
            }
        }
    }

    private List<GraphViewModel>? _deltaGraphs;
    private SpectrumDeltaDisplay _deltaDisplay;

    /// <summary>
    /// Deltas are recomputed before the change is announced. HasDeltaDisplay is updated last and is
    /// false only for None.
    /// </summary>
    public SpectrumDeltaDisplay DeltaDisplay
    {
        get => _deltaDisplay;
        set
        {
            if (value == _deltaDisplay) return;
            _deltaDisplay = value;
            UpdateDeltaGraphs();
            OnGraphsChanged();
            OnPropertyChanged(nameof(DeltaDisplay));
            HasDeltaDisplay = _deltaDisplay != SpectrumDeltaDisplay.None;
        }
    }

    private bool _hasDeltaDisplay;

    /// <summary>
    /// The setter is public, but each DeltaDisplay change overwrites the value.
    /// </summary>
    public bool HasDeltaDisplay
    {
        get => _hasDeltaDisplay;
        set
        {
            if (value == _hasDeltaDisplay) return;
            _hasDeltaDisplay = value;
            OnPropertyChanged(nameof(HasDeltaDisplay));
        }
    }

    private bool _showPrevious;

    /// <summary>
    /// Read when HandleSpectraSourceUpdate lays out result lists. True shows the current result
    /// plus one previous result per id, regardless of PreviousN. Changing it does not redraw; it
    /// takes effect on the next source update.
    /// </summary>
    public bool ShowPrevious
    {
        get => _showPrevious;
        set
        {
            if (value == _showPrevious) return;
            _showPrevious = value;
            OnPropertyChanged(nameof(ShowPrevious));
        }
    }

    private int _previousN;

    /// <summary>
    /// Number of earlier results per id drawn faded when ShowPrevious is false. Example: 2 draws
    /// group indices 0, 1 and 2, that is the current result and two previous ones, while 0 draws
    /// only the current result.
    /// </summary>
    public int PreviousN
    {
        get => _previousN;
        set
        {
            if (value == _previousN) return;
            _previousN = value;
            OnPropertyChanged(nameof(PreviousN));
        }
    }

    /// <summary>
    /// Also rerun after every current-source change, because both title and labels depend on
    /// CurrentSpectraSourceInfo.
    /// </summary>
    protected sealed override void OnCultureChanged()
    {
        UpdateTitle();
        UpdateAxisLabels();
    }

    /// <summary>
    /// Example: a name "Probe" with a specific channel type gives "Probe / " followed by the
    /// localised text for key "SpectrumType" plus the enum name. Without a name only the type text
    /// appears, and with neither the title is empty. When auto titles are disabled, Title is left
    /// untouched.
    /// </summary>
    private void UpdateTitle()
    {
        if (!AutoTitleEnabled) return;

        var sb = new StringBuilder();

        if (CurrentSpectraSourceInfo?.Name != null)
            sb.Append(CurrentSpectraSourceInfo.Name);

        if (ShowSpectrumType && CurrentSpectraSourceInfo != null && CurrentSpectraSourceInfo.Type != SpectralMeasurementChannelType.Unspecified)
        {
            if (sb.Length > 0) sb.Append(" / ");
            sb.Append(LocalizedObjectOperation.GetString("CALREFEN.UI.WPF", "Text", "SpectrumType" + CurrentSpectraSourceInfo.Type));
        }

        Title = new LazyLocalizationString(sb.ToString());
    }

    /// <summary>
    /// Labels follow the spectrum type in TypeNew only when SourceInfo exists and its channel type
    /// is Unspecified. A specific channel type, or no SourceInfo at all, gets the generic
    /// wavelength and spectrum labels instead.
    /// </summary>
    private void UpdateAxisLabels()
    {
        if (!AutoAxisLabelsEnabled) return;

        if (CurrentSpectraSourceInfo != null
            && CurrentSpectraSourceInfo.Type == SpectralMeasurementChannelType.Unspecified)
        {
            XLabel = (LazyLocalizationString)"Wavelength [nm]".ToLocalizableText();
            // Some labels go through ToLocalizableText and others are literal unit strings.
            // Unmapped types, including the Unknown set for mixed result lists, get an empty Y
            // label.
            YLabel = CurrentSpectraSourceInfo.TypeNew switch
            {
                SpectrumType.Absorbance => (LazyLocalizationString)"Absorbance".ToLocalizableText(),
                SpectrumType.Energy => (LazyLocalizationString)"Signal".ToLocalizableText(),
                SpectrumType.Log1R => new LazyLocalizationString("Log 1/R"),
                SpectrumType.R => new LazyLocalizationString("R"),
                SpectrumType.RPercent => new LazyLocalizationString("R [%]"),
                SpectrumType.T => new LazyLocalizationString("T"),
                SpectrumType.TPercent => new LazyLocalizationString("T [%]"),
                SpectrumType.KjSr => new LazyLocalizationString("kJ/(m³ sr)"),
                SpectrumType.MjSr => new LazyLocalizationString("MJ/(m³ sr)"),
                SpectrumType.NjNm => new LazyLocalizationString("nJ/(m² nm)"),
                SpectrumType.microjNm => new LazyLocalizationString("µJ/(m² nm)"),
                SpectrumType.MwSr => new LazyLocalizationString("MW/(m³ sr)"),
                SpectrumType.GwSr => new LazyLocalizationString("GW/(m³ sr)"),
                SpectrumType.microwNm => new LazyLocalizationString("µW/(m² nm)"),
                SpectrumType.mwNm => new LazyLocalizationString("mW/(m² nm)"),
                SpectrumType.wNm => new LazyLocalizationString("W / (m² nm)"),

                SpectrumType.Fft => (LazyLocalizationString)"Intensity".ToLocalizableText(),
                SpectrumType.Derivative => (LazyLocalizationString)"DerivativeLabel".ToLocalizableText(),
                SpectrumType.wSrMNm => new LazyLocalizationString("W / (sr m² nm)"),
                SpectrumType.wSrCmNm => new LazyLocalizationString("W / (sr cm² nm)"),
                SpectrumType.mwSrMNm => new LazyLocalizationString("mW / (sr m² nm)"),
                _ => new LazyLocalizationString(string.Empty)
            };
            // For FFT data the X axis carries a different quantity, so the wavelength label set
            // above is replaced.
            if (CurrentSpectraSourceInfo.TypeNew == SpectrumType.Fft)
                XLabel = (LazyLocalizationString)"Optical Thickness [µm]".ToLocalizableText();

            return;
        }

        XLabel = new LazyLocalizationString(LocalizedObjectOperation.GetString("CALREFEN.UI.WPF", "Text", "WavelengthAxisLabel"));
        // With no source at all the Y label is empty, while the X label stays the localised
        // wavelength text.
        YLabel = _currentSpectraSource == null ? new LazyLocalizationString(string.Empty) : (LazyLocalizationString)"SpectrumAxisLabel".ToLocalizableText();
    }

    /// <summary>
    /// Type leaves Unspecified only when it is taken from ExtendedInfo.SourceType of a single
    /// spectrum result or a single channel. TypeNew holds the spectrum's own type.
    /// </summary>
    protected class SourceInfo
    {
        public string? Name;
        public SpectralMeasurementChannelType Type;
        public SpectrumType TypeNew;
    }

    /// <summary>
    /// Dispatches on the runtime shape of spectraSource, and the first matching branch wins, so
    /// branch order decides how a source matching several patterns is treated. Each branch refills
    /// spectrumToGraph, resets spectrumToLimits where it handles limits, refreshes Validity,
    /// rebuilds Graphs as needed and returns the SourceInfo for title and labels. Both calls in
    /// this class pass null for resultIdToOptions, so per-result options fall back to a new
    /// ResultDisplayOptions holding only the id.
    /// </summary>
    private SourceInfo? HandleSpectraSourceUpdate(string name, object? spectraSource, IDictionary<object, LineGraphViewModel> spectrumToGraph, IDictionary<object, object>? spectrumToLimits, Color color, double strokeThickness, LineGraphFillMode fillMode, Color fillColor, Dictionary<Guid, ResultDisplayOptions>? resultIdToOptions)
    {
        SourceInfo? sourceInfo = null;
        // Snapshot graphs always use the snapshot theme keys, whatever the name argument is. The
        // snapshot object itself is the single key, so a new snapshot replaces the previous graph.
        // No SourceInfo is produced, and Validity is left as it was.
        if (spectraSource is Snapshot snapshot)
        {
            var spectrumResult = snapshot.Data as ISpectrumResult;
            var spectrum = snapshot.Data as Spectrum;
            var spectrumData = spectrumResult?.Value ?? spectrum;
            var resultId = snapshot.Id;
            var graph = new LineGraphViewModel
            {
                Name = snapshot.DisplayName,
                StrokeColorThemeEntryKey = "SnapshotColor",
                StrokeThicknessThemeEntryKey = "SnapshotLineThickness",
                FillMode = fillMode,
                FillColor = fillColor,
                Points = ConvertToPoints(spectrumData),
                ResultId = resultId
            };
            spectrumToGraph.Clear();
            spectrumToGraph.Add(snapshot, graph);
            spectrumToLimits?.Clear();
            UpdateLimitsForEmptyOrNoLimits();
            RebuildGraphs();
        }
        else if (spectraSource is IEnumerable<PointViewModel> points)
        {
            // An ObservableCollection passed in is used as is, so the graph shares it with the
            // caller and later edits to that collection appear without another update. Any other
            // sequence is copied once.
            var graph = new LineGraphViewModel
            {
                Name = name,
                StrokeColor = color,
                StrokeThickness = strokeThickness,
                FillMode = fillMode,
                FillColor = fillColor,
                Points = points as ObservableCollection<PointViewModel> ?? new ObservableCollection<PointViewModel>(points)
            };
            spectrumToGraph.Clear();
            spectrumToGraph.Add(points, graph);
            spectrumToLimits?.Clear();
            UpdateLimitsForEmptyOrNoLimits();
            RebuildGraphs();
        }
        else if (spectraSource is Spectrum spectrum)
        {
            sourceInfo = new SourceInfo
            {
                Name = null,
                Type = SpectralMeasurementChannelType.Unspecified,
                TypeNew = spectrum.Type
            };
            // With a theme, the fixed Result00 keys or the snapshot keys are used. Without a theme
            // both keys are null and the explicit colour and thickness apply. Validity is cleared
            // for this shape.
            var graph = new LineGraphViewModel
            {
                Name = name,
                StrokeColor = color,
                StrokeColorThemeEntryKey = _theme is null ? null : name == "SnapshotSpectrum" ? "SnapshotColor" : "Result00Color",
                StrokeThickness = strokeThickness,
                StrokeThicknessThemeEntryKey = _theme is null ? null : name == "SnapshotSpectrum" ? "SnapshotLineThickness" : "Result00LineThickness",
                FillMode = fillMode,
                FillColor = fillColor,
                Points = ConvertToPoints(spectrum)
            };
            spectrumToGraph.Clear();
            spectrumToGraph.Add(spectrum, graph);
            spectrumToLimits?.Clear();
            UpdateLimitsForEmptyOrNoLimits();
            Validity = null;
            RebuildGraphs();
        }
        else if (spectraSource is IEnumerable<Spectrum> spectra)
        {
            // The dictionary is rebuilt from scratch, keyed by each spectrum, so every spectrum
            // must be a distinct key or Dictionary.Add throws. sourceInfo ends up describing the
            // last spectrum, and an empty sequence returns null while still clearing graphs and
            // links.
            spectrumToGraph.Clear();
            spectrumToLimits?.Clear();
            var i = 0;
            foreach (var s in spectra)
            {
                sourceInfo = new SourceInfo
                {
                    Name = null,
                    Type = SpectralMeasurementChannelType.Unspecified,
                    TypeNew = s.Type
                };
                // Colour keys cycle through ten entries; example: the eleventh spectrum (i = 10)
                // uses Result00Color, like the first.
                var graph = new LineGraphViewModel
                {
                    Name = name,
                    StrokeColor = color,
                    StrokeColorThemeEntryKey = _theme is null ? null : name == "SnapshotSpectrum" ? "SnapshotColor" : $"Result{i%10:D2}Color",
                    StrokeThickness = strokeThickness,
                    StrokeThicknessThemeEntryKey = _theme is null ? null : name == "SnapshotSpectrum" ? "SnapshotLineThickness" : $"Result{i%10:D2}LineThickness",
                    FillMode = fillMode,
                    FillColor = fillColor,
                    Points = ConvertToPoints(s)
                };
                spectrumToGraph.Add(s, graph);
                i++;
            }
            UpdateLimitsForEmptyOrNoLimits();
            Validity = null;
            RebuildGraphs();
        }
        else if (spectraSource is ISpectrumResult spectrumResult)
        {
            // The result is linked to itself in spectrumToLimits, so
            // UpdateLimitsForEmptyOrNoLimits uses its evaluation data. This branch and the
            // single-item case of result lists are the places that feed UpdateSpectrumInformation.
            var s = spectrumResult.Value;
            sourceInfo = new SourceInfo
            {
                Name = spectrumResult.Info?.ResultLabel,
                Type = SpectralMeasurementChannelType.Unspecified,
                TypeNew = s.Type
            };

            var resultId = spectrumResult.GetResultOrEmptyId();
            if (resultIdToOptions is null || !resultIdToOptions.TryGetValue(resultId, out var resultOptions))
            {
                resultOptions = new ResultDisplayOptions { ResultId = resultId };
            }
            var graph = new LineGraphViewModel
            {
                Name = name,
                StrokeColor = resultOptions.StrokeColor.ToOptionalColor() ?? color,
                StrokeColorThemeEntryKey = _theme is null ? null : name == "SnapshotSpectrum" ? "SnapshotColor" : "Result00Color",
                StrokeThickness = resultOptions.StrokeThickness ?? strokeThickness,
                StrokeThicknessThemeEntryKey = _theme is null ? null : name == "SnapshotSpectrum" ? "SnapshotLineThickness" : "Result00LineThickness",
                FillMode = fillMode,
                FillColor = fillColor,
                Points = ConvertToPoints(s),
                ResultId = resultId
            };
            spectrumToGraph.Clear();
            spectrumToGraph.Add(spectrumResult, graph);
            spectrumToLimits?.Clear();
            spectrumToLimits?.Add(spectrumResult, spectrumResult);

            UpdateLimitsForEmptyOrNoLimits();
            UpdateSpectrumInformation(spectrumResult.Value?.ExtendedInfo);
            Validity = ResultValidityViewModel.Create(spectrumResult, TraceDataSource);
            RebuildGraphs();
        }
        else if (spectraSource is ISpectrumArrayResult spectrumArrayResult)
        {
            // All spectra of the array share one result id and style, and each spectrum object is
            // its own key. TypeNew comes from the first spectrum and keeps its default when the
            // array is empty.
            var s = spectrumArrayResult.Value;
            sourceInfo = new SourceInfo
            {
                Name = spectrumArrayResult.Info?.ResultLabel,
                Type = SpectralMeasurementChannelType.Unspecified
            };
            var firstSpectrum = s.FirstOrDefault();
            if (firstSpectrum != null)
            {
                sourceInfo.TypeNew = firstSpectrum.Type;
            }
            spectrumToGraph.Clear();
            var resultId = spectrumArrayResult.GetResultOrEmptyId();
            if (resultIdToOptions is null || !resultIdToOptions.TryGetValue(resultId, out var resultOptions))
            {
                resultOptions = new ResultDisplayOptions { ResultId = resultId };
            }
            foreach (var sc in s)
            {
                var graph = new LineGraphViewModel
                {
                    Name = name,
                    StrokeColor = resultOptions.StrokeColor.ToOptionalColor() ?? color,
                    StrokeColorThemeEntryKey = _theme is null ? null : name == "SnapshotSpectrum" ? "SnapshotColor" : "Result00Color",
                    StrokeThickness = resultOptions.StrokeThickness ?? strokeThickness,
                    StrokeThicknessThemeEntryKey = _theme is null ? null : name == "SnapshotSpectrum" ? "SnapshotLineThickness" : "Result00LineThickness",
                    FillMode = fillMode,
                    FillColor = fillColor,
                    Points = ConvertToPoints(sc),
                    ResultId = resultId
                };
                spectrumToGraph.Add(sc, graph);
            }
            spectrumToLimits?.Clear();
            spectrumToLimits?.Add(spectrumArrayResult, spectrumArrayResult);
            UpdateLimitsForEmptyOrNoLimits();
            Validity = ResultValidityViewModel.Create(spectrumArrayResult, TraceDataSource);
            RebuildGraphs();
        }
        else if (spectraSource is IEnumerable<ISpectrumResult> iSpectralResults)
        {
            // Graphs are keyed by position as ExtendedSpectrumKey("Spectrum", n). An update with
            // the same number of results therefore reuses the existing graph objects and only
            // replaces their style and Points, and RebuildGraphs runs only when graphs were added
            // or removed. Name and channel type are filled only for exactly one result.
            var needsRebuilding = false;
            var spectralResults = iSpectralResults.ToList();
            var visibleGraphs = new List<ExtendedSpectrumKey>();
            sourceInfo = new SourceInfo
            {
                Name = spectralResults.Count == 1 ? spectralResults.First().ProcessControllerName : null,
                Type = spectralResults.Count == 1 && spectralResults.First().Value != null && spectralResults.First().Value.ExtendedInfo != null ? spectralResults.First().Value.ExtendedInfo.SourceType : SpectralMeasurementChannelType.Unspecified
            };
            var resultIndex = 0;
            foreach (var result in spectralResults)
            {
                var extendedSpectrumKey = new ExtendedSpectrumKey("Spectrum", visibleGraphs.Count);
                visibleGraphs.Add(extendedSpectrumKey);
                var resultId = result.GetResultOrEmptyId();
                if (resultIdToOptions is null || !resultIdToOptions.TryGetValue(resultId, out var resultOptions))
                {
                    resultOptions = new ResultDisplayOptions { ResultId = resultId };
                }
                if (!spectrumToGraph.TryGetValue(extendedSpectrumKey, out var graph))
                {
                    graph = new LineGraphViewModel
                    {
                        Name = name,
                        FillMode = fillMode,
                        FillColor = fillColor
                    };
                    spectrumToGraph.Add(extendedSpectrumKey, graph);
                    needsRebuilding = true;
                }
                graph.StrokeColor = resultOptions.StrokeColor.ToOptionalColor() ?? color;
                if (_theme is not null)
                {
                    graph.StrokeColorThemeEntryKey = name == "SnapshotSpectrum" ? "SnapshotColor" : $"Result{resultIndex % 10:D2}Color";
                }
                graph.StrokeThickness = resultOptions.StrokeThickness ?? strokeThickness;
                if (_theme is not null)
                {
                    graph.StrokeThicknessThemeEntryKey = name == "SnapshotSpectrum" ? "SnapshotLineThickness" : $"Result{resultIndex % 10:D2}LineThickness";
                }
                graph.ResultId = resultId;
                graph.Points = ConvertToPoints(result.Value);
                resultIndex++;
            }
            // Every key in visibleGraphs is in the dictionary, so a larger dictionary means stale
            // entries remain. These are higher positions from a longer earlier list, or keys of
            // another shape from an earlier update, and all of them are removed.
            if (visibleGraphs.Count < spectrumToGraph.Count)
            {
                needsRebuilding = true;
                foreach (var removal in spectrumToGraph.Keys.Except(visibleGraphs).ToArray())
                {
                    spectrumToGraph.Remove(removal);
                }
            }
            // This shape never links a result to the limits, so only DefaultLimits can apply.
            spectrumToLimits?.Clear();
            UpdateLimitsForEmptyOrNoLimits();
            Validity = ResultValidityViewModel.Create(spectralResults.Cast<IResult>().ToList(), TraceDataSource);
            if (needsRebuilding)
                RebuildGraphs();
        }
        else if (spectraSource is IEnumerable<IResult> results)
        {
            // Results are grouped by id in order of first appearance. The first element of each
            // group is the current result, drawn fully opaque, and later elements are earlier
            // results drawn at 0.25 opacity, up to the limit set by ShowPrevious and PreviousN.
            // Spectrum results are laid out first and spectrum arrays after them, sharing one
            // running key position and colour index.
            var visibleGraphs = new List<ExtendedSpectrumKey>();
            var resultIndex = 0;
            ISpectrumResult? lastResult = null;
            var lastResultsCount = 0;
            var validatedResults = new List<IResult>();
            // Materialised once because it is enumerated several times below.
            var resultsArray = results as IResult[] ?? results.ToArray();
            {
                var spectrumResults = resultsArray.OfType<ISpectrumResult>().ToList();
                if (spectrumResults.Count > 0)
                {
                    // TypeNew is the type shared by all spectrum results, or Unknown when they
                    // differ, which leads to an empty Y label.
                    sourceInfo = new SourceInfo
                    {
                        Name = spectrumResults.Count == 1 ? spectrumResults.First().ProcessControllerName : null,
                        Type = SpectralMeasurementChannelType.Unspecified,
                        TypeNew = spectrumResults.All(x => x.Value.Type == spectrumResults[0].Value.Type) ? spectrumResults[0].Value.Type : SpectrumType.Unknown
                    };
                    foreach (var group in spectrumResults.GroupBy(ResultExtensions.GetResultOrEmptyId))
                    {
                        lastResult = group.First();
                        lastResultsCount++;
                        validatedResults.Add(lastResult);
                        var previewIndex = 0;
                        // Example: ShowPrevious true gives 1, so previewIndex 0 and 1 are drawn
                        // and the loop stops when it reaches 2.
                        var numberOfPrevious = ShowPrevious ? 1 : PreviousN;
                        foreach (var result in group)
                        {
                            if (previewIndex > numberOfPrevious)
                            {
                                break;
                            }
                            var extendedSpectrumKey = new ExtendedSpectrumKey("Spectrum", visibleGraphs.Count);
                            visibleGraphs.Add(extendedSpectrumKey);
                            var resultId = result.GetResultOrEmptyId();
                            if (resultIdToOptions is null || !resultIdToOptions.TryGetValue(resultId, out var resultOptions))
                            {
                                resultOptions = new ResultDisplayOptions { ResultId = resultId };
                            }
                            if (!spectrumToGraph.TryGetValue(extendedSpectrumKey, out var graph))
                            {
                                graph = new LineGraphViewModel
                                {
                                    Name = name,
                                    FillMode = fillMode,
                                    FillColor = fillColor
                                };
                                spectrumToGraph.Add(extendedSpectrumKey, graph);
                            }
                            graph.StrokeColor = resultOptions.StrokeColor.ToOptionalColor() ?? color;
                            if (_theme is not null)
                            {
                                graph.StrokeColorThemeEntryKey =
                                    name == "SnapshotSpectrum" ? "SnapshotColor" : $"Result{resultIndex % 10:D2}Color";
                            }
                            graph.StrokeThickness = resultOptions.StrokeThickness ?? strokeThickness;
                            if (_theme is not null)
                            {
                                graph.StrokeThicknessThemeEntryKey =
                                    name == "SnapshotSpectrum" ? "SnapshotLineThickness" : $"Result{resultIndex % 10:D2}LineThickness";
                            }
                            // Only previous results get the faded opacity and its theme key. The
                            // current result resets both, so a graph reused at this position does
                            // not keep a faded look from an earlier update.
                            graph.Opacity = previewIndex > 0 ? 0.25 : 1;
                            graph.OpacityThemeEntryKey = _theme is not null && previewIndex > 0 ? "PreviousOpacity" : null;
                            graph.ResultId = resultId;
                            graph.Points = ConvertToPoints(result.Value);
                            previewIndex++;
                        }
                        // resultIndex counts groups, not graphs, so the current result and its
                        // previous ones share one colour.
                        resultIndex++;
                    }
                }
            }
            {
                var spectraArrays = resultsArray.OfType<ISpectrumArrayResult>().ToList();
                if (spectraArrays.Count > 0)
                {
                    // This replaces any SourceInfo built from spectrum results, and Name considers
                    // only the arrays. TypeNew stays a concrete type only if every array's first
                    // spectrum has it and it matches the spectrum results' type; otherwise it is
                    // Unknown.
                    sourceInfo = new SourceInfo
                    {
                        Name = spectraArrays.Count == 1 ? spectraArrays.First().ProcessControllerName : null,
                        Type = SpectralMeasurementChannelType.Unspecified,
                        TypeNew = spectraArrays.All(x => spectraArrays[0].Value.First().Type == x.Value.First().Type) && (sourceInfo == null || sourceInfo.TypeNew == spectraArrays[0].Value.First().Type) ? spectraArrays[0].Value.First().Type : SpectrumType.Unknown,
                    };

                    foreach (var group in spectraArrays.GroupBy(ResultExtensions.GetResultOrEmptyId))
                    {
                        // Arrays count towards lastResultsCount but never set lastResult. As a
                        // result, a link to the limits exists only for a single spectrum-result
                        // group with no array groups.
                        lastResultsCount++;
                        validatedResults.Add(group.First());
                        var previewIndex = 0;
                        var numberOfPrevious = ShowPrevious ? 1 : PreviousN;
                        foreach (var resultArray in group)
                        {
                            if (previewIndex > numberOfPrevious)
                            {
                                break;
                            }

                            var resultId = resultArray.GetResultOrEmptyId();
                            if (resultIdToOptions is null || !resultIdToOptions.TryGetValue(resultId, out var resultOptions))
                            {
                                resultOptions = new ResultDisplayOptions { ResultId = resultId };
                            }
                            // Each spectrum inside an array gets its own positional key, but all
                            // of them share the array's result id, colour index and opacity.
                            foreach (var result in resultArray.Value)
                            {
                                var extendedSpectrumKey = new ExtendedSpectrumKey("Spectrum", visibleGraphs.Count);
                                visibleGraphs.Add(extendedSpectrumKey);
                                if (!spectrumToGraph.TryGetValue(extendedSpectrumKey, out var graph))
                                {
                                    graph = new LineGraphViewModel
                                    {
                                        Name = name,
                                        FillMode = fillMode,
                                        FillColor = fillColor
                                    };
                                    spectrumToGraph.Add(extendedSpectrumKey, graph);
                                }
                                graph.StrokeColor = resultOptions.StrokeColor.ToOptionalColor() ?? color;
                                if (_theme is not null)
                                {
                                    graph.StrokeColorThemeEntryKey =
                                        name == "SnapshotSpectrum" ? "SnapshotColor" : $"Result{resultIndex % 10:D2}Color";
                                }
                                graph.StrokeThickness = resultOptions.StrokeThickness ?? strokeThickness;
                                if (_theme is not null)
                                {
                                    graph.StrokeThicknessThemeEntryKey =
                                        name == "SnapshotSpectrum" ? "SnapshotLineThickness" : $"Result{resultIndex % 10:D2}LineThickness";
                                }
                                graph.Opacity = previewIndex > 0 ? 0.25 : 1;
                                graph.OpacityThemeEntryKey = _theme is not null && previewIndex > 0 ? "PreviousOpacity" : null;
                                graph.ResultId = resultId;
                                graph.Points = ConvertToPoints(result);
                            }
                            // previewIndex advances once per array, not once per spectrum, so the
                            // previous-result limit counts whole arrays.
                            previewIndex++;
                        }
                        resultIndex++;
                    }
                }
            }
            // Removes stale keys for the same reason as in the ISpectrumResult list branch.
            if (visibleGraphs.Count < spectrumToGraph.Count)
            {
                foreach (var removal in spectrumToGraph.Keys.Except(visibleGraphs).ToArray())
                {
                    spectrumToGraph.Remove(removal);
                }
            }
            spectrumToLimits?.Clear();
            if (lastResultsCount == 1 && lastResult is not null)
            {
                spectrumToLimits?.Add(lastResult, lastResult);
            }
            UpdateLimitsForEmptyOrNoLimits();
            // The popup receives information only when the list holds exactly one item and that
            // item is a spectrum result; otherwise it receives null.
            UpdateSpectrumInformation(resultsArray.Length == 1 ? (resultsArray[0] as ISpectrumResult)?.Value?.ExtendedInfo : null);
            Validity = ResultValidityViewModel.Create(validatedResults, TraceDataSource);
            // RebuildGraphs always runs here, which also re-sorts reused graphs whose opacity
            // changed.
            RebuildGraphs();
        }
        else if (spectraSource is ChannelScan channelScan)
        {
            // Only SpectralChannelData entries of the scan are drawn. Keys combine the scan's
            // SourceName with the position, so a scan from another source does not reuse these
            // graphs. Colour and thickness are set only when a graph is created, and no theme keys
            // are used. Validity is cleared and the limit links are left unchanged.
            var needsRebuilding = false;
            var channelData = channelScan.OfType<SpectralChannelData>().ToArray();
            var visibleGraphs = new List<ExtendedSpectrumKey>();
            sourceInfo = new SourceInfo
            {
                Name = channelScan.SourceName,
                Type = channelData.Length == 1 && channelData[0].Data != null && channelData[0].Data.ExtendedInfo != null ? channelData[0].Data.ExtendedInfo.SourceType : SpectralMeasurementChannelType.Unspecified
            };
            foreach (var channel in channelData)
            {
                var extendedSpectrumKey = new ExtendedSpectrumKey(channelScan.SourceName, visibleGraphs.Count);
                visibleGraphs.Add(extendedSpectrumKey);
                if (!spectrumToGraph.TryGetValue(extendedSpectrumKey, out var graph))
                {
                    graph = new LineGraphViewModel
                    {
                        Name = name,
                        StrokeColor = color,
                        StrokeThickness = strokeThickness,
                        FillMode = fillMode,
                        FillColor = fillColor
                    };
                    spectrumToGraph.Add(extendedSpectrumKey, graph);
                    needsRebuilding = true;
                }
                // A reused graph keeps its style and only gets new Points, which is why no rebuild
                // is needed unless keys were added or removed.
                graph.Points = ConvertToPoints(channel.Data);
            }
            if (visibleGraphs.Count < spectrumToGraph.Count)
            {
                needsRebuilding = true;
                foreach (var removal in spectrumToGraph.Keys.Except(visibleGraphs).ToArray())
                {
                    spectrumToGraph.Remove(removal);
                }
            }
            Validity = null;
            if (needsRebuilding)
                RebuildGraphs();
        }
        else if (spectrumToGraph.Any())
        {
            spectrumToGraph.Clear();
            spectrumToLimits?.Clear();
            UpdateLimitsForEmptyOrNoLimits();
            Validity = null;
            RebuildGraphs();
        }
        return sourceInfo;
    }

    /// <summary>
    /// Legend entries are matched to graphs by ResultId, and graphs without a matching entry keep
    /// their current IsVisible. The new collection lists limit graphs, then additional-point
    /// graphs, snapshot graphs and current graphs. Each source's graphs are ordered by ascending
    /// opacity, so faded previous results (0.25) precede fully opaque ones (1). Delta graphs are
    /// not part of this collection.
    /// </summary>
    private void RebuildGraphs()
    {
        foreach (var entry in Legend.Entries.Items)
        {
            foreach (var graph in CurrentSpectrumToGraph.Values)
            {
                if (graph.ResultId == entry.ResultId)
                {
                    graph.IsVisible = entry.IsSelected;
                }
            }
            foreach (var graph in SnapshotSpectrumToGraph.Values.OrderBy(x => x.Opacity))
            {
                if (graph.ResultId == entry.ResultId)
                {
                    graph.IsVisible = entry.IsSelected;
                }
            }
            foreach (var graph in ResultsFromAdditionalPointsGraphs)
            {
                if (graph.ResultId == entry.ResultId)
                {
                    graph.IsVisible = entry.IsSelected;
                }
            }
            if (Limits.Graphs != null)
            {
                foreach (var graph in Limits.Graphs)
                {
                    if (graph.ResultId == entry.ResultId)
                    {
                        graph.IsVisible = entry.IsSelected;
                    }
                }
            }
        }
        Graphs = new ObservableCollection<GraphViewModel>(
            (Limits.Graphs ?? Array.Empty<GraphViewModel>())
            .Concat(ResultsFromAdditionalPointsGraphs)
            .Concat(SnapshotSpectrumToGraph.Values.OrderBy(x => x.Opacity))
            .Concat(CurrentSpectrumToGraph.Values.OrderBy(x => x.Opacity)));
    }

    /// <summary>
    /// A value-equal key made of a source name and a position. It lets a list update find the graph
    /// that sat at the same position in the previous update.
    /// </summary>
    private class ExtendedSpectrumKey : IEquatable<ExtendedSpectrumKey>
    {
        public ExtendedSpectrumKey(string sourceName, int index)
        {
            SourceName = sourceName;
            Index = index;
        }

        private string SourceName { get; }
        private int Index { get; }

        public override int GetHashCode()
        {
            // A null SourceName makes the lifted XOR null, so the hash falls back to the index
            // hash. Equal keys therefore always yield equal hashes.
            return SourceName?.GetHashCode() ^ Index.GetHashCode() ?? Index.GetHashCode();
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as ExtendedSpectrumKey);
        }

        public bool Equals(ExtendedSpectrumKey? other)
        {
            return other != null && SourceName == other.SourceName && Index == other.Index;
        }
    }

    /// <summary>
    /// Example: a spectrum without a valid wavelength array and five values in row 0 gets x values
    /// 0, 1, 2, 3, 4, the point indices. A valid array is returned as is, not copied, so callers
    /// must not modify it.
    /// </summary>
    public static double[] GetOrCreateWaveLengthArray(Spectrum spectrum)
    {
        if (spectrum.HasValidWavelengthArray())
        {
            return spectrum.WavelengthArray.Data[0];
        }

        var data = spectrum.Data[0];
        var waveLength = new double[data.Length];
        for (var i = 0; i < data.Length; i++)
        {
            waveLength[i] = i;
        }
        return waveLength;
    }

    /// <summary>
    /// Only row 0 of the data is plotted. Zip stops at the shorter of the x and y rows, so a
    /// wavelength array of a different length trims the surplus values.
    /// </summary>
    public static ObservableCollection<PointViewModel> ConvertToPoints(Spectrum spectrum)
    {
        var data = spectrum.Data[0];
        return new ObservableCollection<PointViewModel>(GetOrCreateWaveLengthArray(spectrum).Zip(data, (x, y) => DoubleToPoint(x, y)));
    }

    /// <summary>
    /// Infinite y values become NaN, null stays null, and finite values pass through unchanged.
    /// </summary>
    private static PointViewModel DoubleToPoint(double x, double? y)
    {
        var v = y.GetValueOrDefault(double.NaN);
        return new PointViewModel(x, double.IsInfinity(v) ? double.NaN : y);
    }
    public string UniqueId { get; set; }

    /// <summary>
    /// This class only checks whether the theme is null. With a theme, graphs get theme entry keys;
    /// without one they keep only explicit colours and thicknesses. Changing it does not touch
    /// existing graphs, and the new value applies at the next source update.
    /// </summary>
    public CALREFEN.Toolkit.Product.Theming.Theme3Base? Theme
    {
        get => _theme;
        set
        {
            if (value == _theme) return;
            _theme = value;
            OnPropertyChanged(nameof(Theme));
        }
    }

    private CALREFEN.Toolkit.Product.Theming.Theme3Base? _theme;

    private bool _showSchematic;

    /// <summary>
    /// Refreshes the title directly; turning it off drops the " / type" part.
    /// </summary>
    public bool ShowSpectrumType
    {
        get => _showSpectrumType;
        set
        {
            if (value == _showSpectrumType) return;
            _showSpectrumType = value;
            OnPropertyChanged(nameof(ShowSpectrumType));
            UpdateTitle();
        }
    }

    private bool _showSpectrumType = true;

    private Popup.PopupHostViewModel? _popupHost;

    /// <summary>
    /// Changing it reruns UpdateSpectrumInformation with the stored information. The popup button
    /// therefore exists only while a host, the ShowSpectrumInformation flag and some information or
    /// an override tree are all present. The next two properties behave the same way.
    /// </summary>
    public Popup.PopupHostViewModel? PopupHost
    {
        get => _popupHost;
        set
        {
            if (value == _popupHost) return;
            _popupHost = value;
            OnPropertyChanged(nameof(PopupHost));
            UpdateSpectrumInformation(_spectrumInformation);
        }
    }

    private bool _showSpectrumInformation;

    public bool ShowSpectrumInformation
    {
        get => _showSpectrumInformation;
        set
        {
            if (value == _showSpectrumInformation) return;
            _showSpectrumInformation = value;
            OnPropertyChanged(nameof(ShowSpectrumInformation));
            UpdateSpectrumInformation(_spectrumInformation);
        }
    }

    private SpectrumInformationTreeViewModel? _overrideSpectrumInformationTree;

    /// <summary>
    /// When set, the popup shows this tree instead of one built from the spectrum information, and
    /// it alone is enough to make the button appear.
    /// </summary>
    public SpectrumInformationTreeViewModel? OverrideSpectrumInformationTree
    {
        get => _overrideSpectrumInformationTree;
        set
        {
            if (value == _overrideSpectrumInformationTree) return;
            _overrideSpectrumInformationTree = value;
            OnPropertyChanged(nameof(OverrideSpectrumInformationTree));
            UpdateSpectrumInformation(_spectrumInformation);
        }
    }

    private SpectrumInformation? _spectrumInformation;
    private SpectrumInformationTreeViewModel? _spectrumInformationTree;

    private ButtonViewModel? _spectrumInformationPopupButton;

    /// <summary>
    /// The setter is private; UpdateSpectrumInformation creates the button and sets it back to null
    /// when the popup cannot be offered.
    /// </summary>
    public ButtonViewModel? SpectrumInformationPopupButton
    {
        get => _spectrumInformationPopupButton;
        private set
        {
            if (value == _spectrumInformationPopupButton) return;
            _spectrumInformationPopupButton = value;
            OnPropertyChanged(nameof(SpectrumInformationPopupButton));
        }
    }

    private PopupViewModel? _spectrumInformationPopup;

    /// <summary>
    /// The button toggles the popup: a click while it is open closes it, and the close callback
    /// clears _spectrumInformationPopup so the next click opens a fresh one. The tree is built
    /// lazily on first open and cached. When the information changes, the tree is rebuilt
    /// immediately only if the popup is open; otherwise it is dropped and rebuilt on the next open.
    /// </summary>
    private void UpdateSpectrumInformation(SpectrumInformation? spectrumInformation)
    {
        if (_showSpectrumInformation &&
            _popupHost != null &&
            (spectrumInformation != null || _overrideSpectrumInformationTree != null))
        {
            if (SpectrumInformationPopupButton == null)
            {
                SpectrumInformationPopupButton = new ButtonViewModel("SystemInformationPopup", new RelayCommand(() =>
                {
                    if (_spectrumInformationPopup != null)
                    {
                        _spectrumInformationPopup.Close();
                    }
                    else
                    {
                        // Reads the field, not the method argument, because the command runs
                        // later, when the field holds the latest information.
                        _spectrumInformationTree ??= new SpectrumInformationTreeViewModel(_spectrumInformation!);

                        _spectrumInformationPopup = new PopupViewModel(_overrideSpectrumInformationTree ?? _spectrumInformationTree, SpectrumInformationPopupButton, _ => _spectrumInformationPopup = null);
                        PopupHost!.Open(_spectrumInformationPopup, null);
                    }
                }));
            }
            if (_spectrumInformation != spectrumInformation)
            {
                if (_spectrumInformationPopup != null)
                {
                    _spectrumInformationTree = spectrumInformation != null ? new SpectrumInformationTreeViewModel(spectrumInformation) : null;
                    _spectrumInformationPopup.Content = _overrideSpectrumInformationTree ?? _spectrumInformationTree;
                }
                else
                {
                    _spectrumInformationTree = null;
                }
            }
            // Stored only while the button is offered; the else branch discards it.
            _spectrumInformation = spectrumInformation;
        }
        else
        {
            // Clearing _spectrumInformation means later calls from the property setters pass null.
            // After the popup is hidden, the button returns only when a new source supplies
            // information or an override tree is present.
            _spectrumInformationPopup?.Close();
            _spectrumInformation = null;
            _spectrumInformationTree = null;
            SpectrumInformationPopupButton = null;
        }
    }

    private bool _autoTitleEnabled = true;

    /// <summary>
    /// Checked only when the title is rebuilt. Re-enabling it does not refresh the title until the
    /// next culture change, current-source change or ShowSpectrumType change.
    /// </summary>
    public bool AutoTitleEnabled
    {
        get => _autoTitleEnabled;
        set
        {
            if (value == _autoTitleEnabled) return;
            _autoTitleEnabled = value;
            OnPropertyChanged(nameof(AutoTitleEnabled));
        }
    }

    private bool _autoAxisLabelsEnabled = true;

    /// <summary>
    /// Checked only when labels are rebuilt. Re-enabling it takes effect at the next culture change
    /// or current-source change.
    /// </summary>
    public bool AutoAxisLabelsEnabled
    {
        get => _autoAxisLabelsEnabled;
        set
        {
            if (value == _autoAxisLabelsEnabled) return;
            _autoAxisLabelsEnabled = value;
            OnPropertyChanged(nameof(AutoAxisLabelsEnabled));
        }
    }

    public bool ShowSchematic
    {
        get => _showSchematic;
        set
        {
            if (value == _showSchematic) return;
            _showSchematic = value;
            OnPropertyChanged(nameof(ShowSchematic));
        }
    }
}
