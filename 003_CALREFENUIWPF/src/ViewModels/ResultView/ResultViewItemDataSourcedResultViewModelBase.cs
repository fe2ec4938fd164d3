/*
 * Manages a result-view item that fetches data from a live, preview or historical data source and
 * redraws it. It works as a single-worker queue of update actions. Data-source changes, view
 * events, option changes, live updates and Reload each call EnqueueUpdates, which trims the queue,
 * cancels running requests and appends actions. ProcessUpdateActions then runs one action at a
 * time in a started task and chains to the next through a continuation until the queue is empty.
 * Nothing runs before Load. Subclasses supply the Do* methods and the selection arrays that decide
 * when data may be fetched and which view events trigger a refetch.
 */
using CALREFEN.Common.Data;
using CALREFEN.Babel;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Product;
using CALREFEN.Toolkit.ResultView;
using CALREFEN.UI.Base;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    /// <summary>
    /// Subclasses implement DoClear, DoGetLiveData, DoGetHistoricalData and DoUpdateDisplay, which
    /// are called from the queued task rather than from the caller of EnqueueUpdates. They read
    /// HistoricalDataRequestCancelled, or use RequestHistoricalDataCancellable, to drop results of
    /// a superseded request.
    /// </summary>
    public abstract class ResultViewItemDataSourcedResultViewModelBase : ResultViewItemResultViewModelBase
    {
        #region public interface

        /// <summary>
        /// Id given to the Reload entry that ContextCommandsOnBeforeOpen inserts into the context
        /// menu.
        /// </summary>
        public const string ReloadCommandId = "ReloadCommandId";

        #region init

        /// <summary>
        /// Gates ProcessUpdateActions. Actions enqueued before Load stay in the queue and only
        /// start running once Load sets this flag.
        /// </summary>
        private bool _loaded;

        protected ResultViewItemDataSourcedResultViewModelBase(ResultViewItemViewModel item) : base(item)
        {
            // Compared against TotalSeconds in UpdateResult, so live updates that arrive within
            // 0.25 s of the last finished GetData are ignored.
            DataPollingMinPause = 0.25;
            ReloadCommand = new RelayCommand(Reload);
        }

        public RelayCommand ReloadCommand { get; }

        /// <summary>
        /// Clear comes first so that EnqueueUpdates empties the queue and cancels any running data
        /// or details request before the fresh fetch and redraw are queued.
        /// </summary>
        protected virtual void Reload()
        {
            EnqueueUpdates(UpdateAction.Clear, UpdateAction.GetData, UpdateAction.UpdateDisplay);
        }

        protected override void ContextCommandsOnBeforeOpen()
        {
            base.ContextCommandsOnBeforeOpen();

            // Inserted at index 0 so Reload is the first menu entry each time the menu is opened.
            ContextCommands.InsertItem(0,
                new ContextCommandModel("Reload".ToLocalizableText(), ReloadCommand, ReloadCommandId, false,
                    "ReloadIcon", false));
        }

        /// <summary>
        /// Runs once per instance; later calls return at once. _loaded is set before the
        /// DataSourceChanged event is raised on this item. That event copies the view's DataSource
        /// into DataSource, whose setter already starts queue processing. The explicit
        /// ProcessUpdateActions call covers the case where the source did not change and only
        /// actions queued before loading are waiting.
        /// </summary>
        public void Load()
        {
            if (_loaded)
            {
                return;
            }

            _loaded = true;
            OnViewsEvent(this, new ResultViewsEventArgs(this, ResultViewsEventType.DataSourceChanged, null));
            ProcessUpdateActions();
        }

        #endregion

        #region DataPollingEnabledWhenShowingHistoricalData

        private bool _dataPollingEnabledWhenShowingHistoricalData;

        /// <summary>
        /// When true, UpdateResult polls for data on every call, not only when new live data is
        /// reported. It still never polls a preview source and still respects DataPollingMinPause.
        /// </summary>
        public bool DataPollingEnabledWhenShowingHistoricalData
        {
            get => _dataPollingEnabledWhenShowingHistoricalData;
            protected set
            {
                if (value == _dataPollingEnabledWhenShowingHistoricalData)
                {
                    return;
                }

                _dataPollingEnabledWhenShowingHistoricalData = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region dataSource

        /// <summary>
        /// Both flags test the current _dataSource by type, so a null source is neither live nor
        /// preview.
        /// </summary>
        public bool HasLiveDataSource => _dataSource is IViewItemLiveDataSource;

        public bool HasPreviewDataSource => _dataSource is IViewItemPreviewDataSource;

        private object _dataSource;

        /// <summary>
        /// The check compares object references. The old source is detached before it is replaced
        /// so the old live source drops this item's InstanceId. A null source queues only Clear,
        /// leaving the display empty; any other source queues Clear, GetData and UpdateDisplay. The
        /// result selection is then initialised from the view's current selection state for the new
        /// source type.
        /// </summary>
        public object DataSource
        {
            get => _dataSource;
            set
            {
                if (value == _dataSource)
                {
                    return;
                }

                DetachFromLiveDataSource();
                _dataSource = value;
                OnPropertyChanged();
                OnDataSourceChanged();

                if (_dataSource != null)
                {
                    EnqueueUpdates(UpdateAction.Clear, UpdateAction.GetData, UpdateAction.UpdateDisplay);
                }
                else
                {
                    EnqueueUpdates(UpdateAction.Clear);
                }

                var view = View;
                if (view != null)
                {
                    InitResultSelection(view.GetSelectionState());
                }

                OnDataSourceChanged();
            }
        }

        protected virtual void OnDataSourceChanged()
        {
        }

        /// <summary>
        /// Only live sources track the item by InstanceId; for any other source this does nothing.
        /// It is called both when the source is replaced and when the view is unregistered.
        /// </summary>
        public void DetachFromLiveDataSource()
        {
            if (_dataSource is IViewItemLiveDataSource viewItemDataSource)
            {
                viewItemDataSource.DetachViewItem(InstanceId);
            }
        }
        #endregion

        #region isRefreshing

        private bool _isRefreshing;

        public override bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                if (value == _isRefreshing)
                {
                    return;
                }

                _isRefreshing = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region update results

        /// <summary>
        /// viewBuffer and productId are not used here. Example with DataPollingMinPause = 0.25: a
        /// live source reports new data 0.1 s after the last GetData finished, and the call is
        /// dropped. At 0.3 s, or when the stopwatch is stopped after Clear or has never run,
        /// GetData and UpdateDisplay are queued.
        /// </summary>
        public override void UpdateResult(IViewResultBuffer viewBuffer, Guid productId, bool hasNewLiveData)
        {
            if (!HasPreviewDataSource)
            {
                if (HasLiveDataSource && hasNewLiveData || DataPollingEnabledWhenShowingHistoricalData)
                {
                    if (!_timeSinceGetData.IsRunning || _timeSinceGetData.Elapsed.TotalSeconds >= DataPollingMinPause)
                    {
                        EnqueueUpdates(UpdateAction.GetData, UpdateAction.UpdateDisplay);
                    }
                }
            }
        }

        #endregion

        #region unregisterView

        /// <summary>
        /// Detaching after the base call stops a live source from keeping this item registered once
        /// its view is gone.
        /// </summary>
        public override void UnregisterView(IViewResultBuffer viewBuffer)
        {
            base.UnregisterView(viewBuffer);
            DetachFromLiveDataSource();
        }

        #endregion

        #endregion

        #region private/protected members

        /// <summary>
        /// Shared between callers' threads and the running task. Locking on this list also guards
        /// _processingUpdateAction.
        /// </summary>
        private readonly List<UpdateAction> _updateActionsQueue = new List<UpdateAction>();
        /// <summary>
        /// Static, so the hourly limit on data-error warnings is shared by every instance of every
        /// subclass. MinValue lets the first error be logged.
        /// </summary>
        private static DateTime _lastDataErrorLogTime = DateTime.MinValue;

        /// <summary>
        /// HistoricalDataRequestId and HistoricalDataRequestSource are non-null only while
        /// DoGetHistoricalData runs. CancelGetData may set HistoricalDataRequestCancelled from
        /// another thread during that time. All three are reset in the GetData finally block; the
        /// Details fields follow the same pattern for DoGetAndUpdateHistoricalDetails.
        /// </summary>
        protected Guid? HistoricalDataRequestId;
        protected object HistoricalDataRequestSource;
        protected bool HistoricalDataRequestCancelled;
        protected Guid? HistoricalDetailsRequestId;
        protected object HistoricalDetailsRequestSource;
        protected bool HistoricalDetailsRequestCancelled;

        #region update actions

        /// <summary>
        /// The declaration order is significant. EnqueueUpdates uses &lt;= to decide which running
        /// requests to cancel, relying on Clear &lt; GetData &lt; UpdateDisplay &lt;
        /// GetAndUpdateDetails.
        /// </summary>
        protected enum UpdateAction
        {
            Clear,
            GetData,
            UpdateDisplay,
            GetAndUpdateDetails,
        }

        protected abstract void DoClear();

        protected abstract void DoGetLiveData(IViewItemLiveDataSource dataSource, ViewItemSetting model,
            ResultViewUserSelectionState selection);

        protected abstract void DoGetHistoricalData(object dataSource, Guid requestId, ViewItemSetting model,
            ResultViewUserSelectionState selection);

        protected abstract void DoUpdateDisplay();

        /// <summary>
        /// With an in-process UI and neither a live nor a preview source, nothing is queued or
        /// cancelled. Clear drops the whole queue. Any other first action truncates the queue from
        /// its last occurrence onwards, so repeated requests do not pile up. Example: queue [Clear,
        /// GetData, UpdateDisplay] with a new (GetData, UpdateDisplay) removes from index 1 and
        /// appends, giving [Clear, GetData, UpdateDisplay] again. Every defined action cancels a
        /// running details request; only Clear and GetData also cancel a running data request.
        /// </summary>
        protected void EnqueueUpdates(UpdateAction firstUpdateAction, params UpdateAction[] followingUpdateActions)
        {
            if (UserInterface.IsInProcess && !HasPreviewDataSource && !HasLiveDataSource)
            {
                return;
            }

            lock (_updateActionsQueue)
            {
                if (firstUpdateAction == UpdateAction.Clear)
                {
                    _updateActionsQueue.Clear(); // The following updates don't make sense after clear
                }
                else
                {
                    var index = _updateActionsQueue.LastIndexOf(firstUpdateAction);
                    if (index != -1)
                    {
                        _updateActionsQueue.RemoveRange(index, _updateActionsQueue.Count - index);
                    }
                }

                if (firstUpdateAction <= UpdateAction.GetAndUpdateDetails)
                {
                    CancelGetAndUpdateDetails();
                }

                if (firstUpdateAction <= UpdateAction.GetData)
                {
                    CancelGetData();
                }

                _updateActionsQueue.Add(firstUpdateAction);
                // An explicit null for the params array is tolerated.
                if (followingUpdateActions != null)
                {
                    _updateActionsQueue.AddRange(followingUpdateActions);
                }
                // Called while still holding the lock; Monitor locks are reentrant, so
                // ProcessUpdateActions can lock again.
                ProcessUpdateActions();
            }
        }

        /// <summary>
        /// In seconds; only UpdateResult reads it, to throttle polling.
        /// </summary>
        protected double DataPollingMinPause { get; set; }

        /// <summary>
        /// Restarted after every GetData that had a view, source and model, whether it succeeded or
        /// not, and stopped by Clear.
        /// </summary>
        private readonly Stopwatch _timeSinceGetData = new Stopwatch();

        /// <summary>
        /// Default does nothing; runs for GetAndUpdateDetails actions with a non-live source once
        /// the historical selection requirements are met.
        /// </summary>
        protected virtual void DoGetAndUpdateHistoricalDetails(object dataSource, Guid requestId,
            ViewItemSetting model,
            ResultViewUserSelectionState selection)
        {
        }

        /// <summary>
        /// True from dequeue until ProcessUpdateAction's finally, so each instance runs at most one
        /// action at a time.
        /// </summary>
        private bool _processingUpdateAction;

        /// <summary>
        /// Takes the head of the queue and runs it in a new task. The continuation re-enters this
        /// method, which then finds the flag already cleared by ProcessUpdateAction's finally and
        /// starts the next action. The continuation runs even if the task faulted. When an
        /// EnqueueUpdates call arrives mid-action, its own call returns on the flag and the
        /// continuation picks up the new actions instead.
        /// </summary>
        private void ProcessUpdateActions()
        {
            if (!_loaded)
            {
                return;
            }

            lock (_updateActionsQueue)
            {
                if (_processingUpdateAction || !_updateActionsQueue.Any())
                {
                    return;
                }

                var nextUpdateAction = _updateActionsQueue.First();
                _updateActionsQueue.RemoveAt(0);
                _processingUpdateAction = true;

                Task.Factory.StartNew(() => { ProcessUpdateAction(nextUpdateAction); }).ContinueWith(t =>
                {
                    ProcessUpdateActions();
                });
            }
        }

        /// <summary>
        /// The outer catch logs any exception from the Do* methods through Logger.Error. GetData
        /// failures are handled inside and shown to the user as an error ModelCheckResult instead.
        /// </summary>
        private void ProcessUpdateAction(UpdateAction updateAction)
        {
            try
            {
                switch (updateAction)
                {
                    case UpdateAction.Clear:
                        // Stopping the stopwatch lets the next live update pass the UpdateResult
                        // throttle immediately.
                        DoClear();
                        IsRefreshing = false;
                        _timeSinceGetData.Stop();
                        break;

                    case UpdateAction.GetData:
                        var view = View;
                        var dataSource = DataSource;
                        var model = Model;

                        // If view, source or model is missing, the fetch is skipped silently and
                        // the stopwatch is not restarted.
                        if (view != null && dataSource != null && model != null)
                        {
                            try
                            {
                                // Reset to false by UpdateDisplay or Clear, or by
                                // OnRequiredSelectionNotAvailable when the selection check fails.
                                IsRefreshing = true;
                                var selection = view.GetSelectionState();

                                // Live fetches get no request id, so CancelGetData cannot cancel
                                // them.
                                if (dataSource is IViewItemLiveDataSource liveDataSource)
                                {
                                    if (CheckRequiredSelection(RequiredLiveSelection, selection))
                                    {
                                        DoGetLiveData(liveDataSource, model, selection);
                                    }
                                    
                                    // The ModelCheckResult is restored to the editor's result even
                                    // when the selection check failed, clearing an earlier fetch
                                    // error.
                                    Item.ModelCheckResult = Item.EditorModelCheckResult;
                                }
                                else if (!UserInterface.IsInProcess || HasPreviewDataSource)
                                {
                                    // This branch is reached only outside an in-process UI, or
                                    // with a preview source. A preview source skips the selection
                                    // check, so it is fetched even with no time range or products
                                    // selected.
                                    if (HasPreviewDataSource ||
                                        CheckRequiredSelection(RequiredHistoricalSelection, selection))
                                    {
                                        // A fresh id per request lets CancelGetData target exactly
                                        // this call. The finally block clears the id, source and
                                        // cancelled flag, so a later cancel cannot touch a
                                        // finished request and the next request starts
                                        // uncancelled.
                                        HistoricalDataRequestId = Guid.NewGuid();
                                        HistoricalDataRequestSource = dataSource;
                                        try
                                        {
                                            DoGetHistoricalData(dataSource, (Guid) HistoricalDataRequestId, model,
                                                selection);
                                        }
                                        finally
                                        {
                                            HistoricalDataRequestSource = null;
                                            HistoricalDataRequestId = null;
                                            HistoricalDataRequestCancelled = false;
                                        }
                                    }
                                    
                                    Item.ModelCheckResult = Item.EditorModelCheckResult;
                                }
                            }
                            catch (Exception e)
                            {
                                // Source is a new Guid string on every error, so each failure
                                // yields a distinct result entry.
                                Item.ModelCheckResult = new ModelCheckResultViewModel(
                                    new ModelCheckResult
                                    {
                                        Message =
                                            (string)new LocalizableText("ResultViewItemGetDataError: {0}",
                                                e.GetLocalizableMessage()),
                                        IsLocalized = true,
                                        Type = ModelCheckResultType.Error,
                                        Source = Guid.NewGuid().ToString()
                                    }, null);

                                // Limits the warning log to one entry per hour across all
                                // instances; the error result is set on every failure regardless.
                                if (CalrefenDateTime.UtcNow - _lastDataErrorLogTime > TimeSpan.FromHours(1))
                                {
                                    Logger.Warning("ResultView", $"Get Data Error:\r\n{e}");
                                    _lastDataErrorLogTime = CalrefenDateTime.UtcNow;
                                }
                            }
                            finally
                            {
                                _timeSinceGetData.Restart();
                            }
                        }

                        break;

                    case UpdateAction.UpdateDisplay:
                        // Runs even when the preceding GetData was skipped, redrawing whatever
                        // data the subclass already holds.
                        DoUpdateDisplay();
                        IsRefreshing = false;
                        break;

                    case UpdateAction.GetAndUpdateDetails:
                        // Details are fetched only for historical or preview sources; live sources
                        // ignore this action.
                        if (!HasLiveDataSource)
                        {
                            var view2 = View;
                            var dataSource2 = DataSource;
                            var model2 = Model;

                            if (view2 != null && dataSource2 != null && model2 != null)
                            {
                                try
                                {
                                    var selection = view2.GetSelectionState();

                                    if (HasPreviewDataSource ||
                                        CheckRequiredSelection(RequiredHistoricalSelection, selection))
                                    {
                                        HistoricalDetailsRequestId = Guid.NewGuid();
                                        HistoricalDetailsRequestSource = dataSource2;
                                        try
                                        {
                                            // Any exception from here or from reading the
                                            // selection is caught and dropped by the empty catch
                                            // below, so it neither reaches Logger.Error nor
                                            // changes ModelCheckResult.
                                            DoGetAndUpdateHistoricalDetails(dataSource2,
                                                (Guid) HistoricalDetailsRequestId, model2, selection);
                                        }
                                        finally
                                        {
                                            HistoricalDetailsRequestSource = null;
                                            HistoricalDetailsRequestId = null;
                                            HistoricalDetailsRequestCancelled = false;
                                        }
                                    }
                                    
                                        Item.ModelCheckResult = Item.EditorModelCheckResult;
                                }
                                catch
                                {
                                }
                            }
                        }

                        break;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
            finally
            {
                // Cleared under the lock so ProcessUpdateActions, run from the continuation, reads
                // a consistent flag.
                lock (_updateActionsQueue)
                {
                    _processingUpdateAction = false;
                }
            }
        }
        #endregion

        #region cancel

        /// <summary>
        /// Acts only while a historical data request is running. The flag is set first, so even a
        /// source that does not implement ICancellableDataSource runs to completion but has its
        /// result rejected by RequestHistoricalDataCancellable.
        /// </summary>
        protected virtual void CancelGetData()
        {
            if (HistoricalDataRequestId != null)
            {
                HistoricalDataRequestCancelled = true;
                (HistoricalDataRequestSource as ICancellableDataSource)?.CancelRequest((Guid) HistoricalDataRequestId);
            }
        }

        /// <summary>
        /// Always runs request to the end. Its value is stored in data only if the data request was
        /// not cancelled in the meantime. Example: a Reload arrives while request() runs, and the
        /// method returns false with data unchanged. It checks only the data flag, not the details
        /// flag.
        /// </summary>
        protected bool RequestHistoricalDataCancellable<T>(ref T data, Func<T> request)
        {
            var requestData = request();
            if (!HistoricalDataRequestCancelled)
            {
                data = requestData;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same scheme as CancelGetData, applied to the details request and its flag.
        /// </summary>
        protected virtual void CancelGetAndUpdateDetails()
        {
            if (HistoricalDetailsRequestId != null)
            {
                HistoricalDetailsRequestCancelled = true;
                (HistoricalDetailsRequestSource as ICancellableDataSource)?.CancelRequest(
                    (Guid) HistoricalDetailsRequestId);
            }
        }
        #endregion

        #region criteria

        /// <summary>
        /// Reached from CheckRequiredSelection inside a queued GetData. Event types without a case
        /// leave Item.Info unchanged, but the display is always cleared and IsRefreshing reset.
        /// </summary>
        protected virtual void OnRequiredSelectionNotAvailable(ResultViewsEventType missingSelection)
        {
            switch (missingSelection)
            {
                case ResultViewsEventType.VisibleTimeRangeChanged:
                    Item.Info = "ViewItemInfo_NoTimeRangeSelected".ToLocalizableText();
                    break;
                case ResultViewsEventType.CursorTimeChanged:
                    Item.Info = "ViewItemInfo_NoTimeSelected".ToLocalizableText();
                    break;
                case ResultViewsEventType.SelectedProductsChanged:
                    Item.Info = "ViewItemInfo_NoProductsSelected".ToLocalizableText();
                    break;
                case ResultViewsEventType.SelectedResultsChanged:
                    Item.Info = "ViewItemInfo_NoResultsSelected".ToLocalizableText();
                    break;
                case ResultViewsEventType.SelectedSpectrumResultsChanged:
                    Item.Info = "ViewItemInfo_NoSpectrumResultsSelected".ToLocalizableText();
                    break;
                case ResultViewsEventType.SelectedDoubleResultsChanged:
                    Item.Info = "ViewItemInfo_NoDoubleResultsSelected".ToLocalizableText();
                    break;
                case ResultViewsEventType.SingleSelectedDoubleResultChanged:
                    Item.Info = "ViewItemInfo_NoSingleDoubleResultSelected".ToLocalizableText();
                    break;
                case ResultViewsEventType.CurrentMeasurementPointChanged:
                    Item.Info = "ViewItemInfo_NoMeasurementPointSelected".ToLocalizableText();
                    break;
            }

            DoClear();
            IsRefreshing = false;
        }

        protected virtual void OnRequiredSelectionAvailable()
        {
            Item.Info = null;
        }

        /// <summary>
        /// A null or empty array counts as satisfied. When dynamic result selection is off,
        /// result-selection criteria are ignored. The first missing criterion in array order
        /// decides the info text; otherwise the info is cleared.
        /// </summary>
        private bool CheckRequiredSelection(ResultViewsEventType[] requiredSelection,
            ResultViewUserSelectionState selection)
        {
            if (requiredSelection != null)
            {
                if (!IsDynamicResultSelectionEnabled)
                {
                    requiredSelection =
                        requiredSelection.Where(x => !x.IsResultSelectionEvent()).ToArray();
                }

                foreach (var criterion in requiredSelection)
                {
                    if (!selection.HasSelectionOfType(criterion))
                    {
                        OnRequiredSelectionNotAvailable(criterion);
                        return false;
                    }
                }
            }

            OnRequiredSelectionAvailable();
            return true;
        }

        /// <summary>
        /// Set by subclasses; null is allowed. Required arrays decide whether a fetch happens.
        /// Required plus optional arrays decide which view events trigger a refetch. Auxiliary
        /// events are passed to OnAuxiliaryHistoricalSelectionChanged without a refetch.
        /// </summary>
        protected ResultViewsEventType[] RequiredLiveSelection { get; set; }
        protected ResultViewsEventType[] RequiredHistoricalSelection { get; set; }
        protected ResultViewsEventType[] OptionalLiveSelection { get; set; }
        protected ResultViewsEventType[] OptionalHistoricalSelection { get; set; }
        protected ResultViewsEventType[] AuxiliaryHistoricalSelection { get; set; }
        #endregion

        #region events
        /// <summary>
        /// View is captured before the base call, and that reference is used throughout. An event
        /// in the first switch may also match the selection criteria below and so queue further
        /// actions.
        /// </summary>
        public override void OnViewsEvent(object sender, ResultViewsEventArgs args)
        {
            var view = View;
            base.OnViewsEvent(sender, args);

            switch (args.Type)
            {
                case ResultViewsEventType.DataSourceChanged:
                    DataSource = view?.DataSource;
                    break;

                case ResultViewsEventType.Reload:
                    Reload();
                    break;
                
                case ResultViewsEventType.ResultGraphChanged:
                    EnqueueUpdates(UpdateAction.UpdateDisplay);
                    break;
            }

            // Result-selection events only update the override descriptions here. Any other listed
            // event, such as a time-range or product change, queues GetData and UpdateDisplay.
            if (GetRequiredOrOptionalSelection().Contains(args.Type))
            {
                switch (args.Type)
                {
                    case ResultViewsEventType.SelectedResultsChanged:
                    case ResultViewsEventType.SelectedSpectrumResultsChanged:
                    case ResultViewsEventType.SelectedDoubleResultsChanged:
                    case ResultViewsEventType.SingleSelectedDoubleResultChanged:
                    case ResultViewsEventType.SingleSelectedComplexResultChanged:
                        if (view == null)
                        {
                            break;
                        }

                        var state = view.GetSelectionState();
                        switch (args.Type)
                        {
                            case
                                ResultViewsEventType.SelectedResultsChanged:
                                OverrideResultDescriptions = state.Results;
                                break;
                            case
                                ResultViewsEventType.SelectedSpectrumResultsChanged:
                                OverrideResultDescriptions = state.SpectrumResults;
                                break;
                            case
                                ResultViewsEventType.SelectedDoubleResultsChanged:
                                OverrideResultDescriptions = state.DoubleResults;
                                break;
                            case
                                ResultViewsEventType.SingleSelectedDoubleResultChanged:
                                OverrideResultDescription = state.SingleDoubleResult;
                                break;
                            case
                                ResultViewsEventType.SingleSelectedComplexResultChanged:
                                OverrideResultDescription = state.SingleComplexResult;
                                break;
                        }

                        break;
                    default:
                        EnqueueUpdates(UpdateAction.GetData, UpdateAction.UpdateDisplay);
                        break;
                }
            }
            else if (AuxiliaryHistoricalSelection != null && AuxiliaryHistoricalSelection.Contains(args.Type))
            {
                if (view != null)
                {
                    OnAuxiliaryHistoricalSelectionChanged(view.GetSelectionState(), args.Type);
                }
            }
        }

        /// <summary>
        /// Uses the live arrays only when the current source is live; a null or historical source
        /// uses the historical arrays. Duplicates are kept, and result-selection events are removed
        /// when dynamic result selection is off, matching CheckRequiredSelection.
        /// </summary>
        protected List<ResultViewsEventType> GetRequiredOrOptionalSelection()
        {
            var dataSource = DataSource;

            var required = dataSource is IViewItemLiveDataSource
                ? RequiredLiveSelection
                : RequiredHistoricalSelection;

            var optional = dataSource is IViewItemLiveDataSource
                ? OptionalLiveSelection
                : OptionalHistoricalSelection;

            var criteria = new List<ResultViewsEventType>();
            if (required != null)
            {
                criteria.AddRange(required);
            }

            if (optional != null)
            {
                criteria.AddRange(optional);
            }

            if (!IsDynamicResultSelectionEnabled)
            {
                criteria = criteria.Where(x => !x.IsResultSelectionEvent()).ToList();
            }

            return criteria;
        }

        /// <summary>
        /// Only the first match in this fixed order is applied. Example: criteria containing both
        /// SelectedResultsChanged and SelectedDoubleResultsChanged set OverrideResultDescriptions
        /// to selection.Results.
        /// </summary>
        protected virtual void InitResultSelection(ResultViewUserSelectionState selection)
        {
            var criteria = GetRequiredOrOptionalSelection();
            if (criteria.Contains(ResultViewsEventType.SelectedResultsChanged))
            {
                OverrideResultDescriptions = selection.Results;
            }
            else if (criteria.Contains(ResultViewsEventType.SelectedSpectrumResultsChanged))
            {
                OverrideResultDescriptions = selection.SpectrumResults;
            }
            else if (criteria.Contains(ResultViewsEventType.SelectedDoubleResultsChanged))
            {
                OverrideResultDescriptions = selection.DoubleResults;
            }
            else if (criteria.Contains(ResultViewsEventType.SingleSelectedDoubleResultChanged))
            {
                OverrideResultDescription = selection.SingleDoubleResult;
            }
            else if (criteria.Contains(ResultViewsEventType.SingleSelectedComplexResultChanged))
            {
                OverrideResultDescription = selection.SingleComplexResult;
            }
        }

        /// <summary>
        /// Default does nothing; only reached for events listed in AuxiliaryHistoricalSelection
        /// that are not also required or optional.
        /// </summary>
        protected virtual void OnAuxiliaryHistoricalSelectionChanged(ResultViewUserSelectionState selection,
            ResultViewsEventType type)
        {
        }
        #endregion

        #region options

        protected override void OnOptionChanged(ViewItemSettingBase settings, ViewItemOptionOnChange onChange,
            string propertyName = null)
        {
            base.OnOptionChanged(settings, onChange, propertyName);

            // Maps the option's declared effect to queued actions. Other values need nothing
            // beyond the base handling.
            switch (onChange)
            {
                case ViewItemOptionOnChange.UpdateDisplay:
                    EnqueueUpdates(UpdateAction.UpdateDisplay);
                    break;

                case ViewItemOptionOnChange.GetAndUpdateData:
                    EnqueueUpdates(UpdateAction.GetData, UpdateAction.UpdateDisplay);
                    break;

                case ViewItemOptionOnChange.GetAndUpdateDetails:
                    EnqueueUpdates(UpdateAction.GetAndUpdateDetails);
                    break;
            }
        }

        #endregion
        #endregion
    }
}
