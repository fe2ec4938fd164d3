/*
 * Shows the graphs of a spectrum chart view model as line series on a SciChart surface and keeps
 * them in step with the view model. Weak event listeners watch the chart view model, its Graphs
 * collection and each graph in it. A change to any chart view model property or to the collection
 * triggers a full Rebuild, which creates one XY data series and one fast line series per graph. A
 * graph's Points change only marks that graph dirty, and a DispatcherTimer that runs while the
 * control is loaded refills the dirty series under one suspended chart update. Visibility and
 * stroke colour changes go straight onto the mapped renderable series.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.ChartModifiers;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals;
using Abt.Controls.SciChart.Visuals.RenderableSeries;
using CALREFEN.UI.Base.Extensions;
using CALREFEN.UI.WPF.ViewModels.Result;

namespace CALREFEN.UI.WPF.Views.Result
{
    [TemplatePartAttribute(Name = "PART_Chart", Type = typeof(SciChartSurface))]
    [TemplatePartAttribute(Name = "PART_RubberBandModifier", Type = typeof(RubberBandXyZoomModifier))]
    public partial class SpectrumRealTimeView : UserControl, IWeakEventListener
    {
        /// <summary>
        /// Graphs whose Points changed since the last timer tick. ReceiveWeakEvent adds to it and
        /// OnUpdateTimerElapsed drains it, and both lock on the set itself.
        /// </summary>
        private readonly HashSet<GraphViewModel> _dirtyGraphs = new HashSet<GraphViewModel>();
        /// <summary>
        /// Both maps are refilled only by Rebuild, so lookups for a graph that is not in them do
        /// nothing.
        /// </summary>
        private readonly Dictionary<GraphViewModel, IRenderableSeries> _graphToRenderableSeries = new Dictionary<GraphViewModel, IRenderableSeries>();
        private readonly Dictionary<GraphViewModel, IDataSeries<double, double>> _graphToDataSeries = new Dictionary<GraphViewModel, IDataSeries<double, double>>();

        /// <summary>
        /// Exists only between Loaded and Unloaded.
        /// </summary>
        private DispatcherTimer _updateTimer;
        private SpectrumChartViewModel _spectrumChartViewModel;
        private ObservableCollection<GraphViewModel> _chartViewModelGraphs;
        private SciChartSurface _chart;
        private RubberBandXyZoomModifier _rubberBandModifier;

        public SpectrumRealTimeView()
        {
            InitializeComponent();
            // DataContextChanged can fire before the template is applied; Rebuild then returns
            // early because _chart is null, and OnApplyTemplate rebuilds later.
            DataContextChanged += SpectrumRealTimeViewDataContextChanged;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Ticks every 100 ms at DataBind priority on this control's dispatcher, so faster
            // Points updates are merged into at most about ten refills per second.
            _updateTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(100), DispatcherPriority.DataBind, OnUpdateTimerElapsed, Dispatcher);
            _updateTimer.Start();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _updateTimer.Stop();
            // A later Loaded creates a fresh timer rather than restarting this one.
            _updateTimer = null;
        }

        private void OnUpdateTimerElapsed(object sender, EventArgs eventArgs)
        {
            lock (_dirtyGraphs)
            {
                // When nothing is dirty, the chart is not suspended at all.
                if (_dirtyGraphs.Any())
                {
                    // Suspending batches every series refill into a single redraw when the scope
                    // is disposed.
                    using (_chart.SuspendUpdates())
                    {
                        foreach (var model in _dirtyGraphs)
                        {
                            if (_graphToDataSeries.TryGetValue(model, out var dataSeries))
                            {
                                // The whole series is replaced, not patched. A missing Y becomes
                                // 0, so points (1,null) and (2,5) give Y values 0 and 5.
                                dataSeries.Clear();
                                dataSeries.Append(model.Points.Select(p => p.X), model.Points.Select(p => p.Y.GetValueOrDefault()));
                            }
                        }
                    }

                    // This is cleared inside the lock, so a Points change raised during the flush
                    // waits and is not lost.
                    _dirtyGraphs.Clear();
                }
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The parts are resolved from the control template, and they are null until this runs.
            _chart = (SciChartSurface)Template.FindName("PART_Chart", this);
            _rubberBandModifier = (RubberBandXyZoomModifier)Template.FindName("PART_RubberBandModifier", this);
            // Rebuilds only when a view model with graphs arrived before the template; otherwise
            // DataContextChanged does the rebuild.
            if (_spectrumChartViewModel != null && _spectrumChartViewModel.Graphs != null)
            {
                Rebuild();
            }
        }

        private void SpectrumRealTimeViewDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_spectrumChartViewModel != null)
            {
                // The old view model is detached first so its events stop reaching this view.
                DetachFromSpectrumViewModel(_spectrumChartViewModel);
            }

            // A data context of any other type gives null here, and no attach or rebuild follows.
            _spectrumChartViewModel = e.NewValue as SpectrumChartViewModel;
            if (_spectrumChartViewModel != null)
            {
                AttachToSpectrumViewModel(_spectrumChartViewModel);
                Rebuild();
            }
        }

        private void AttachToSpectrumViewModel(SpectrumChartViewModel spectrumChartViewModel)
        {
            // An empty property name subscribes to every property change of the view model.
            PropertyChangedEventManager.AddListener(spectrumChartViewModel, this, string.Empty);

            _chartViewModelGraphs = spectrumChartViewModel.Graphs;

            if (_chartViewModelGraphs != null)
            {
                AttachToChartViewModelGraphs(_chartViewModelGraphs);
            }
        }

        private void DetachFromSpectrumViewModel(SpectrumChartViewModel spectrumChartViewModel)
        {
            if (_chartViewModelGraphs != null)
            {
                // Detaching runs in reverse order of attaching: graph listeners first, then the
                // view model.
                DetachFromChartViewModelGraphs(_chartViewModelGraphs);
            }

            PropertyChangedEventManager.RemoveListener(spectrumChartViewModel, this, string.Empty);
        }

        private void AttachToChartViewModelGraphs(ObservableCollection<GraphViewModel> graphs)
        {
            // Listens to the collection itself as well as to each graph currently in it.
            CollectionChangedEventManager.AddListener(graphs, this);
            foreach (var model in graphs)
            {
                AttachToGraphViewModel(model);
            }
        }

        private void DetachFromChartViewModelGraphs(ObservableCollection<GraphViewModel> graphs)
        {
            foreach (var model in graphs)
            {
                DetachFromGraphViewModel(model);
            }

            CollectionChangedEventManager.RemoveListener(graphs, this);
        }

        private void AttachToGraphViewModel(GraphViewModel graph)
        {
            PropertyChangedEventManager.AddListener(graph, this, string.Empty);
        }

        private void DetachFromGraphViewModel(GraphViewModel graph)
        {
            PropertyChangedEventManager.RemoveListener(graph, this, string.Empty);
        }

        /// <summary>
        /// The weak event managers deliver here without holding the view strongly. Dispatch is by
        /// manager type and then by sender, and every event is reported as handled.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType == typeof(PropertyChangedEventManager))
            {
                var eventArgs = (PropertyChangedEventArgs)e;
                if (sender == _spectrumChartViewModel)
                {
                    // When the Graphs collection is replaced, listeners move from the old
                    // collection to the new one before the rebuild.
                    if (eventArgs.PropertyName == nameof(SpectrumChartViewModel.Graphs))
                    {
                        if (_chartViewModelGraphs != null)
                        {
                            DetachFromChartViewModelGraphs(_chartViewModelGraphs);
                        }

                        _chartViewModelGraphs = ((SpectrumChartViewModel)sender).Graphs;
                        if (_chartViewModelGraphs != null)
                        {
                            AttachToChartViewModelGraphs(_chartViewModelGraphs);
                        }
                    }
                    // Any property change of the chart view model rebuilds, not only a change to
                    // Graphs.
                    Rebuild();
                }
                else if (sender is GraphViewModel graph)
                {
                    switch (eventArgs.PropertyName)
                    {
                        case nameof(LineGraphViewModel.Points):
                            // The lock serializes this with the timer's flush; the refill itself
                            // happens on the timer tick.
                            lock (_dirtyGraphs)
                            {
                                _dirtyGraphs.Add(graph);
                            }
                            break;
                       case nameof(GraphViewModel.IsVisible):
                            // Visibility and colour are applied right away through
                            // ExecuteOrBeginInvokeInAppThread instead of through the dirty set.
                            ThreadingOperations.ExecuteOrBeginInvokeInAppThread(
                                () =>
                                {
                                    if (_graphToRenderableSeries.TryGetValue(graph, out var renderableSeries))
                                    {
                                        renderableSeries.IsVisible = graph.IsVisible;
                                    }
                                });
                            break;
                        case nameof(LineGraphViewModel.StrokeColor):
                            ThreadingOperations.ExecuteOrBeginInvokeInAppThread(
                                () =>
                                {
                                    if (_graphToRenderableSeries.TryGetValue(graph, out var renderableSeries))
                                    {
                                        // Graphs must be LineGraphViewModel instances here and in
                                        // Rebuild, or the cast fails.
                                        renderableSeries.SeriesColor = ((LineGraphViewModel)graph).StrokeColor;
                                    }
                                });
                            break;
                    }
                }
            }
            else if (managerType == typeof(CollectionChangedEventManager))
            {
                // A collection change is not applied incrementally. Listeners are reset over the
                // current items and the chart is rebuilt.
                if (sender == _chartViewModelGraphs)
                {
                    DetachFromChartViewModelGraphs(_chartViewModelGraphs);
                    AttachToChartViewModelGraphs(_chartViewModelGraphs);
                    Rebuild();
                }
            }

            return true;
        }

        private void Rebuild()
        {
            ThreadingOperations.ExecuteOrBeginInvokeInAppThread(
                () =>
                {
                    // Without a template or a graph collection there is nothing to build;
                    // OnApplyTemplate or the next view model event retries.
                    if (_chart == null || _chartViewModelGraphs == null)
                    {
                        return;
                    }

                    // The maps are rebuilt from scratch so they match the current collection
                    // exactly.
                    _graphToRenderableSeries.Clear();
                    _graphToDataSeries.Clear();

                    foreach (var model in _chartViewModelGraphs)
                    {
                        // Data series are filled from the current Points before the chart is
                        // suspended.
                        var dataSeries = new XyDataSeries<double, double>();
                        dataSeries.Append(model.Points.Select(p => p.X), model.Points.Select(p => p.Y.GetValueOrDefault()));
                        _graphToDataSeries.Add(model, dataSeries);
                    }

                    using (_chart.SuspendUpdates())
                    {
                        // Old series are removed and new ones added inside one suspended update,
                        // so the chart redraws once.
                        _chart.RenderableSeries.Clear();

                        foreach (var model in _chartViewModelGraphs)
                        {
                            var renderableSeries = new FastLineRenderableSeries
                            {
                                SeriesColor = ((LineGraphViewModel)model).StrokeColor,
                                AntiAliasing = true,
                                IsVisible = model.IsVisible,
                                DataSeries = _graphToDataSeries[model]
                            };
                            _graphToRenderableSeries.Add(model, renderableSeries);
                            _chart.RenderableSeries.Add(renderableSeries);
                        }
                    }
                });
        }

        private void ChartMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A plain drag zooms only along the X axis; holding Ctrl at mouse down allows an XY
            // rubber band zoom.
            _rubberBandModifier.IsXAxisOnly = !Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
        }
    }
}
