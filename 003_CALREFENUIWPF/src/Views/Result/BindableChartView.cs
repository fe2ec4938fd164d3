/*
 * Wraps a Telerik RadChart so a bindable collection of graph view models drives its series. Each
 * graph becomes one SeriesMapping whose CollectionIndex selects a point list in ItemsSource.
 * Assigning Graphs or changing the collection rebuilds every mapping and list. A Points change
 * only queues the graph in _changedGraphs, and a DispatcherTimer on the UI thread later swaps in a
 * fresh ItemsSource with those lists replaced. IsVisible toggles the existing series, while
 * marker, tooltip and stroke-style changes force a full rebuild.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.WPF.ViewModels.Result;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Charting;

namespace CALREFEN.UI.WPF.Views.Result {
    public class BindableChartView : RadChart {
        /// <summary>
        /// Snapshot of the graphs whose PropertyChanged is subscribed, kept apart from the live
        /// collection so the handlers can still be detached after that collection has been changed
        /// or replaced; CacheGraphUpdate also takes its keys from it.
        /// </summary>
        private List<GraphViewModel>? _graphViewModelCache;
        /// <summary>
        /// Pending Points updates keyed by graph position, so several changes to one graph between
        /// timer ticks collapse into one entry; the dictionary is also the lock object for this
        /// queue.
        /// </summary>
        private Dictionary<int, GraphViewModel> _changedGraphs = new();
        /// <summary>
        /// Guards swapping _internalGraphs against the timer's rebuild of ItemsSource; the timer
        /// takes this lock before locking _changedGraphs.
        /// </summary>
        private readonly object _updateSyncRoot = new object();
        /// <summary>
        /// Created in OnInitialized and running only while the control is loaded.
        /// </summary>
        private DispatcherTimer? _updateTimer;

        /// <summary>
        /// Setting a new collection rewires subscriptions and rebuilds all series in
        /// OnGraphsChanged.
        /// </summary>
        public static readonly DependencyProperty GraphsProperty = DependencyProperty.Register(
            nameof(Graphs), typeof(ObservableCollection<GraphViewModel>),
            typeof(BindableChartView), new PropertyMetadata(OnGraphsChanged));

        public static readonly DependencyProperty UpdateDelayMsProperty = DependencyProperty.Register(
            "UpdateDelayMs", typeof(ObservableCollection<GraphViewModel>),
            typeof(BindableChartView), new PropertyMetadata(OnUpdateDelayMsChanged));

        public ObservableCollection<GraphViewModel> Graphs {
            get { return (ObservableCollection<GraphViewModel>)GetValue(GraphsProperty); }
            set { SetValue(GraphsProperty, value); }
        }

        private ObservableCollection<GraphViewModel>? _internalGraphs;
        /// <summary>
        /// Lets IsVisible changes find a graph's series without a rebuild; CreateSeriesDefinition
        /// fills it and every rebuild clears it.
        /// </summary>
        public Dictionary<GraphViewModel, SeriesMapping> GraphToSeriesMapping { get; set; }

        public BindableChartView() {
            // No background brush, so whatever lies behind the chart shows through.
            Background = null;
            GraphToSeriesMapping = new Dictionary<GraphViewModel, SeriesMapping>();
        }

        static BindableChartView() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BindableChartView),
                new FrameworkPropertyMetadata(typeof(BindableChartView)));
        }

        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);
            // Ticks every 100 ms at Render priority on this control's dispatcher, so queued point
            // updates are applied on the UI thread at most that often; Loaded and Unloaded pause
            // it while the control is out of the visual tree.
            _updateTimer = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 100), DispatcherPriority.Render,
                OnUpdateChart, Dispatcher);
            Loaded += (s, a) => _updateTimer?.Start();
            Unloaded += (s, a) => _updateTimer?.Stop();
        }

        private static void OnUpdateDelayMsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
        }

        /// <summary>
        /// Applies the queued Points changes. It copies every current list, replaces each changed
        /// graph's list with a fresh copy of its Points, then assigns a new collection so the chart
        /// receives a new ItemsSource and redraws. Example: with three graphs and graph 1 changed
        /// twice since the last tick, lists 0 and 2 are copied unchanged and list 1 is rebuilt once
        /// from the latest Points.
        /// </summary>
        private void OnUpdateChart(object? sender, EventArgs e) {
            lock (_updateSyncRoot) {
                // Nothing to do without pending changes or while no Graphs collection is set.
                if (_changedGraphs.Count == 0 || _internalGraphs == null) return;
                lock (_changedGraphs) {
                    var localSrc = (ObservableCollection<List<PointViewModel>>)ItemsSource;
                    var newSrc = new ObservableCollection<List<PointViewModel>>();
                    foreach (var list in localSrc) {
                        newSrc.Add(list.ToList());
                    }

                    foreach (var changedGraph in _changedGraphs) {
                        // The position is looked up in the live collection by graph, not taken
                        // from the key; a graph removed since it was queued gives -1 and is
                        // skipped.
                        int index = _internalGraphs.IndexOf(changedGraph.Value);
                        if (index >= 0)
                            newSrc[index] = changedGraph.Value.Points.ToList();
                    }

                    ItemsSource = newSrc;
                    // Cleared while the lock is still held, so only the entries just applied are
                    // dropped.
                    _changedGraphs.Clear();
                }
            }
        }

        #region Graphs dp

        /// <summary>
        /// Runs when Graphs is assigned. It clears all series and detaches from the old collection,
        /// then either detaches every graph handler (new value null) or subscribes to the new
        /// collection and rebuilds.
        /// </summary>
        private static void OnGraphsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var chart = (BindableChartView)d;
            lock (chart._updateSyncRoot) {
                chart._internalGraphs = (ObservableCollection<GraphViewModel>?)e.NewValue;
                chart.SeriesMappings.Clear();
                chart.GraphToSeriesMapping.Clear();

                if (e.OldValue != null)
                    ((ObservableCollection<GraphViewModel>)e.OldValue).CollectionChanged -=
                        chart.OnGraphCollectionChanged;
                if (e.NewValue == null) {
                    if (chart._graphViewModelCache != null) {
                        foreach (GraphViewModel graph in chart._graphViewModelCache) {
                            graph.PropertyChanged -= chart.OnGraphPropertyChanged;
                        }
                    }
                    chart._graphViewModelCache = null;
                    return;
                }
                ((ObservableCollection<GraphViewModel>)e.NewValue).CollectionChanged += chart.OnGraphCollectionChanged;

                chart.RebuildSeriesMappings();
            }
        }

        /// <summary>
        /// Requires _internalGraphs to be set. Detaches handlers from the previous snapshot and
        /// creates one series per graph with CollectionIndex equal to its position. It then builds
        /// ItemsSource from copies of each graph's Points in the same order, so series i reads list
        /// i. Example: graphs [A, B] give mappings with indexes 0 and 1 and an ItemsSource of [copy
        /// of A.Points, copy of B.Points].
        /// </summary>
        private void RebuildSeriesMappings() {
            var i = 0;

            if (_graphViewModelCache != null) {
                foreach (GraphViewModel graph in _graphViewModelCache) {
                    graph.PropertyChanged -= OnGraphPropertyChanged;
                }
            }

            SeriesMappings.Clear();
            GraphToSeriesMapping.Clear();

            foreach (var graph in _internalGraphs!) {
                CreateSeriesDefinition(graph, this, i);
                i++;
            }

            var pointsSource =
                new ObservableCollection<List<PointViewModel>>(
                    _internalGraphs!.Select(gvm => gvm.Points.ToList()));

            // The snapshot is taken after the mappings, so handlers attach to exactly the graphs
            // that now have series.
            _graphViewModelCache = _internalGraphs!.ToList();
            foreach (GraphViewModel graph in _graphViewModelCache) {
                graph.PropertyChanged += OnGraphPropertyChanged;
            }

            ItemsSource = pointsSource;
        }

        private void OnGraphPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) {
            var graphViewModel = (GraphViewModel)sender!;

            // Only visible graphs queue point updates; a hidden graph keeps its old list until the
            // next rebuild.
            if (e.PropertyName == "Points" && graphViewModel.IsVisible) {
                CacheGraphUpdate(graphViewModel);
            }

            if (e.PropertyName == "IsVisible") {
                // Dispatcher.Invoke applies the visibility change synchronously on the UI thread,
                // so it also works when the event is raised on another thread.
                Dispatcher.Invoke(() => {
                    GraphToSeriesMapping[graphViewModel].SeriesDefinition.Visibility =
                        graphViewModel.IsVisible ? SeriesVisibility.Visible : SeriesVisibility.Hidden;
                });
            }

            // These values are copied into the series definition and style only when the series is
            // created, so a change needs the series rebuilt.
            if (e.PropertyName == "ShowItemToolTips" || e.PropertyName == "ShowPointMarkers" ||
                e.PropertyName == "StrokeStyle") {
                RebuildSeriesMappings();
            }
        }

        /// <summary>
        /// Queues a graph for the next timer tick under the _changedGraphs lock, keyed by its
        /// snapshot position; a second change before the tick just overwrites the entry.
        /// </summary>
        private void CacheGraphUpdate(GraphViewModel graphViewModel) {
            if (graphViewModel == null) return;

            lock (_changedGraphs) {
                int index = _graphViewModelCache!.IndexOf(graphViewModel);

                if (!_changedGraphs.ContainsKey(index)) {
                    _changedGraphs.Add(index, graphViewModel);
                }
                else {
                    _changedGraphs[index] = graphViewModel;
                }
            }
        }

        private void OnGraphCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) {
            RebuildSeriesMappings();
        }

        /// <summary>
        /// Builds one series for a graph and registers it in both SeriesMappings and
        /// GraphToSeriesMapping. Each graph instance may appear only once, since Dictionary.Add
        /// throws on a duplicate key. The chart's DataContext must be an IChartViewModel, which
        /// supplies the sampling modes.
        /// </summary>
        private static void CreateSeriesDefinition(GraphViewModel graph, BindableChartView chartView, int index) {
            var lineGraph = graph as LineGraphViewModel;
            var scatterGraph = graph as ScatterGraphViewModel;
            var viewModel = (IChartViewModel)chartView.DataContext;

            // Frozen brushes are immutable and can be shared across threads.
            var defaultFillBrush = new SolidColorBrush(ChartDefaults.DefaultColor);
            defaultFillBrush.Freeze();

            var outlineColor = new SolidColorBrush(lineGraph?.EffectiveStrokeColor ?? ChartDefaults.DefaultColor);
            outlineColor.Freeze();

            var appearanceSettings = new SeriesAppearanceSettings {
                Fill = defaultFillBrush,
                Stroke = outlineColor,
                StrokeThickness = lineGraph?.StrokeThickness ?? 1.0,
                PointMark = {
                    Stroke = outlineColor,
                    StrokeThickness = 1.0,
                    Fill = Brushes.Black,
                    Shape = MarkerShape.Circle
                }
            };

            // For line graphs, stroke colour and thickness are bound to the view model, so changes
            // to them restyle the series without a rebuild.
            if (lineGraph != null) {
                BindingOperations.SetBinding(appearanceSettings, AppearanceSettings.StrokeProperty,
                    new Binding("EffectiveStrokeColor") {
                        Source = graph,
                        Converter = new ColorToBrushConverter()
                    });
                BindingOperations.SetBinding(appearanceSettings, AppearanceSettings.StrokeThicknessProperty,
                    new Binding("StrokeThickness") { Source = graph });
            }

            var map = new SeriesMapping() {
                ChartArea = chartView.DefaultView.ChartArea,
                LegendLabel = graph.Description,
                CollectionIndex = index
            };

            var hea = map;
            // Line graphs get a line series with their marker, tooltip and dash settings; scatter
            // graphs get a scatter series with labels and tooltips turned off.
            hea.SeriesDefinition = lineGraph == null
                ? (scatterGraph != null ? new ScatterSeriesDefinition {
                        ShowItemLabels = false,
                        ShowItemToolTips = false,
                        SeriesName = graph.Name,
                        Appearance = appearanceSettings,
                    }
                    : null)
                : new LineSeriesDefinition {
                    ShowItemLabels = false,
                    ShowPointMarks = lineGraph.ShowPointMarkers,
                    ShowItemToolTips = lineGraph.ShowItemToolTips,
                    ItemToolTipFormat = "#SERIESLABEL: #Y{F2}",
                    SeriesName = graph.Name,
                    SeriesStyle = GetLineStyle(lineGraph),
                    Appearance = appearanceSettings,
                };

            var he = hea;
            he.SeriesDefinition.Visibility = graph.IsVisible ? SeriesVisibility.Visible : SeriesVisibility.Hidden;
            // Point markers use the PointMarkItemStyle2 resource if one can be found from this
            // control; otherwise the style is null.
            he.SeriesDefinition.PointMarkItemStyle = chartView.TryFindResource("PointMarkItemStyle2") as Style;
            // The sampling threshold applies to the whole chart and is set again for every series.
            chartView.SamplingSettings.SamplingThreshold = 1000;

            // Maps the X and Y properties of each PointViewModel; the KeepExtremes axis mode keeps
            // extremes when sampling, and any other mode falls back to Average.
            he.ItemMappings.Add(new ItemMapping() {
                FieldName = "X",
                DataPointMember = DataPointMember.XValue,
                SamplingFunction = viewModel.XAxisSamplingMode ==
                                   ChartAxisSamplingMode.KeepExtremes ? ChartSamplingFunction.KeepExtremes : ChartSamplingFunction.Average
            });
            he.ItemMappings.Add(new ItemMapping() {
                FieldName = "Y",
                DataPointMember = DataPointMember.YValue,
                SamplingFunction = viewModel.YAxisSamplingMode ==
                                   ChartAxisSamplingMode.KeepExtremes ? ChartSamplingFunction.KeepExtremes : ChartSamplingFunction.Average
            });

            chartView.SeriesMappings.Add(he);
            chartView.GraphToSeriesMapping.Add(graph, he);
        }

        /// <summary>
        /// Solid strokes return an empty LineSeries style. Any other stroke style returns a
        /// SelfDrawingSeries style whose border path gets a dash array chosen by StrokeStyle, and
        /// styles not listed get the four-value pattern.
        /// </summary>
        private static Style GetLineStyle(LineGraphViewModel graph) {
            var baseStyle = new Style(typeof(LineSeries));

            if (graph.StrokeStyle != StrokeStyle.Solid) {
                var lineBorderStyle = new Style(typeof(System.Windows.Shapes.Path));

                var lineStyle = graph.StrokeStyle switch {
                    StrokeStyle.Dashed => new DoubleCollection() { 1.0 },
                    StrokeStyle.Dotted => new DoubleCollection { 2.0, 2.0 },
                    _ => new DoubleCollection { 1.0, 1.0, 2.0, 1.0 }
                };

                lineBorderStyle.Setters.Add(new Setter(System.Windows.Shapes.Shape.StrokeDashArrayProperty, lineStyle));

                baseStyle = new Style(typeof(SelfDrawingSeries));
                baseStyle.Setters.Add(new Setter(SelfDrawingSeries.BorderLineStyleProperty, lineBorderStyle));
            }

            return baseStyle;
        }

        #endregion
    }
}
