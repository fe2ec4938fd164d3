/*
 * Turns a sequence of CIE points into chart content: one scatter graph of the points, colored by
 * tolerance level, and a chain of line segments joining neighbouring points, placed after any
 * graphs supplied by the two axis limit view models. Setting Source or changing a tolerance color
 * rebuilds the points and lines, while a change in a limit set only restacks the inherited Graphs
 * collection. Changing XType, YType or SourceName refreshes the axis labels and the title. The
 * click command and the line color are pushed into the existing points and lines when they change,
 * and are read again each time the graphs are rebuilt from the source.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Input;
using System.Windows.Media;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Model;
using CALREFEN.UI.WPF.TypeConversion;
using CALREFEN.UI.WPF.ViewModels.Result;
using ToleranceLevel = CALREFEN.Common.Constants.ToleranceLevel;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    public class CieChartViewModel : ChartViewModelBase
    {
        private Color _lineColor = ChartDefaults.DefaultColor;

        private CalculationType _xType = CalculationType.None;
        private CalculationType _yType = CalculationType.None;

        /// <summary>
        /// Only an IEnumerable&lt;CiePoint&gt; produces graphs. Any other value, including null,
        /// clears the point and line graphs.
        /// </summary>
        private object _source;
        private LineGraphViewModel[] _lineGraphs;
        private ScatterGraphViewModel _pointGraph;
        private ICommand _pointClickCommand;
        private string _sourceName;

        public object Source
        {
            get { return _source; }
            set
            {
                if (value != _source)
                {
                    _source = value;
                    OnPropertyChanged("Source");
                    // Every assignment of a different object rebuilds the graphs, even when the
                    // new sequence holds the same points.
                    UpdateFromSource();
                }
            }
        }

        public ICommand PointClickCommand
        {
            get { return _pointClickCommand; }
            set
            {
                if (value != _pointClickCommand)
                {
                    _pointClickCommand = value;
                    OnPropertyChanged("PointClickCommand");
                    // Points created later pick up the command in UpdateFromSource. This loop
                    // updates the points that already exist.
                    if (_pointGraph?.Points != null)
                    {
                        foreach (var point in _pointGraph.Points.OfType<ScatterPointViewModel>())
                        {
                            point.ClickCommand = _pointClickCommand;
                        }
                    }
                }
            }
        }

        public Color LineColor
        {
            get { return _lineColor; }
            set
            {
                if (value != _lineColor)
                {
                    _lineColor = value;
                    OnPropertyChanged("LineColor");

                    if (_lineGraphs != null)
                    {
                        foreach (var graph in _lineGraphs)
                        {
                            graph.StrokeColor = _lineColor;
                        }
                    }
                }
            }
        }

        public ToleranceLevelColorsViewModel ToleranceLevelColors { get; private set; }

        public CalculationType XType
        {
            get { return _xType; }
            set
            {
                if (value != _xType)
                {
                    _xType = value;
                    OnPropertyChanged("XType");
                    // The axis labels are derived from the calculation types, so a type change
                    // reuses the culture-refresh path to rebuild them and the title.
                    OnCultureChanged();
                }
            }
        }

        public CalculationType YType
        {
            get { return _yType; }
            set
            {
                if (value != _yType)
                {
                    _yType = value;
                    OnPropertyChanged("YType");
                    OnCultureChanged();
                }
            }
        }

        public string SourceName
        {
            get { return _sourceName; }
            set
            {
                if (value != _sourceName)
                {
                    _sourceName = value;
                    OnPropertyChanged("SourceName");
                    UpdateTitle();
                }
            }
        }

        public ChartLimitsViewModel LimitsX { get; private set; }
        public ChartLimitsViewModel LimitsY { get; private set; }

        public CieChartViewModel()
        {
            ToleranceLevelColors = new ToleranceLevelColorsViewModel();
            // Any tolerance color change reruns UpdateFromSource, which recreates every point with
            // the new colors.
            ToleranceLevelColors.PropertyChanged += (s, e) =>
            {
                UpdateFromSource();
            };

            LimitsX = new ChartLimitsViewModel();
            // A change in the limits only restacks the existing graphs; the point and line view
            // models are not rebuilt.
            LimitsX.GraphsChanged += (s, e) =>
            {
                RebuildGraphs();
            };
            LimitsY = new ChartLimitsViewModel();
            LimitsY.GraphsChanged += (s, e) =>
            {
                RebuildGraphs();
            };
        }

        protected override void OnCultureChanged()
        {
            XLabel = new LazyLocalizationString(EnumDescriptionReflector.GetDescription(XType, true));
            YLabel = new LazyLocalizationString(EnumDescriptionReflector.GetDescription(YType, true));

            UpdateTitle();
        }

        /// <summary>
        /// Produces "name / chart type / X type Y type". The name part appears only when both a
        /// point graph and a source name exist, and the type part only when a point graph exists.
        /// Without points the title is just the localized chart type text.
        /// </summary>
        private void UpdateTitle()
        {
            var title = new StringBuilder();
            if (_pointGraph != null && _sourceName != null)
            {
                title.Append(_sourceName + " / ");
            }
            title.Append(Localization.LocalizedObjectOperation.GetString("CALREFEN.UI.WPF", "Text", "ChartTypeCie"));
            if (_pointGraph != null)
            {
                title.Append(" / " + EnumDescriptionReflector.GetDescription(_xType, true) + " " + EnumDescriptionReflector.GetDescription(_yType, true));
            }
            Title = new LazyLocalizationString(title.ToString());
        }

        private void UpdateFromSource()
        {
            var oldPointGraph = _pointGraph;
            var oldLineGraphs = _lineGraphs;

            var pointSources = _source as IEnumerable<CiePoint>;

            if (pointSources != null)
            {
                // The scatter graph is created once and then reused; later updates only swap its
                // Points collection.
                if (_pointGraph == null)
                {
                    _pointGraph = new ScatterGraphViewModel
                    {
                        Name = "Position",
                    };
                }

                var ciePoints = pointSources.ToArray();

                var pointViewModels = new ObservableCollection<PointViewModel>();
                // Opacity falls linearly with position. With 4 points the opacities are 1, 0.75,
                // 0.5 and 0.25, so the first point is fully opaque.
                for (var index = 0; index < ciePoints.Length; index++)
                {
                    var cp = ciePoints[index];

                    // Levels Ok, Warning and Error get their matching colors, a level whose
                    // integer value is -1 gets InvalidColor, and any other level gets
                    // UndeterminedColor. Levels -1 and -2 also get IsOutline.
                    pointViewModels.Add(new ScatterPointViewModel(cp.Point.CreateWinPoint())
                    {
                        Index = cp.MeasurementPointIndex,
                        ClickCommand = PointClickCommand,
                        Color = cp.ToleranceLevel == ToleranceLevel.Ok
                            ? ToleranceLevelColors.OkColor : cp.ToleranceLevel == ToleranceLevel.Warning
                            ? ToleranceLevelColors.WarningColor : cp.ToleranceLevel == ToleranceLevel.Error
                            ? ToleranceLevelColors.ErrorColor : ((int)cp.ToleranceLevel == -1)
                            ? ToleranceLevelColors.InvalidColor : ToleranceLevelColors.UndeterminedColor,
                        IsOutline = (int)cp.ToleranceLevel == -1 || (int)cp.ToleranceLevel == -2,
                        ToolTip = cp.ToleranceLevel.ToString(),
                        Opacity = (ciePoints.Length - index) / (double)ciePoints.Length
                    });
                }

                // The first point in the sequence is highlighted. An empty sequence highlights
                // nothing.
                if (pointViewModels.Count > 0)
                {
                    ((ScatterPointViewModel)pointViewModels[0]).IsHighlighted = true;
                }

                _pointGraph.Points = pointViewModels;

                var lineGraphViewModels = new List<LineGraphViewModel>();
                // Each pair of neighbouring points gets one segment, so n points give n - 1
                // segments. Segment i has opacity (n + 1 - i) / n, which for 4 points gives 1,
                // 0.75 and 0.5, the same as its starting point.
                for (var index = 1; index < ciePoints.Length; index++)
                {
                    var cp = ciePoints[index - 1];
                    var cpNext = ciePoints[index];
                    lineGraphViewModels.Add(new LineGraphViewModel
                    {
                        Points = new ObservableCollection<PointViewModel>
                        {
                            new PointViewModel(cp.Point.CreateWinPoint()),
                            new PointViewModel(cpNext.Point.CreateWinPoint())
                        },
                        StrokeColor = LineColor,
                        Opacity = (ciePoints.Length + 1 - index) / (double)ciePoints.Length
                    });
                }
                _lineGraphs = lineGraphViewModels.ToArray();
            }
            else
            {
                _pointGraph = null;
                _lineGraphs = null;
            }

            // A new line array is created on every update from a point sequence, so this test
            // always passes in that case. It fails only when a non-point source follows another
            // non-point source.
            if (!ReferenceEquals(oldPointGraph, _pointGraph) || oldLineGraphs != _lineGraphs)
            {
                RebuildGraphs();
                // The title is rebuilt here because whether a point graph exists changes its
                // prefix and suffix.
                UpdateTitle();
            }
        }

        /// <summary>
        /// The new collection holds the X limits, then the Y limits, then the line segments, then
        /// the scatter graph last. A null limit or line list adds nothing.
        /// </summary>
        private void RebuildGraphs()
        {
            // Calculate resulting tolerances from all value axes
            var resultingTolerances = (LimitsX.Graphs ?? Enumerable.Empty<GraphViewModel>())
                .Concat(LimitsY.Graphs ?? Enumerable.Empty<GraphViewModel>());
            var graphs = new ObservableCollection<GraphViewModel>(
                resultingTolerances.Concat(_lineGraphs ?? new GraphViewModel[] { }));

            if (_pointGraph != null)
            {
                graphs.Add(_pointGraph);
            }

            // This is always a new collection, so the base setter always treats it as a change and
            // calls OnGraphsChanged.
            Graphs = graphs;
        }
    }
}
