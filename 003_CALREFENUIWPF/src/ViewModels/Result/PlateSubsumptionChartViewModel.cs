/*
 * Turns a sequence of plate subsumption points into one scatter graph and colors each point by its
 * tolerance level. UpdateFromPositions is the single rebuild path. It runs when PositionsSource or
 * ActivePosition changes and when any property of ToleranceLevelColors changes, and it builds a
 * fresh point collection each time. The graph object is kept and only its Points are replaced; the
 * Graphs list is rebuilt only when that object appears or disappears. The click command is copied
 * onto every point, both when points are created and when the command is replaced.
 */
using System.Collections.ObjectModel;
using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.Toolkit.Extensions;
using CALREFEN.Toolkit.Model;
using CALREFEN.UI.WPF.Localization;
using CALREFEN.UI.WPF.TypeConversion;

namespace CALREFEN.UI.WPF.ViewModels.Result;

public class PlateSubsumptionChartViewModel : ChartViewModelBase
{
    /// <summary>
    /// Only an IEnumerable&lt;PlateSubsumptionPoint&gt; yields a graph; null or any other type
    /// removes it.
    /// </summary>
    private object? _positionsSource;

    /// <summary>
    /// Null until a usable source arrives and reset to null when the source goes away; in between,
    /// the same instance is reused.
    /// </summary>
    private ScatterGraphViewModel _positionsGraph;

    public object? PositionsSource
    {
        get => _positionsSource;
        set
        {
            if (value == _positionsSource)
            {
                return;
            }

            _positionsSource = value;
            OnPropertyChanged(nameof(PositionsSource));
            // Equality here is by reference, so reassigning the same collection after changing its
            // contents returns early and does not rebuild.
            UpdateFromPositions();
        }
    }

    private System.Windows.Input.ICommand? _pointClickCommand;

    public System.Windows.Input.ICommand? PointClickCommand
    {
        get => _pointClickCommand;
        set
        {
            if (value == _pointClickCommand)
            {
                return;
            }

            _pointClickCommand = value;
            OnPropertyChanged(nameof(PointClickCommand));
            // No rebuild runs here, so existing points get the new command in place; points
            // created later pick it up from the property.
            if (_positionsGraph?.Points != null)
            {
                foreach (var point in _positionsGraph.Points.OfType<ScatterPointViewModel>())
                {
                    point.ClickCommand = _pointClickCommand;
                }
            }
        }
    }

    public ToleranceLevelColorsViewModel ToleranceLevelColors { get; private set; }

    public PlateSubsumptionChartViewModel()
    {
        ToleranceLevelColors = new();
        ToleranceLevelColors.PropertyChanged += (s, e) =>
        {
            UpdateFromPositions();
        };

        OnCultureChanged();
    }

    protected sealed override void OnCultureChanged()
    {
        XLabel = new LazyLocalizationString(LocalizedObjectOperation.GetString("CALREFEN.UI.WPF", "Text", "TraversorAxisLabel"));
        YLabel = new LazyLocalizationString(LocalizedObjectOperation.GetString("CALREFEN.UI.WPF", "Text", "ConveyorAxisLabel"));
        Title = new LazyLocalizationString(LocalizedObjectOperation.GetString("CALREFEN.UI.WPF", "Text", "ChartTypePlateSubsumption"));
    }

    private int? _activePosition;

    public int? ActivePosition
    {
        get => _activePosition;
        set
        {
            if (value == _activePosition)
            {
                return;
            }

            _activePosition = value;
            OnPropertyChanged(nameof(ActivePosition));
            UpdateFromPositions();
        }
    }

    private void UpdateFromPositions()
    {
        var oldPositions = _positionsGraph;
        if (_positionsSource is IEnumerable<PlateSubsumptionPoint>)
        {
            _positionsGraph ??= new()
            {
                Name = "Position"
            };

            var points = new ObservableCollection<PointViewModel>();
            var i = 0;
            foreach (var point in (IEnumerable<PlateSubsumptionPoint>)_positionsSource)
            {
                // Levels other than OK, Warning, Error and Invalid use UndeterminedColor, and
                // Invalid and Undetermined points are drawn as outlines. Example: levels [OK,
                // Invalid] give index 0 filled in OkColor and index 1 outlined in InvalidColor,
                // with tooltips "OK" and "Invalid".
                points.Add(new ScatterPointViewModel(point.Point.CreateWinPoint())
                {
                    Index = i,
                    ClickCommand = PointClickCommand,
                    Color = point.ToleranceLevel switch
                    {
                        ToleranceLevel.OK => ToleranceLevelColors.OkColor,
                        ToleranceLevel.Warning => ToleranceLevelColors.WarningColor,
                        ToleranceLevel.Error => ToleranceLevelColors.ErrorColor,
                        ToleranceLevel.Invalid => ToleranceLevelColors.InvalidColor,
                        _ => ToleranceLevelColors.UndeterminedColor
                    },
                    IsOutline = point.ToleranceLevel is ToleranceLevel.Invalid or ToleranceLevel.Undetermined,
                    ToolTip = point.ToleranceLevel.ToString()
                });
                
                i++;
            }

            // ActivePosition is matched against the zero-based enumeration index. With three
            // points, values 0 to 2 highlight one point, while null, -1 or 3 highlight none.
            if (_activePosition is { } activePosition && activePosition >= 0 && activePosition < points.Count)
            {
                ((ScatterPointViewModel)points[activePosition]).IsHighlighted = true;
            }
            
            _positionsGraph.Points = points;
        }
        else
        {
            _positionsGraph = null;
        }

        // True only on the first usable source (null to a new graph) or when the source becomes
        // unusable (graph to null); later updates only replace Points on the same instance.
        if (oldPositions != _positionsGraph)
        {
            RebuildGraphs();
        }
    }

    private void RebuildGraphs()
    {
        var graphs = new ObservableCollection<GraphViewModel>();

        if (_positionsGraph != null)
        {
            graphs.Add(_positionsGraph);
        }
        
        Graphs = graphs;
    }
}
