/*
 * Holds the shared selection state of a grid of result view items. Each state setter ignores
 * unchanged values, stores the new one and broadcasts an event through InvokeViewsEvent to the
 * item editor while it is shown and to every result content except the sender. Selecting results
 * also derives spectrum, double and single-result selections. A run change in a history view
 * rebuilds the result graph on a background task that merges waiting requests under a lock. The
 * grid mirrors Model.ViewItemSettings into NonEmptyItems, fills free cells with 1 by 1 empty
 * cells, merges both into Items and tracks one rectangular cell selection.
 */
using CALREFEN.Math;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Extensions;
using CALREFEN.UI.WPF.Extensions;
using CALREFEN.Toolkit.Model;
using CALREFEN.Toolkit.Product;
using CALREFEN.Toolkit.ResultView;
using CALREFEN.UI.Base;
using CALREFEN.UI.Base.Utility;
using CALREFEN.UI.WPF.TypeConversion;
using CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup;
using CALREFEN.UI.WPF.ViewModels.ResultView.EditViewItem;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using CALREFEN.Common.Utility;

#nullable enable
namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    /// <summary>
    /// Implements IWeakEventListener so it can listen to Model.ViewItemSettings through
    /// CollectionChangedEventManager, and IResultViewsEventListener so events raised by items enter
    /// through OnViewsEvent.
    /// </summary>
    public class ResultViewViewModel : ViewModelBase, IWeakEventListener, IResultViewsEventListener
    {
        /// <summary>
        /// One waiting result graph rebuild. RequestId is handed to the data source so a superseded
        /// fetch can be cancelled, and the object's identity tells the worker whether it is still
        /// the newest request.
        /// </summary>
        private class ResultGraphUpdateRequestData
        {
            public Guid RequestId { get; set; }
            public Guid? Run { get; set; }
        }
        
        /// <summary>
        /// Guards _resultGraphUpdateRequestData, which RequestResultGraphUpdate writes on the
        /// caller's thread and DoUpdate reads and clears from its task.
        /// </summary>
        private readonly object _resultGraphUpdateRequestDataLock = new();

        private object? _dataSource;
        /// <summary>
        /// Non-null exactly while a DoUpdate worker is scheduled or running, and holds the newest
        /// request, which the worker serves before it clears the field.
        /// </summary>
        private ResultGraphUpdateRequestData? _resultGraphUpdateRequestData;
        /// <summary>
        /// Hold the one-way bindings created in the constructor that feed Model's SizeX into
        /// Columns and SizeY into Rows.
        /// </summary>
        private readonly PropertyBinding _columnsBinding;
        private readonly PropertyBinding _rowsBinding;

        public ViewSetting Model { get; }
        public bool IsHistory { get; }
        public AvailableOutputsCache? OutputsCache { get; }
        /// <summary>
        /// Set from outside; OnViewsEvent and InvokeSelectionChanged skip the editor while it is
        /// null.
        /// </summary>
        public ResultViewEditorViewModel? Editor { get; internal set; }
        /// <summary>
        /// Falls back to a new ViewItemTitleGenerator when the constructor gets null, so it is
        /// never null.
        /// </summary>
        public IViewItemTitleGenerator TitleGenerator { get; }

        public object? DataSource
        {
            get { return _dataSource; }
            // Both sides are typed object, so this compares references; assigning the same
            // instance again raises no DataSourceChanged event.
            set
            {
                if (value == _dataSource)
                {
                    return;
                }

                _dataSource = value;
                InvokeViewsEvent(this, this, ResultViewsEventType.DataSourceChanged);
            }
        }
        
        /// <summary>
        /// Wraps the arguments in ResultViewsEventArgs and dispatches them at once. The setters
        /// here pass this as sender and their own source argument as source, so contents can tell
        /// where a change started.
        /// </summary>
        public void InvokeViewsEvent(object sender, object source, ResultViewsEventType type, object? parameter = null)
        {
            OnViewsEvent(sender, new ResultViewsEventArgs(source, type, parameter));
        }

        /// <summary>
        /// Every view event passes through here. The item editor hears events only while
        /// ShowViewItemEditor is true, and each result content hears them unless it is the sender
        /// itself. Contents are read from NonEmptyItems at call time, so empty cells never receive
        /// events.
        /// </summary>
        public void OnViewsEvent(object sender, ResultViewsEventArgs args)
        {
            ResultViewEditorViewModel? editor = Editor;
            EmbeddedViewItemEditorViewModel? viewItemEditor = editor?.ViewItemEditor;
            if (editor?.ShowViewItemEditor == true)
            {
                viewItemEditor?.OnViewsEvent(sender, args);
            }
            foreach (ResultViewItemResultViewModelBase item in ResultContents.Where(x => x != sender))
            {
                item.OnViewsEvent(sender, args);
            }
        }
        
        #region VisibleTimeRange
        
        /// <summary>
        /// Plain fields sit behind the Get/Set pairs below; ClearSelectionState resets them without
        /// raising any event.
        /// </summary>
        private DateTimeRange? _visibleTimeRange;

        public DateTimeRange? GetVisibleTimeRange()
        {
            return _visibleTimeRange;
        }

        /// <summary>
        /// Compares with Equals, so an equal range from any source is ignored and raises no
        /// VisibleTimeRangeChanged.
        /// </summary>
        public void SetVisibleTimeRange(object source, DateTimeRange? timeRange)
        {
            if (Equals(timeRange, GetVisibleTimeRange()))
            {
                return;
            }

            _visibleTimeRange = timeRange;
            InvokeViewsEvent(this, source, ResultViewsEventType.VisibleTimeRangeChanged);
        }
        
        #endregion

        #region CursorTime

        private DateTime? _cursorTime;
        private GlobalMeasurementPointId? _cursorMeasurementPoint;

        public DateTime? GetCursorTime()
        {
            return _cursorTime;
        }

        /// <summary>
        /// Only the time decides whether anything changed. A call with the same time but another
        /// cursorMeasurementPoint returns early and keeps the old point. When the time differs,
        /// both are stored and CursorTimeChanged is raised.
        /// </summary>
        public void SetCursorTime(object source, DateTime? time, GlobalMeasurementPointId? cursorMeasurementPoint)
        {
            if (Equals(time, GetCursorTime()))
            {
                return;
            }

            _cursorTime = time;
            _cursorMeasurementPoint = cursorMeasurementPoint;
            InvokeViewsEvent(this, source, ResultViewsEventType.CursorTimeChanged);
        }
        
        #endregion

        #region SelectedProducts

        private List<SlimProductDescription>? _selectedProducts;

        public List<SlimProductDescription>? GetSelectedProducts()
        {
            return _selectedProducts;
        }

        /// <summary>
        /// An empty list is turned into null so that "nothing selected" has one form. Example: with
        /// current null, an empty list becomes null and the ReferenceEquals check returns early.
        /// With current [a, b] and products null, both checks fail, so null is stored and
        /// SelectedProductsChanged is raised.
        /// </summary>
        public void SetSelectedProducts(object source, List<SlimProductDescription>? products)
        {
            if (products?.Any() == false)
            {
                products = null;
            }
            
            List<SlimProductDescription>? currentValue = GetSelectedProducts();
            
            // SequenceEqual compares element by element, so a new list with the same products in
            // the same order counts as unchanged, while another order counts as a change.
            if (ReferenceEquals(products, currentValue) || products?.SequenceEqual(currentValue ?? new List<SlimProductDescription>()) == true)
            {
                return;
            }
            
            _selectedProducts = products;
            InvokeViewsEvent(this, source, ResultViewsEventType.SelectedProductsChanged);
        }
        
        #endregion

        #region SelectedResults

        private ResultsSelection? _selectedResults;

        public ResultsSelection? GetSelectedResults()
        {
            return _selectedResults;
        }

        /// <summary>
        /// Raises SelectedResultsChanged first, then derives the four narrower selections. Each of
        /// these raises its own event only if its derived value differs from the stored one.
        /// </summary>
        public void SetSelectedResults(object source, ResultsSelection? results)
        {
            if (Equals(results, GetSelectedResults()))
            {
                return;
            }

            _selectedResults = results;
            InvokeViewsEvent(this, source, ResultViewsEventType.SelectedResultsChanged);
            UpdateSelectedSpectrumResults(source, results);
            UpdateSelectedDoubleResults(source, results);
            UpdateSingleSelectedDoubleResult(source, results);
            UpdateSingleSelectedComplexResult(source, results);
        }
        
        #endregion

        #region SelectedSpectrumResults

        private ResultsSelection? _selectedSpectrumResults;

        public ResultsSelection? GetSelectedSpectrumResults()
        {
            return _selectedSpectrumResults;
        }
        
        private void SetSelectedSpectrumResults(object source, ResultsSelection? results)
        {
            if (Equals(results, GetSelectedSpectrumResults()))
            {
                return;
            }

            _selectedSpectrumResults = results;
            InvokeViewsEvent(this, source, ResultViewsEventType.SelectedSpectrumResultsChanged);
        }

        /// <summary>
        /// Keeps only the Complex results of the selection. If there are none and the selection is
        /// a single Double with a result graph, it falls back to the Complex results among the root
        /// inputs of that result's graph node. Example: a single Double computed from two Complex
        /// root inputs yields a selection of those two. A null input or an empty outcome gives
        /// null.
        /// </summary>
        private void UpdateSelectedSpectrumResults(object source, ResultsSelection? results)
        {
            if (results != null)
            {
                List<ResultDescription> spectrumDescriptions = (from result in results.Results
                    where result.ResultType == ResultType.Complex
                    select result).ToList();
                if (!spectrumDescriptions.Any())
                {
                    if (results.IsSingleSelection &&
                        results.Result.ResultType == ResultType.Double &&
                        results.ResultGraph != null)
                    {
                        spectrumDescriptions = (from input in results.ResultGraph[results.Result.ResultID]
                            .GetRootInputs(false)
                            where input.Result.ResultType == ResultType.Complex
                            select input.Result).ToList();
                    }
                }
                // A new ResultsSelection carrying the original graph is built on every call, so
                // whether SetSelectedSpectrumResults treats it as unchanged depends on
                // ResultsSelection's Equals.
                results = spectrumDescriptions.Any() ? new ResultsSelection(spectrumDescriptions, 
                    results.ResultGraph) : null;
            }

            SetSelectedSpectrumResults(source, results);
        }
        
        #endregion

        #region SelectedDoubleResults

        private ResultsSelection? _selectedDoubleResults;

        public ResultsSelection? GetSelectedDoubleResults()
        {
            return _selectedDoubleResults;
        }
        
        private void SetSelectedDoubleResults(object source, ResultsSelection? results)
        {
            if (Equals(results, GetSelectedDoubleResults()))
            {
                return;
            }

            _selectedDoubleResults = results;
            InvokeViewsEvent(this, source, ResultViewsEventType.SelectedDoubleResultsChanged);
        }

        /// <summary>
        /// Works like UpdateSelectedSpectrumResults in the other direction. It keeps the Double
        /// results, and for a single Complex selection with a graph it falls back to the Double
        /// outputs that GetOutputResultsForAnyOfResults reports for that result.
        /// </summary>
        private void UpdateSelectedDoubleResults(object source, ResultsSelection? results)
        {
            if (results != null)
            {
                List<ResultDescription> doubleDescriptions = (from result in results.Results
                    where result.ResultType == ResultType.Double
                    select result).ToList();
                if (!doubleDescriptions.Any())
                {
                    if (results.IsSingleSelection &&
                        results.Result.ResultType == ResultType.Complex &&
                        results.ResultGraph != null)
                    {
                        doubleDescriptions = results.ResultGraph.GetOutputResultsForAnyOfResults(results.Results, false)
                            .Where(x => x.ResultType == ResultType.Double).ToList();
                    }
                }
                results = doubleDescriptions.Any() ? new ResultsSelection(doubleDescriptions, 
                    results.ResultGraph) : null;
            }

            SetSelectedDoubleResults(source, results);
        }

        #endregion

        #region SingleSelectedDoubleResult

        private ResultsSelection? _singleSelectedDoubleResult;

        public ResultsSelection? GetSingleSelectedDoubleResult()
        {
            return _singleSelectedDoubleResult;
        }

        private void SetSingleSelectedDoubleResult(object source, ResultsSelection? results)
        {
            if (Equals(results, GetSingleSelectedDoubleResult()))
            {
                return;
            }

            _singleSelectedDoubleResult = results;
            InvokeViewsEvent(this, source, ResultViewsEventType.SingleSelectedDoubleResultChanged);
        }
        
        /// <summary>
        /// Passes the selection on only when it is a single Double result; anything else, null
        /// included, clears the stored value.
        /// </summary>
        private void UpdateSingleSelectedDoubleResult(object source, ResultsSelection? results)
        {
            results = results != null && results.IsSingleSelection && results.Result.ResultType == ResultType.Double ? results : null;
            SetSingleSelectedDoubleResult(source, results);
        }
        
        #endregion

        #region SingleSelectedComplexResult

        private ResultsSelection? _singleSelectedComplexResult;

        public ResultsSelection? GetSingleSelectedComplexResult()
        {
            return _singleSelectedComplexResult;
        }

        private void SetSingleSelectedComplexResult(object source, ResultsSelection? results)
        {
            if (Equals(results, GetSingleSelectedComplexResult()))
            {
                return;
            }

            _singleSelectedComplexResult = results;
            InvokeViewsEvent(this, source, ResultViewsEventType.SingleSelectedComplexResultChanged);
        }
        
        /// <summary>
        /// Passes the selection on only when it is a single result of type ComplexSpectrum, which
        /// is a different ResultType value from the Complex filter used for spectrum selections.
        /// </summary>
        private void UpdateSingleSelectedComplexResult(object source, ResultsSelection? results)
        {
            results = results != null && results.IsSingleSelection && results.Result.ResultType == ResultType.ComplexSpectrum ? results : null;
            SetSingleSelectedComplexResult(source, results);
        }
        
        #endregion

        #region CurrentMeasurementPoint

        private GlobalMeasurementPointId? _currentMeasurementPoint;

        public GlobalMeasurementPointId? GetCurrentMeasurementPoint()
        {
            return _currentMeasurementPoint;
        }

        /// <summary>
        /// When both the stored and the new point exist and the new one has no Index, the stored
        /// Index is carried over before comparing. Example: stored {run R, unit U, index 3} and new
        /// {R, U2, index null} becomes {R, U2, index 3}. A new {R, U, index null} whose create time
        /// also matches then equals the stored point and raises nothing.
        /// </summary>
        public void SetCurrentMeasurementPoint(object source, GlobalMeasurementPointId? point)
        {
            GlobalMeasurementPointId? currentValue = GetCurrentMeasurementPoint();
            if (currentValue != null && point != null)
            {
                if (point.Value.Index == null)
                {
                    point = new GlobalMeasurementPointId(point.Value.RunId, point.Value.UnitId,
                        point.Value.UnitCreateTime, currentValue.Value.Index);
                }
            }

            if (Equals(point, currentValue))
            {
                return;
            }
            _currentMeasurementPoint = point;
            InvokeViewsEvent(this, source, ResultViewsEventType.CurrentMeasurementPointChanged);
        }

        /// <summary>
        /// Starts as an empty array rather than null, so GetSelectedMeasurementPoints and the
        /// SequenceEqual check below do not get null from the initial state.
        /// </summary>
        private GlobalMeasurementPointId[] _selectedMeasurementPoints = Array.Empty<GlobalMeasurementPointId>();

        public GlobalMeasurementPointId[] GetSelectedMeasurementPoints()
        {
            return _selectedMeasurementPoints;
        }
        
        /// <summary>
        /// Sets the current point and the selected points as one change and raises a single event,
        /// using the same Index carry-over as SetCurrentMeasurementPoint. The event is
        /// CurrentAndSelectedMeasurementPointsChanged whenever the current point changed, even if
        /// the selection did not, and SelectedMeasurementPointsChanged when only the selection
        /// changed.
        /// </summary>
        public void SetCurrentMeasurementPointAndSelected(object source, GlobalMeasurementPointId? current, GlobalMeasurementPointId[] selected)
        {
            GlobalMeasurementPointId? currentValue = GetCurrentMeasurementPoint();
            if (currentValue != null && current != null)
            {
                if (current.Value.Index == null)
                {
                    current = new GlobalMeasurementPointId(current.Value.RunId, current.Value.UnitId,
                        current.Value.UnitCreateTime, currentValue.Value.Index);
                }
            }
            
            bool currentChanged = !Equals(current, currentValue);
            
            GlobalMeasurementPointId[] selectedValue = GetSelectedMeasurementPoints();
            // The reference check skips the element comparison when the same array is passed
            // again. selected must not be null here, because SequenceEqual throws on a null
            // argument. The array is stored as given, not copied.
            bool selectedChanged = selectedValue != selected && !selectedValue.SequenceEqual(selected);

            if ((!currentChanged && !selectedChanged))
            {
                return;
            }

            _currentMeasurementPoint = current;
            _selectedMeasurementPoints = selected;
            InvokeViewsEvent(this, source, currentChanged 
                    ? ResultViewsEventType.CurrentAndSelectedMeasurementPointsChanged 
                    : ResultViewsEventType.SelectedMeasurementPointsChanged);
        }
        
        #endregion

        #region SelectedRun

        private Guid? _selectedRun;

        public Guid? GetSelectedRun()
        {
            return _selectedRun;
        }

        /// <summary>
        /// In a history view with no result selector item, a run change also queues a result graph
        /// rebuild for that run. SelectedRunChanged is raised right after the request is queued,
        /// before the new graph exists.
        /// </summary>
        public void SetSelectedRun(object source, Guid? run)
        {
            if (Equals(run, _selectedRun))
            {
                return;
            }
            _selectedRun = run;
            if (IsHistory && !ContainsResultSelector)
            {
                RequestResultGraphUpdate(run);
            }
            InvokeViewsEvent(this, source, ResultViewsEventType.SelectedRunChanged);
        }

        /// <summary>
        /// Queues a result graph rebuild; live views and preview data sources are left alone. At
        /// most one DoUpdate worker runs at a time. If a request is already waiting, its fetch is
        /// cancelled at the data source by RequestId and the newer request replaces it for the
        /// running worker to pick up. Otherwise a new worker is started.
        /// </summary>
        private void RequestResultGraphUpdate(Guid? run)
        {
            if (!IsHistory || DataSource is IViewItemPreviewDataSource)
            {
                return;
            }

            lock (_resultGraphUpdateRequestDataLock)
            {
                ResultGraphUpdateRequestData newRequest = new ResultGraphUpdateRequestData()
                {
                    RequestId = Guid.NewGuid(),
                    Run = run
                };
                ResultGraphUpdateRequestData? currentRequest = _resultGraphUpdateRequestData;
                if (currentRequest != null)
                {
                    (DataSource as IResultSelectorViewItemDataSource)?.CancelRequest(currentRequest.RequestId);
                    _resultGraphUpdateRequestData = newRequest;
                }
                else
                {
                    // The task is started before the field is assigned below, but DoUpdate's first
                    // read takes the same lock, so it sees the new request.
                    _ = Task.Factory.StartNew(DoUpdate);
                }

                _resultGraphUpdateRequestData = newRequest;
            }
        }

        /// <summary>
        /// Worker for RequestResultGraphUpdate. It takes the newest request, fetches result
        /// selector data for its run and installs a graph built from that data. A null run or a
        /// data source of another type installs null instead. A null fetch result leaves the graph
        /// untouched, and a fetch that returns after a newer request arrived is discarded.
        /// </summary>
        private void DoUpdate()
        {
            ResultGraphUpdateRequestData? request;
            lock (_resultGraphUpdateRequestDataLock)
            {
                request = _resultGraphUpdateRequestData;
            }
            try
            {
                if (DataSource is IResultSelectorViewItemDataSource dataSource)
                {
                    // request is not null here, because workers are only started while the field
                    // holds a request and only the worker clears it.
                    if (request!.Run != null)
                    {
                        ResultSelectorViewItemData? viewItemData = dataSource.GetResultSelectorViewItemData(request.RequestId, request.Run.Value, 10000);
                        if (viewItemData == null)
                        {
                            return;
                        }

                        lock (_resultGraphUpdateRequestDataLock)
                        {
                            // A newer request replaced this one while the fetch ran, so this data
                            // is stale; the finally block below starts a worker for the newer
                            // request.
                            if (!ReferenceEquals(_resultGraphUpdateRequestData, request))
                            {
                                return;
                            }
                        }

                        ResultGraph resultGraph = new(viewItemData.ResultDescriptions, "RVEB");
                        // Enables graph nodes according to which descriptions have results
                        // available.
                        resultGraph.UpdateIsEnabledForAllNodes(viewItemData.ResultDescriptionsWithResultsAvailable);
                        SetResultGraph(this, resultGraph, true);
                        return;
                    }
                }
                SetResultGraph(this, null);
            }
            finally
            {
                // Hand-off between workers. If no newer request came in, clearing the field marks
                // the pipeline idle, so the next request starts a fresh worker; otherwise another
                // worker is started to serve it. Example: request A starts a worker, then request
                // B arrives and cancels A. When the worker finishes A it finds B stored and starts
                // another worker, which reads B.
                lock (_resultGraphUpdateRequestDataLock)
                {
                    if (ReferenceEquals(_resultGraphUpdateRequestData, request))
                    {
                        _resultGraphUpdateRequestData = null;
                    }
                    else
                    {
                        _ = Task.Factory.StartNew(DoUpdate);
                    }
                }
            }
        }
        #endregion

        #region ResultGraph
        
        private ResultGraph? _resultGraph;

        public ResultGraph? GetResultGraph()
        {
            return _resultGraph;
        }

        /// <summary>
        /// Changes are detected by reference only. With notify false the graph is swapped silently;
        /// otherwise ResultGraphChanged carries the new graph as the event parameter.
        /// </summary>
        public void SetResultGraph(object source, ResultGraph? graph, bool notify = true)
        {
            if (ReferenceEquals(graph, _resultGraph))
            {
                return;
            }

            _resultGraph = graph;
            if (notify)
            {
                InvokeViewsEvent(this, source, ResultViewsEventType.ResultGraphChanged, graph);
            }
        }
        #endregion
        
        /// <summary>
        /// Takes a snapshot of all selection fields, the derived selections and the result graph
        /// included, without raising events.
        /// </summary>
        public ResultViewUserSelectionState GetSelectionState()
        {
            return new ResultViewUserSelectionState(_visibleTimeRange, _cursorTime, _cursorMeasurementPoint, _selectedProducts, _selectedResults, _selectedSpectrumResults,
                _selectedDoubleResults, _singleSelectedDoubleResult, _singleSelectedComplexResult, _currentMeasurementPoint, _selectedMeasurementPoints, _selectedRun, _resultGraph);
        }
        
        /// <summary>
        /// Resets all selection fields directly, bypassing the setters, so no view events are
        /// raised and contents are not told. The measurement point selection goes back to an empty
        /// array, not null.
        /// </summary>
        public void ClearSelectionState()
        {
            _visibleTimeRange = null;
            _cursorTime = null;
            _cursorMeasurementPoint = null;
            _selectedProducts = null;
            _selectedResults = null;
            _selectedSpectrumResults = null;
            _selectedDoubleResults = null;
            _singleSelectedDoubleResult = null;
            _singleSelectedComplexResult = null;
            _currentMeasurementPoint = null;
            _selectedMeasurementPoints = Array.Empty<GlobalMeasurementPointId>();
            _selectedRun = null;
            _resultGraph = null;
        }

        /// <summary>
        /// Everything drawn in the grid: NonEmptyItems followed by EmptyCells, kept in that order
        /// by UpdateItems.
        /// </summary>
        public UIObservableCollection<ResultViewItemViewModel> Items { get; }
        /// <summary>
        /// One view model per entry of Model.ViewItemSettings, in the same order; ReceiveWeakEvent
        /// keeps it in step.
        /// </summary>
        public ObservingUIObservableCollection<ResultViewItemViewModel> NonEmptyItems { get; }

        /// <summary>
        /// Only contents that derive from ResultViewItemResultViewModelBase take part in view
        /// events and buffer registration; empty cells never do.
        /// </summary>
        public IEnumerable<ResultViewItemResultViewModelBase> ResultContents =>
            NonEmptyItems.Select(x => x.Content).OfType<ResultViewItemResultViewModelBase>();

        public bool ContainsTimeRangeSelector => ResultContents.OfType<ResultViewItemTimeRangeSelectorViewModel>().Any();
        public bool ContainsResultSelector => ResultContents.OfType<ResultViewItemResultSelectorViewModel>().Any();

        /// <summary>
        /// Debug aid that counts view models created and not yet finalized: the constructor
        /// increments it and the finalizer decrements it. CollectCommand forces a garbage
        /// collection so the count can drop.
        /// </summary>
        public class InstanceCounter : ViewModelBase
        {
            private int _count;
            public int Count => _count;

            public void Increment()
            {
                _count++;
                OnPropertyChanged(nameof(Count));
            }

            public void Decrement()
            {
                _count--;
                OnPropertyChanged(nameof(Count));
            }

            public RelayCommand CollectCommand { get; } = new(GC.Collect);
        }
        public static InstanceCounter Counter { get; } = new InstanceCounter();
        
        public static bool InstanceCounterVisible { get; } = ApplicationSettings.IsDebug();

        /// <summary>
        /// Builds the view model from its ViewSetting. A history view starts from the cache's
        /// historical result graph, other views from its live graph. EmptyCells, CellsSelection,
        /// NonEmptyItems and Items must exist before the Columns and Rows bindings are created,
        /// because those setters run UpdateEmptyCells, which reads all of them.
        /// </summary>
        public ResultViewViewModel(ViewSetting model, bool isHistory, AvailableOutputsCache? outputsCache, IViewItemTitleGenerator? titleGenerator)
        {
            Counter.Increment();
            Model = model;
            IsHistory = isHistory;
            OutputsCache = outputsCache;
            TitleGenerator = titleGenerator ?? new ViewItemTitleGenerator();
            if (OutputsCache != null)
            {
                _resultGraph = isHistory ? outputsCache!.HistoricalResultGraph : outputsCache!.ResultGraph;
            }
            // The items are stored in the model.
            EmptyCells = new();
            CellsSelection = new ();
            // Each ViewItemSetting gets a view model that knows this instance as its owner.
            NonEmptyItems = new ObservingUIObservableCollection<ResultViewItemViewModel>(Model.ViewItemSettings.Select(x => new ResultViewItemViewModel(x, this)));
            NonEmptyItems.CollectionChanged += OnViewItemsCollectionChanged;
            NonEmptyItems.ItemPropertyChanged += OnViewItemsPropertyChanged;
            // The listener is added on the application thread. The weak event manager keeps
            // Model.ViewItemSettings from holding this view model strongly.
            ThreadingOperations.ExecuteOrBeginInvokeInAppThread(
                () =>CollectionChangedEventManager.AddListener(Model.ViewItemSettings, this));

            Items = new UIObservableCollection<ResultViewItemViewModel>(NonEmptyItems.Concat(EmptyCells));
            _columnsBinding = new PropertyBinding(Model, "SizeX", this, 
                nameof(Columns), BindingMode.OneWay);
            _rowsBinding = new PropertyBinding(Model, "SizeY", this, 
                nameof(Rows), BindingMode.OneWay);
            ClearSelectionCommand = new RelayCommand(ClearSelection, ClearSelectionCanExecute);
        }

        /// <summary>
        /// Runs on the finalizer thread and only lowers the debug instance count.
        /// </summary>
        ~ResultViewViewModel()
        {
            Counter.Decrement();
        }

        /// <summary>
        /// Moving an item frees some cells and covers others, so the empty cells are recomputed.
        /// </summary>
        private void OnViewItemsPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ResultViewItemViewModel.Column) || 
                e.PropertyName == nameof(ResultViewItemViewModel.Row))
            {
                UpdateEmptyCells();
            }
        }

        /// <summary>
        /// Adding or removing items changes which cells are free, so empty cells are recomputed
        /// first. If a view buffer is active, contents of removed items are unregistered from it,
        /// and contents of added items are registered with the current product id.
        /// </summary>
        private void OnViewItemsCollectionChanged(object?  sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateEmptyCells();
            if (_viewBuffer == null)
            {
                return;
            }

            if (e.OldItems != null)
            {
                foreach (ResultViewItemResultViewModelBase content in e.OldItems.OfType<ResultViewItemViewModel>().Select(x => x.Content as ResultViewItemResultViewModelBase).WhereNotNull())
                {
                    content.UnregisterView(_viewBuffer);
                }
            }

            if (e.NewItems != null)
            {
                foreach (ResultViewItemResultViewModelBase content in e.NewItems.OfType<ResultViewItemViewModel>().Select(x => x.Content as ResultViewItemResultViewModelBase).WhereNotNull())
                {
                    content.RegisterView(_viewBuffer, _productId);
                }
            }
        }

        /// <summary>
        /// Called when an item swaps its content; the buffer registration moves from the old
        /// content to the new one. Does nothing while no buffer is active.
        /// </summary>
        public void OnResultViewItemContentChanged(ResultViewItemViewModel sender, ViewModelBase oldContent, ViewModelBase newContent)
        {
            if (_viewBuffer == null)
            {
                return;
            }

            if (oldContent is ResultViewItemResultViewModelBase oldContentBase)
            {
                oldContentBase.UnregisterView(_viewBuffer);
            }
                
            if (newContent is ResultViewItemResultViewModelBase newContentBase)
            {
                newContentBase.RegisterView(_viewBuffer, _productId);
            }
        }

        /// <summary>
        /// Brings Items in line with NonEmptyItems followed by EmptyCells using removals, inserts
        /// and moves rather than a reset. Example: with Items [A, E1, E2] and target [A, B, E2], E1
        /// is removed, giving [A, E2]. At index 1, B is missing and is inserted, giving [A, B, E2],
        /// and no moves are needed.
        /// </summary>
        private void UpdateItems()
        {
            List<ResultViewItemViewModel> newCollection = NonEmptyItems.Concat(EmptyCells).ToList();
            foreach (ResultViewItemViewModel item in Items.Where(c => !newCollection.Contains(c)).ToList())
            {
                (item.Content as ResultViewItemResultViewModelBase)?.UnregisterView(_viewBuffer);
                Items.Remove(item);
            }

            for (int i = 0; i < newCollection.Count; i++)
            {
                if (i >= Items.Count || (!ReferenceEquals(Items[i], newCollection[i]) && !Items.Contains(newCollection[i])))
                {
                    Items.Insert(i, newCollection[i]);
                }
            }

            // By this pass Items holds the same elements as the target, so each misplaced element
            // is found by IndexOf and moved into position.
            for (var i = 0; i < newCollection.Count; i++)
            {
                if (!ReferenceEquals(Items[i], newCollection[i]))
                {
                    var oldIndex = Items.IndexOf(newCollection[i]);
                    Items.Move(oldIndex, i);
                }
            }
        }

        /// <summary>
        /// Mirrors changes of Model.ViewItemSettings into NonEmptyItems at the same indexes.
        /// Replace updates the existing view models in place instead of creating new ones. Move,
        /// Reset and any other action throw NotSupportedException. Returns true for any sender.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (sender == Model.ViewItemSettings)
            {
                NotifyCollectionChangedEventArgs args = (NotifyCollectionChangedEventArgs)e;
                int index;
                switch (args.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        index = args.NewStartingIndex;
                        for (int i = 0; i < args.NewItems!.Count; i++)
                        {
                            NonEmptyItems.Insert(index + i, new ResultViewItemViewModel(((ViewItemSetting)args.NewItems[i]!), this));
                        }

                        break;

                    case NotifyCollectionChangedAction.Remove:
                        // Each removal at OldStartingIndex shifts the following items down, so
                        // removing at that index OldItems.Count times removes the whole block.
                        // Example: removing 2 items from index 3 calls RemoveAt(3) twice.
                        index = args.OldItems!.Count;
                        while (--index >= 0)
                        {
                            NonEmptyItems.RemoveAt(args.OldStartingIndex);
                        }

                        break;

                    case NotifyCollectionChangedAction.Replace:
                        for (int i = 0; i < args.OldItems!.Count; i++)
                        {
                            NonEmptyItems[args.OldStartingIndex + i].Update((ViewItemSetting)args.NewItems![i]!);
                        }

                        break;

                    default:
                        throw new NotSupportedException($"Unsupported CollectionChanged Action {args.Action}");
                }
            }

            return true;
        }

        /// <summary>
        /// While true, UpdateEmptyCells returns at once and leaves EmptyCells, Items and the
        /// selection as they are.
        /// </summary>
        internal bool BlockEmptyCellsUpdate;

        /// <summary>
        /// With ShowEmptyCells off, all empty cells are removed and the selection is cleared.
        /// Otherwise it records the existing empty cells and the cells each ViewItemSetting covers
        /// in 12 by 12 matrices, so rows and columns must stay below 12. It then removes empty
        /// cells outside Rows by Columns or now covered, and adds a 1 by 1 cell at each free
        /// position that lacks one. Example: Rows 2, Columns 3 and one item at row 0, column 0
        /// spanning two columns leave four empty cells.
        /// </summary>
        internal void UpdateEmptyCells()
        {
            if (BlockEmptyCellsUpdate)
            {
                return;
            }
            // First we want to remove all empty cells that are outside the bounds of the RVV.
            // This needs to work for both expanding and shrinking of the RVV.
            if (!ShowEmptyCells)
            {
                EmptyCells.Clear();
                UpdateItems();
                ClearSelection();
                return;
            }

            ResultViewItemViewModel[,] currentEmptyCellsMatrix = new ResultViewItemViewModel[12, 12];
            foreach (ResultViewItemViewModel item in EmptyCells)
            {
                currentEmptyCellsMatrix[item.Row, item.Column] = item;
            }
            bool[,] OccupiedCellsMatrix = new bool[12, 12];
            foreach (ViewItemSetting item in Model.ViewItemSettings)
            {
                // Marks every cell an item covers, from its last row and column back to its
                // origin.
                for (int r = item.Row + item.RowSpan - 1; r >= item.Row; r--)
                {
                    for (int c = item.Column + item.ColumnSpan - 1; c >= item.Column; c--)
                    {
                        OccupiedCellsMatrix[r, c] = true;
                    }
                }
            }

            for (int r = 0; r < 12; r++)
            {
                for (int c = 0; c < 12; c++)
                {
                    // Case of empty cell
                    if (currentEmptyCellsMatrix[r, c] != null)
                    {
                        // Case of cell outside the the bounds of the RVV
                        if (r >= Rows || c >= Columns || OccupiedCellsMatrix[r, c])
                        {
                            // Then we need to remove the cell.
                            EmptyCells.Remove(currentEmptyCellsMatrix[r, c]);
                        }
                    }
                    // Case of cell inside the RVV.
                    else if (r < Rows && c < Columns && !OccupiedCellsMatrix[r, c] && currentEmptyCellsMatrix[r, c] == null )
                    {
                        // Then we need to add the cell.
                        EmptyCells.Add(new ResultViewItemViewModel(this, r, c, 1, 1));
                    }
                }
            }

            // Items is rebuilt before the selection is checked, because UpdateSelection tests
            // whether the selected item is still in Items.
            UpdateItems();
            UpdateSelection();
        }

        /// <summary>
        /// Keeps the cell selection valid after the grid changed. A selection that now reaches past
        /// Columns or Rows, or whose selected item has left Items, is cleared. A single-item
        /// selection is snapped to that item's current bounds and rewrapped in a new cell that
        /// keeps the previous ShowsSelection and HidesHotMarker flags.
        /// </summary>
        private void UpdateSelection()
        {
            ResultViewItemCellsSelectionViewModel? selectedCellsDetails = CellsSelectionDetails;
            if (selectedCellsDetails != null)
            {
                Int32Rect boundsRect = selectedCellsDetails.GetIntBounds();
                if (boundsRect.X + boundsRect.Width > Columns || boundsRect.Y + boundsRect.Height > Rows ||
                    (selectedCellsDetails.SelectedItem != null && !Items.Contains(selectedCellsDetails.SelectedItem)))
                {
                    ClearSelection();
                    return;
                }
                
                if (selectedCellsDetails.SelectedItem != null)
                {
                    selectedCellsDetails.Column = selectedCellsDetails.SelectedItem.Column;
                    selectedCellsDetails.Row = selectedCellsDetails.SelectedItem.Row;
                    selectedCellsDetails.ColumnSpan = selectedCellsDetails.SelectedItem.ColumnSpan;
                    selectedCellsDetails.RowSpan = selectedCellsDetails.SelectedItem.RowSpan;
                    // CellsSelection[0] exists because CellsSelectionDetails was non-null. If the
                    // bounds and content are unchanged, the CellsSelection setter discards this
                    // new list.
                    List<ResultViewItemViewModel> selectionCells = new List<ResultViewItemViewModel>()
                    {
                        new ResultViewItemViewModel(this, selectedCellsDetails.Row, selectedCellsDetails.Column,
                            selectedCellsDetails.RowSpan,
                            selectedCellsDetails.ColumnSpan)
                        {
                            Content = selectedCellsDetails,
                            IsSelected = true,
                            ShowsSelection = CellsSelection[0].ShowsSelection,
                            HidesHotMarker = CellsSelection[0].HidesHotMarker
                        }
                    };
                    CellsSelection = selectionCells;
                }
            }
        }

        private UIObservableCollection<ResultViewItemViewModel> _emptyCells;

        /// <summary>
        /// Only assigning a different collection raises PropertyChanged for EmptyCells.
        /// </summary>
        public UIObservableCollection<ResultViewItemViewModel> EmptyCells
        {
            get => _emptyCells;
            private set
            {
                if (ReferenceEquals(value, _emptyCells))
                {
                    return;
                }

                _emptyCells = value;
                OnPropertyChanged(nameof(EmptyCells));
            }
        }

        private List<ResultViewItemViewModel> _cellsSelection;

        /// <summary>
        /// Holds zero or one selection cell. The setter ignores a new list whose single cell has
        /// the same integer bounds and equal content as the current one, so repeated rebuilds in
        /// UpdateSelection raise no PropertyChanged.
        /// </summary>
        public List<ResultViewItemViewModel> CellsSelection
        {
            get => _cellsSelection;
            private set
            {
                if (ReferenceEquals(value, _cellsSelection))
                {
                    return;
                }

                if (value != null && _cellsSelection != null && value.Count == 1 && _cellsSelection.Count == 1 &&
                    value.First().GetIntBounds() == _cellsSelection.First().GetIntBounds() && 
                    Equals(value.First().Content, _cellsSelection.First().Content))
                {
                    return;
                }
                _cellsSelection = value;

                OnPropertyChanged(nameof(CellsSelection));
            }
        }

        /// <summary>
        /// The first selection cell's content when it is a ResultViewItemCellsSelectionViewModel,
        /// else null; HasSelection is derived from it.
        /// </summary>
        public ResultViewItemCellsSelectionViewModel? CellsSelectionDetails
        {
            get
            {
                List<ResultViewItemViewModel> selection = CellsSelection;
                if (selection.Any())
                {
                    return selection[0].Content as ResultViewItemCellsSelectionViewModel;
                }

                return null;
            }
        }

        /// <summary>
        /// Computed, so SelectRange and ClearSelection raise PropertyChanged for it themselves when
        /// its value flips.
        /// </summary>
        public bool HasSelection => CellsSelectionDetails != null;

        private int _columns;
        /// <summary>
        /// Set through the one-way binding from Model's SizeX; each change recomputes the empty
        /// cells.
        /// </summary>
        public int Columns
        {
            get => _columns;
            protected set
            {
                if (value == _columns)
                {
                    return;
                }

                _columns = value;
                OnPropertyChanged(nameof(Columns));
                UpdateEmptyCells();
            }
        }

        private int _rows;
        /// <summary>
        /// Set through the one-way binding from Model's SizeY; each change recomputes the empty
        /// cells.
        /// </summary>
        public int Rows
        {
            get => _rows;
            protected set
            {
                if (value == _rows)
                {
                    return;
                }

                _rows = value;
                OnPropertyChanged(nameof(Rows));
                UpdateEmptyCells();
            }
        }

        /// <summary>
        /// Adds one 1 by 1 empty cell for each position the item covers, without checking what else
        /// occupies it; an item spanning 2 rows and 3 columns adds 6. A copy is built and assigned
        /// so EmptyCells raises PropertyChanged, then Items is synced.
        /// </summary>
        public void AddEmptyCellsFor(ResultViewItemViewModel item)
        {
            UIObservableCollection<ResultViewItemViewModel> newEmptyCells = new(EmptyCells);
            for (int iRow = 0; iRow < item.RowSpan; iRow++)
            {
                for (int iColumn = 0; iColumn < item.ColumnSpan; iColumn++)
                {
                    newEmptyCells.Add(new ResultViewItemViewModel(this, item.Row + iRow, item.Column + iColumn, 1, 1));
                }
            }
            EmptyCells = newEmptyCells;
            UpdateItems();
        }

        /// <summary>
        /// Returns the empty cells whose bounds lie inside rect, tested with Contains after both
        /// are converted by CreateCalrefenInt32Rect.
        /// </summary>
        public List<ResultViewItemViewModel> GetEmptyCellsIn(Int32Rect rect)
        {
            return EmptyCells.Where(x => rect.CreateCalrefenInt32Rect().Contains(x.GetIntBounds().CreateCalrefenInt32Rect())).ToList();
        }

        private bool _showEmptyCells;

        /// <summary>
        /// Turning this off removes all empty cells and clears the selection; turning it on fills
        /// in the free cells. Both go through UpdateEmptyCells.
        /// </summary>
        public bool ShowEmptyCells
        {
            get => _showEmptyCells;
            set
            {
                if (value == _showEmptyCells)
                {
                    return;
                }

                _showEmptyCells = value;

                OnPropertyChanged(nameof(ShowEmptyCells));
                UpdateEmptyCells();
            }
        }

        private bool _isSelectingEnabled;

        /// <summary>
        /// Enabling clears every item's ClickCommand; disabling deselects every item and clears its
        /// DoubleClickCommand. Only NonEmptyItems are touched, and SelectRange does nothing while
        /// this is false.
        /// </summary>
        public bool IsSelectingEnabled
        {
            get => _isSelectingEnabled;
            set
            {
                if (value == _isSelectingEnabled)
                {
                    return;
                }

                _isSelectingEnabled = value;

                OnPropertyChanged(nameof(IsSelectingEnabled));

                if (_isSelectingEnabled)
                {
                    foreach (ResultViewItemViewModel item in NonEmptyItems)
                    {
                        item.ClickCommand = null;
                    }
                }
                else
                {
                    foreach (ResultViewItemViewModel item in NonEmptyItems)
                    {
                        item.IsSelected = false;
                        item.DoubleClickCommand = null;
                    }
                }
            }
        }

        /// <summary>
        /// The item a single-item selection refers to, or null. It casts the first selection cell's
        /// content directly, relying on the selection cells built by SelectRange and
        /// UpdateSelection.
        /// </summary>
        public ResultViewItemViewModel? ExclusivelySelectedNonEmptyItem
        {
            get
            {
                if (!CellsSelection.Any())
                {
                    return null;
                }

                return ((ResultViewItemCellsSelectionViewModel)CellsSelection[0].Content).SelectedItem;
            }
        }

        public event EventHandler? SelectionChanged;

        /// <summary>
        /// Notifies SelectionChanged handlers, shows the item editor exactly when there is a cell
        /// selection, and broadcasts ViewItemsSelectionChanged with the selection details as the
        /// parameter.
        /// </summary>
        internal void InvokeSelectionChanged()
        {
            SelectionChanged?.Invoke(this, EventArgs.Empty);
            if (Editor != null)
            {
                Editor.ShowViewItemEditor = CellsSelectionDetails != null;
            }
            InvokeViewsEvent(this, this, ResultViewsEventType.ViewItemsSelectionChanged, CellsSelectionDetails);
        }

        /// <summary>
        /// Matches by reference to the ViewItemSetting, not by equality.
        /// </summary>
        public ResultViewItemViewModel? GetItemForModel(ViewItemSetting model)
        {
            return NonEmptyItems.FirstOrDefault(x => ReferenceEquals(x.Model, model));
        }

        /// <summary>
        /// pos is in grid units, one unit per row or column. Rect.Contains includes edges, so a
        /// point on a shared border returns the first match in Items, where non-empty items come
        /// before empty cells.
        /// </summary>
        public ResultViewItemViewModel? GetItemAt(Point pos)
        {
            return Items.Where(x => x.IsHitTestVisible).FirstOrDefault(x =>
                new Rect(x.Column, x.Row, x.ColumnSpan, x.RowSpan).Contains(pos));
        }

        /// <summary>
        /// Selects the grid region spanned by two points in grid units, snapped outward to whole
        /// cells and clamped to the grid. Example: from (1.2, 0.5) to (2.7, 1.5) gives left 1, top
        /// 0, right 3 and bottom 2, so 2 columns by 2 rows. Every non-empty item that intersects
        /// the rectangle is marked selected. Moving and resizing are enabled only for a single
        /// selection.
        /// </summary>
        public void SelectRange(Point from, Point to)
        {
            if (!_isSelectingEnabled)
            {
                return;
            }

            bool old = HasSelection;

            Rect selectedRect = new Rect(from, to);
            // A zero-width or zero-height rectangle is widened by a tiny amount on each side so it
            // still has an area for the intersection test.
            if (selectedRect.Width == 0)
            {
                selectedRect.Inflate(0.0000000001, 0);
            }

            if (selectedRect.Height == 0)
            {
                selectedRect.Inflate(0, 0.0000000001);
            }

            int left = System.Math.Min(Columns, System.Math.Max(0, (int)System.Math.Floor(System.Math.Min(from.X, to.X))));
            int top = System.Math.Min(Rows, System.Math.Max(0, (int)System.Math.Floor(System.Math.Min(from.Y, to.Y))));
            int right = System.Math.Min(Columns, System.Math.Max(0, (int)System.Math.Ceiling(System.Math.Max(from.X, to.X))));
            int bottom = System.Math.Min(Rows, System.Math.Max(0, (int)System.Math.Ceiling(System.Math.Max(from.Y, to.Y))));

            int columnSpan = right - left;
            int rowSpan = bottom - top;

            int selectedCount = 0;
            ResultViewItemViewModel? singleSelected = null;
            foreach (ResultViewItemViewModel item in NonEmptyItems)
            {
                item.IsSelected = new Rect((double)item.Column, (double)item.Row, (double)item.ColumnSpan,
                    (double)item.RowSpan).IntersectsWith(selectedRect);
                if (item.IsSelected)
                {
                    singleSelected = item;
                    selectedCount++;
                }
            }

            // Counts as a single selection only when exactly one item is hit and the snapped
            // region equals that item's bounds.
            bool singleSelection = selectedCount == 1 && singleSelected!.Column == left &&
                                   singleSelected!.Row == top && singleSelected.ColumnSpan == columnSpan &&
                                   singleSelected.RowSpan == rowSpan;
            // When from equals to, the last hit item in NonEmptyItems order wins, even if a point
            // on a border touches several, and the region snaps to its bounds.
            if ((to == from) && singleSelected != null)
            {
                // This is how we click on a single item. We expect to get a nicer feedback in RVE.
                singleSelection = true;
                left = singleSelected.Column;
                top = singleSelected.Row;
                columnSpan = singleSelected.ColumnSpan;
                rowSpan = singleSelected.RowSpan;
            }

            List<ResultViewItemViewModel> newCellsSelection = new List<ResultViewItemViewModel>();
            // A region of zero width or height, such as a drag wholly outside the grid after
            // clamping, leaves the selection empty.
            if (columnSpan > 0 && rowSpan > 0)
            {

                newCellsSelection.Add(
                    new ResultViewItemViewModel(this, top, left, rowSpan, columnSpan)
                    {
                        Content = new ResultViewItemCellsSelectionViewModel(this)
                        {
                            Row = top,
                            Column = left,
                            RowSpan = rowSpan,
                            ColumnSpan = columnSpan,
                            IsSingleSelection = singleSelection,
                            SelectedItem = singleSelection ? singleSelected : null,
                            AnySelected = selectedCount > 0,
                            CanMove = singleSelection,
                            CanResizeLeft = singleSelection,
                            CanResizeRight = singleSelection,
                            CanResizeTop = singleSelection,
                            CanResizeBottom = singleSelection,
                            CanResizeTopLeft = singleSelection,
                            CanResizeTopRight = singleSelection,
                            CanResizeBottomLeft = singleSelection,
                            CanResizeBottomRight = singleSelection
                        },
                        IsSelected = true,
                        ShowsSelection = true,
                        HidesHotMarker = false
                    }
                );
            }
            CellsSelection = newCellsSelection;
            InvokeSelectionChanged();

            if (old != HasSelection)
            {
                OnPropertyChanged(nameof(HasSelection));
            }
        }

        /// <summary>
        /// Deselects every non-empty item, empties the cell selection and notifies; HasSelection is
        /// announced only if it was true before.
        /// </summary>
        public void ClearSelection()
        {
            bool old = HasSelection;
            foreach (ResultViewItemViewModel item in NonEmptyItems)
            {
                item.IsSelected = false;
            }

            CellsSelection = new List<ResultViewItemViewModel>();
            InvokeSelectionChanged();

            if (old != HasSelection)
            {
                OnPropertyChanged(nameof(HasSelection));
            }
        }

        public ICommand ClearSelectionCommand { get; }

        /// <summary>
        /// Backs ClearSelectionCommand, which is enabled while any selection cell exists.
        /// </summary>
        private bool ClearSelectionCanExecute()
        {
            return CellsSelection.Any();
        }


        /// <summary>
        /// Flags for drag and drop that only notify bound views; nothing in this class reads them.
        /// </summary>
        private bool _showCutAndDeleteDropAreas;

        public bool ShowCutAndDeleteDropAreas
        {
            get => _showCutAndDeleteDropAreas;
            set
            {
                if (value == _showCutAndDeleteDropAreas)
                {
                    return;
                }
                _showCutAndDeleteDropAreas = value;
                OnPropertyChanged(nameof(ShowCutAndDeleteDropAreas));
            }
        }

        private bool _willDeleteOnDrop;

        public bool WillDeleteOnDrop
        {
            get => _willDeleteOnDrop;
            set
            {
                if (value == _willDeleteOnDrop)
                {
                    return;
                }

                _willDeleteOnDrop = value;
                OnPropertyChanged(nameof(WillDeleteOnDrop));
            }
        }

        private bool _willCutOnDrop;

        public bool WillCutOnDrop
        {
            get => _willCutOnDrop;
            set
            {
                if (value == _willCutOnDrop)
                {
                    return;
                }

                _willCutOnDrop = value;
                OnPropertyChanged(nameof(WillCutOnDrop));
            }
        }

        private Int32Rect? _previewDropRect;

        /// <summary>
        /// Compares the new and stored rectangles with Nullable.Equals, so setting null over null,
        /// or an equal rectangle, raises nothing.
        /// </summary>
        public Int32Rect? PreviewDropRect
        {
            get => _previewDropRect;
            set
            {
                Int32Rect? old = value;
                Int32Rect? newValue = _previewDropRect;
                
                if (Nullable.Equals(old, newValue))
                {
                    return;
                }

                _previewDropRect = value;
                OnPropertyChanged(nameof(PreviewDropRect));
            }
        }

        /// <summary>
        /// viewIds and trendResults are parallel by index, and trendResults must be at least as
        /// long as viewIds. Null entries are skipped. Each result goes to the first item whose
        /// model Id matches, and only if that item's content is a ResultViewItemDoubleViewModel.
        /// </summary>
        public void AddTrendResults(List<Guid> viewIds, ITrendResult?[] trendResults)
        {
            for (int i = 0; i < viewIds.Count; i++)
            {
                ITrendResult? trendResult = trendResults[i];
                if (trendResult != null)
                {
                    if (NonEmptyItems.FirstOrDefault(x => x.Model.Id == viewIds[i])?.Content is
                        ResultViewItemDoubleViewModel doubleResult)
                    {
                        doubleResult.TrendResult = trendResult;
                    }
                }
            }
        }
         
        public void ClearResults()
        {
            ClearResults(NonEmptyItems);
        }

        /// <summary>
        /// The sequence is turned into an array once because it is walked four times, once per
        /// content type; each matching content has its result set to null.
        /// </summary>
        public void ClearResults(IEnumerable<ResultViewItemViewModel> nonEmptyItems)
        {
            ResultViewItemViewModel[] itemsArray = nonEmptyItems as ResultViewItemViewModel[] ?? nonEmptyItems.ToArray();
            foreach (ResultViewItemDoubleViewModel doubleResult in itemsArray.Select(i => i.Content).OfType<ResultViewItemDoubleViewModel>())
            {
                doubleResult.DoubleResult = null;
                doubleResult.TrendResult = null;
            }
            foreach (ResultViewItemSpectrumViewModel spectrumResult in itemsArray.Select(i => i.Content)
                         .OfType<ResultViewItemSpectrumViewModel>())
            {
                spectrumResult.SpectrumResult = null;
            }
            foreach (ResultViewItemStringViewModel stringResult in itemsArray.Select(i => i.Content)
                         .OfType<ResultViewItemStringViewModel>())
            {
                stringResult.StringResult = null;
            }
            foreach (ResultViewItemStatusViewModel statusResult in itemsArray.Select(i => i.Content)
                         .OfType<ResultViewItemStatusViewModel>())
            {
                statusResult.SetResult(null);
            }
        }

        /// <summary>
        /// The buffer that contents are registered with, or null when registration is off. While it
        /// is null, item and content changes skip registration.
        /// </summary>
        private IViewResultBuffer? _viewBuffer;
        private Guid _productId;

        /// <summary>
        /// Registers every current result content with the buffer under productId and stores both,
        /// so items added later are registered too. A repeated call with the same buffer and
        /// product does nothing.
        /// </summary>
        public void EnableViewViewBufferRegistration(IViewResultBuffer viewBuffer, Guid productId)
        {
            if (ReferenceEquals(viewBuffer, _viewBuffer) && productId == _productId)
            {
                return;
            }

            foreach (var item in ResultContents)
            {
                item.RegisterView(viewBuffer, productId);
            }

            _viewBuffer = viewBuffer;
            _productId = productId;
        }
        
        /// <summary>
        /// Unregisters every current result content from the active buffer and drops it; does
        /// nothing if no buffer is active.
        /// </summary>
        public void DisableViewViewBufferRegistration()
        {
            if (_viewBuffer == null)
            {
                return;
            }
            
            foreach (var item in ResultContents)
            {
                item.UnregisterView(_viewBuffer);
            }

            _viewBuffer = null;
            _productId = Guid.Empty;
        }
    }
}
