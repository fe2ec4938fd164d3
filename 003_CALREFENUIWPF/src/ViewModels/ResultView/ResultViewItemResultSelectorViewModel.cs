/*
 * Shows a list of results that the user can pick from, and passes the current pick to the
 * surrounding view. The live and historical hooks fetch data, and ProcessData filters it by the
 * settings, builds a ResultGraph and prepares a list view model in _processedResultList.
 * DoUpdateDisplay then publishes that list through ResultList, whose setter moves the
 * SelectedItemsChanged subscription and reports the selection to View. Settings changes choose
 * whether cursor time or visible range drives historical fetching; the other event only refreshes
 * per-result details or the cursor marker. DoGetAndUpdateHistoricalDetails loads those details one
 * double result at a time and stops early when the request is cancelled.
 */
using CALREFEN.Babel;
using CALREFEN.Math;
using CALREFEN.Math.Calculation;
using CALREFEN.Platform.Windows.Toolkit.Product;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Model;
using CALREFEN.Toolkit.Product;
using CALREFEN.Toolkit.Product.Theming;
using CALREFEN.Toolkit.ProductInformationModel.Characteristics;
using CALREFEN.Toolkit.ProductInformationModel.Core;
using CALREFEN.Toolkit.ResultView;
using CALREFEN.UI.WPF.Converters.Charting;
using CALREFEN.UI.WPF.Services;
using CALREFEN.UI.WPF.Theming;
using CALREFEN.UI.WPF.ViewModels.SelectionListItemViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using TextBlock = System.Windows.Controls.TextBlock;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    /// <summary>
    /// View model for one result selector view item; it keeps the fetched data, the prepared list
    /// and the published list in separate fields so that processing and display happen in separate
    /// steps.
    /// </summary>
    public class ResultViewItemResultSelectorViewModel
        : ResultViewItemDataSourcedResultViewModelBase
    {
        #region Variables

        #region Title

        //The sole instance of title data
        private ChartTitle _titleModel =
            new ChartTitle();

        #endregion //Title

        //The result data
        private ResultSelectorViewItemData _data;

        //The result list (processed to be displayed)
        private ResultViewItemResultSelectorResultListViewModel
            _processedResultList;

        //The result list
        private ResultViewItemResultSelectorResultListViewModel
            _resultList;

        #endregion //Variables

        #region Constructor

        /// <summary>
        /// ResultSelector constructor.
        /// </summary>
        /// <param name="item">ResultViewItemViewModel object.</param>
        public ResultViewItemResultSelectorViewModel(
            ResultViewItemViewModel item)
            : base(item)
        {
            // When UserInterface.IsInProcess is true, only the first two reflected theme entries
            // are used; otherwise Take(int.MaxValue) keeps them all.
            Theme = ThemeManager2.CreateIndividualTheme(
                nameof(ResultViewItemResultSelectorViewModel),
                ViewItemSettingReflector
                    .GetThemeEntries(
                        typeof(ResultSelectorViewItemSettings),
                        themeOverridesPropertyName:
                        nameof(ResultSelectorViewItemSettings.ThemeOverrides)
                    )
                    .Take(UserInterface.IsInProcess ? 2 : int.MaxValue));

            // A change in selected products is registered as an optional historical selection
            // event.
            OptionalHistoricalSelection = new[]
            {
                ResultViewsEventType.SelectedProductsChanged
            };
        }
        #endregion //Constructor

        #region Properties

        #region Theme

        /// <summary>
        /// The theme encapsulating colors
        /// and font sizes.
        /// </summary>
        public override Theme3Base Theme { get; }

        #endregion //Theme

        #region Result

        /// <summary>
        /// The result of this module.
        /// </summary>
        public override object Result { get; } = null;

        /// <summary>
        /// Sets the result of this module to the supplied value.
        /// </summary>
        /// <param name="value">The result value.</param>
        protected override bool SetValue(object value)
        {
            // The value is discarded and success is reported; Result is a getter-only null, so
            // nothing is stored.
            return true;
        }

        #endregion //Result

        /// <summary>
        /// Gets the result list.
        /// </summary>
        public ResultViewItemResultSelectorResultListViewModel ResultList
        {
            get => _resultList;
            private set
            {
                // Returning on the same instance stops the handler being detached and attached
                // again and stops a redundant selection push.
                if (_resultList == value) return;
                // Detaching from the old list keeps a replaced list from still driving
                // SetSelectedResults.
                if (!(_resultList is null))
                    _resultList.SelectedItemsChanged -= OnResultListSelectedItemsChanged;
                _resultList = value;
                OnPropertyChanged(nameof(ResultList));
                // The handler is attached only to a non-null list, so a null ResultList has no
                // subscription.
                if (!(_resultList is null))
                    _resultList.SelectedItemsChanged += OnResultListSelectedItemsChanged;
                // The new list's selection, or null when the list is null, is published at once,
                // so the view never keeps a selection from the previous list.
                SetSelectedResults();
            }
        }

        private void OnResultListSelectedItemsChanged(object sender, EventArgs e)
        {
            SetSelectedResults();
        }

        /// <summary>
        /// Builds a ResultsSelection from the models of the selected items plus the list's
        /// ResultGraph. With no list, or with zero selected items, it sends null to View. For
        /// example, two selected items give a selection with two descriptions.
        /// </summary>
        private void SetSelectedResults()
        {
            var resultList = ResultList;
            var selectedResultItems
                = resultList?.SelectedResultItems.ToList();
            var resultDescriptions
                = selectedResultItems is {} && selectedResultItems.Any()
                      ? selectedResultItems.Select(x => x.Model).ToList()
                      : null;
            var resultsSelection
                = resultDescriptions is null
                      ? null
                      : new ResultsSelection(resultDescriptions, resultList.ResultGraph);
            View
                ?.SetSelectedResults(
                    this,
                    resultsSelection);
        }

        #region Title

        #region Title

        private LazyLocalizationString _title;

        /// <summary>
        /// Gets or sets the chart title.
        /// </summary>
        public LazyLocalizationString Title
        {
            get => _title;
            set
            {
                // Assigning an equal value raises no PropertyChanged.
                if (value == _title) return;
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        #endregion //Title

        /// <summary>
        /// Updates the title (when it should change).
        /// </summary>
        private void UpdateTitle()
        {
            // Default uses a localized key and Custom wraps the custom string. None clears the
            // title to null, and any other mode leaves the current title unchanged.
            switch (_titleModel.ChartTitleMode)
            {
                case ChartTitleMode.Default:
                    Title = "ViewItem_ResultSelector_DefaultTitle".ToLocalizableText();
                    break;
                case ChartTitleMode.Custom:
                    Title = new LazyLocalizationString(_titleModel.CustomTitle);
                    break;
                case ChartTitleMode.None:
                    Title = null;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Backing field for ShowTitleBar, set from the title mode in OnOptionChanged.
        /// </summary>
        private bool _showTitleBar;

        /// <summary>
        /// Gets or sets a value indicating
        /// whether the title bar should be shown.
        /// </summary>
        public bool ShowTitleBar
        {
            get => _showTitleBar;
            set
            {
                // Unchanged values do not notify bindings.
                if (value == _showTitleBar) return;
                _showTitleBar = value;
                OnPropertyChanged(nameof(ShowTitleBar));
            }
        }

        #endregion //Title

        #endregion //Properties

        #region Public methods

        #region Setting change event

        /// <summary>
        /// To be called when the value of a binding
        /// property in the view item settings object changes.
        /// </summary>
        /// <param name="settings">Deserialized settings.</param>
        /// <param name="onChange">
        /// What to do when the event occurs.
        /// </param>
        /// <param name="propertyName">
        /// The name of the SettingProperty that
        /// has changed (not required). Properties in 
        /// other classes must be delimited by '.'
        /// (eg. TitleBar.TitleString).
        /// </param>
        protected override void OnOptionChanged(
           ViewItemSettingBase settings,
           ViewItemOptionOnChange onChange,
           string propertyName = null)
        {
            // The cast requires settings of the result selector type; any other settings type
            // throws here.
            var specificSettings = (ResultSelectorViewItemSettings)settings;

            // A settings object without a Title falls back to a fresh ChartTitle, so _titleModel
            // is never null after this line.
            _titleModel = specificSettings.Title
                ?? new ChartTitle();

            // The title bar is shown for every mode except None.
            var showTitle = _titleModel.ChartTitleMode != ChartTitleMode.None;
            ShowTitleBar = showTitle;

            // The required event drives a fresh historical data request, and the auxiliary event
            // only reaches OnAuxiliaryHistoricalSelectionChanged. Cursor mode therefore refetches
            // on cursor moves and only reloads details on range changes; View mode does the
            // reverse. Any other mode keeps the previously assigned arrays.
            switch (specificSettings.RunRangeSyncMode)
            {
                case RunRangeSyncMode.Cursor:
                    RequiredHistoricalSelection = new[]
                    {
                        ResultViewsEventType.CursorTimeChanged
                    };
                    AuxiliaryHistoricalSelection = new[]
                    {
                        ResultViewsEventType.VisibleTimeRangeChanged
                    };
                    break;
                case RunRangeSyncMode.View:
                    RequiredHistoricalSelection = new[]
                    {
                        ResultViewsEventType.VisibleTimeRangeChanged
                    };
                    AuxiliaryHistoricalSelection = new[]
                    {
                        ResultViewsEventType.CursorTimeChanged
                    };
                    break;
            }

            // The base handler runs after the title model, the title bar flag and the event arrays
            // have been updated.
            base.OnOptionChanged(settings, onChange, propertyName);
        }

        #endregion //Setting change event

        /// <summary>
        /// Update a single option visibility.
        /// </summary>
        /// <param name="settings">ChartingSettings.</param>
        /// <param name="option">
        /// Option whose visibility is being
        /// updated.
        /// </param>
        protected override void UpdateOptionVisibility(
            ViewItemSettingBase settings,
            CALREFEN.Common.IProperty option)
        {
            var specificSettings = (ResultSelectorViewItemSettings)settings;
            // Option names are matched as literal strings, so a renamed setting property silently
            // stops having its visibility managed here.
            switch (option.Name)
            {
                case "ResultSelector.TitleFontSize":
                case "ResultSelector.TitleColor":
                case "ResultSelector.TitleBackgroundColor":
                    // Title styling options are visible only when a title exists and its mode is
                    // not None.
                    option.IsVisible = ((specificSettings.Title is {})
                                     && (specificSettings.Title.ChartTitleMode != ChartTitleMode.None));
                    break;

                case "ResultSelector.EvenRunsColor":
                case "ResultSelector.UnevenRunsColor":
                    // Marker color options appear only in a history view with their flag set. View
                    // is dereferenced without a null check, so this method expects View to be set.
                    option.IsVisible = View!.IsHistory && specificSettings.ShowLoadEnds;
                    break;
                case "ResultSelector.InvalidColor":
                    option.IsVisible = View!.IsHistory && specificSettings.ShowInvalids;
                    break;
                case "ResultSelector.WarningColor":
                    option.IsVisible = View!.IsHistory && specificSettings.ShowWarnings;
                    break;
                case "ResultSelector.ErrorColor":
                    option.IsVisible = View!.IsHistory && specificSettings.ShowErrors;
                    break;
                case "ResultSelector.CursorColor":
                    option.IsVisible = View!.IsHistory && specificSettings.ShowCursor;
                    break;
            }
        }

        /// <summary>
        /// Auxiliary events never refetch the result list; they only go to the details or cursor
        /// update.
        /// </summary>
        protected override void OnAuxiliaryHistoricalSelectionChanged(ResultViewUserSelectionState selection, ResultViewsEventType type)
        {
            UpdateResultDetails(selection, type);
        }

        /// <summary>
        /// A visible range change queues a full details reload through the update queue. A cursor
        /// time change only moves the cursor marker and fetches nothing. Other event types are
        /// ignored.
        /// </summary>
        private void UpdateResultDetails(ResultViewUserSelectionState selection, ResultViewsEventType type)
        {
            switch (type)
            {
                case ResultViewsEventType.VisibleTimeRangeChanged:
                    EnqueueUpdates(UpdateAction.GetAndUpdateDetails);
                    break;
                case ResultViewsEventType.CursorTimeChanged:
                    SetResultItemsCursorPosition(selection);
                    break;
            }
        }

        /// <summary>
        /// Sets the cursor marker on every double-typed result item as a fraction of the visible
        /// range. Returns with no change when there is no list or the settings are not of the
        /// result selector type.
        /// </summary>
        private void SetResultItemsCursorPosition(ResultViewUserSelectionState selection)
        {
            var resultList = ResultList;
            if (resultList is null)
                return;
            var specific = Model?.Settings as ResultSelectorViewItemSettings;
            if (specific is null)
                return;

            // The Cast assumes every double-typed item is a
            // ResultViewItemResultSelectorResultListItemViewModel; an item of another type would
            // throw.
            var resultItems = resultList.ResultItems
                .Where(x => x.Model.ResultType == ResultType.Double)
                .Cast<ResultViewItemResultSelectorResultListItemViewModel>()
                .ToList();
            var visibleTimeRange = selection.VisibleTimeRange;
            var cursorTime = selection.CursorTime;
            // The offset of the cursor from the range start is divided by the range's Ticks and
            // rounded to 10 decimals. For example, a start at tick 1000, a range of 4000 ticks and
            // a cursor at tick 2000 give 0.25. There is no clamping, so a cursor outside the range
            // gives a value below 0 or above 1. The result is null when ShowCursor is off or
            // either time is missing.
            double? cursorPosition =
                specific.ShowCursor
                && visibleTimeRange.HasValue
                && cursorTime.HasValue
                    ? System.Math.Round(
                        (cursorTime.Value.ToUniversalTime().Ticks
                        - visibleTimeRange.Value.Min.Ticks)
                        / (double)visibleTimeRange.Value.Ticks,
                        10)
                    : null;
            // The same position, or null, goes to each item, which hides or moves the marker on
            // all of them together.
            foreach (var x in resultItems)
                x.CursorPosition = cursorPosition;
        }

        /// <summary>
        /// Clears this instance to prepare it
        /// for repopulation.
        /// </summary>
        protected override void DoClear()
        {
            // The fetched data and the prepared list are dropped, and the display is updated at
            // once. ResultList then becomes null, its handler is detached and a null selection is
            // sent to the view.
            _data = null;
            _processedResultList = null;

            DoUpdateDisplay();
        }

        /// <summary>
        /// Gets, processes, then applies data for live display.
        /// </summary>
        /// <param name="dataSource">Live data access provider.</param>
        /// <param name="model">Definition of this instance.</param>
        /// <param name="selection">Display parameters.</param>
        protected override void DoGetLiveData(IViewItemLiveDataSource dataSource, ViewItemSetting model, ResultViewUserSelectionState selection)
        {
            // Live mode reads the newest data for this instance's InstanceId; the cast requires
            // the source to be a result selector live source.
            var data = ((IResultSelectorViewItemLiveDataSource)dataSource)
                .GetNewestResultSelectorViewItemData(InstanceId);

            var specific = (ResultSelectorViewItemSettings)model.Settings;
            ProcessData(data, specific, selection);
        }

        /// <summary>
        /// Gets, processes, then applies data for historical display.
        /// </summary>
        /// <param name="dataSource">Historical data access provider.</param>
        /// <param name="requestId">Data package request ID.</param>
        /// <param name="model">Definition of this instance.</param>
        /// <param name="selection">Display parameters.</param>
        protected override void DoGetHistoricalData(
            object dataSource,
            Guid requestId,
            ViewItemSetting model,
            ResultViewUserSelectionState selection)
        {
            var specific = (ResultSelectorViewItemSettings)model.Settings;
            // A null product selection passes null product names to the source.
            var productNames = selection.Products?.Select(x => x.Name).ToList();
            var source = (IResultSelectorViewItemDataSource)dataSource;

            // This flag stays false for any sync mode other than Cursor or View, so nothing is
            // processed in that case.
            bool requestIsValidAndDataWasUpdated = false;

            //Hint: do not do this check inside (GetNext/Last)...Cancellable, because
            //the cursor may not be inside the VisibleTimeRange!
            switch (specific.RunRangeSyncMode)
            {
                case RunRangeSyncMode.Cursor:
                    // A missing cursor time becomes the default DateTime rather than skipping the
                    // request.
                    var cursorTime = selection.CursorTime.GetValueOrDefault();
                    // The fetch result is written into _data through ref; ProcessData runs only
                    // when the helper reports a valid request with updated data.
                    requestIsValidAndDataWasUpdated =
                        RequestHistoricalDataCancellable(
                            ref _data,
                            () => source.GetResultSelectorViewItemData(requestId, cursorTime, productNames));
                    break;
                case RunRangeSyncMode.View:
                    // A missing visible range likewise becomes the range type's default value.
                    var visibleTimeRange = selection.VisibleTimeRange.GetValueOrDefault();
                    requestIsValidAndDataWasUpdated =
                        RequestHistoricalDataCancellable(
                            ref _data,
                            () => source.GetResultSelectorViewItemData(requestId, visibleTimeRange, productNames));
                    break;
            }
            if (requestIsValidAndDataWasUpdated)
                ProcessData(_data, specific, selection);
        }

        /// <summary>
        /// Processes the new data.
        /// </summary>
        /// <param name="data">The replacement data.</param>
        /// <param name="settings">
        /// The settings containing display parameters.
        /// </param>
        /// <param name="selection">The display selection.</param>
        protected void ProcessData(
            ResultSelectorViewItemData data,
            ResultSelectorViewItemSettings settings,
            ResultViewUserSelectionState selection)
        {
            // Null data clears the prepared list, and the next DoUpdateDisplay then empties
            // ResultList.
            if (data is null)
            {
                _processedResultList = null;
                return;
            }

            // ShowDoubleResults allows both Double and Diagnostic results. With both flags off, no
            // types are allowed, the filter below is empty and the list is cleared.
            var allowedResultTypes = new List<ResultType>();
            if (settings.ShowDoubleResults)
            {
                allowedResultTypes.Add(ResultType.Double);
                allowedResultTypes.Add(ResultType.Diagnostic);
            }
            if (settings.ShowSpectrumResults)
            {
                allowedResultTypes.Add(ResultType.Spectrum);
            }

            // Only descriptions that have results available and an allowed type become list items.
            var resultDescriptions = data.ResultDescriptionsWithResultsAvailable
                .Where(x => allowedResultTypes.Contains(x.ResultType))
                .ToList();

            if (!resultDescriptions.Any())
            {
                _processedResultList = null;
                return;
            }

            var hasLiveSource = HasLiveDataSource;

            // The graph is built from all descriptions, and only those with available results are
            // marked enabled. It is sent to View before the list is built, so the graph changes
            // even when the list is reused.
            var resultGraph = new ResultGraph(data.ResultDescriptions, "ResultSelector");
            resultGraph.UpdateIsEnabledForAllNodes(data.ResultDescriptionsWithResultsAvailable);
            View?.SetResultGraph(this, resultGraph, true);

            // Details are shown only without a live source, that is in historical display, and
            // only when at least one marker category is enabled.
            var showDetails = (!hasLiveSource)
                              && (settings.ShowErrors || settings.ShowWarnings || settings.ShowInvalids || settings.ShowLoadEnds);

            var newResultList = new ResultViewItemResultSelectorResultListViewModel(resultGraph)
            {
                ShowDetails = showDetails
            };
            // The new list is always built so that its item models can be compared with the
            // current list before deciding which one to keep.
            newResultList.Rebuild(resultDescriptions);

            var oldResultList = ResultList;
            // With no old list the comparison yields null, the ?? turns it into false and the
            // negation gives true. A new list is also needed when the item models differ in
            // content or order.
            var needsNewList =
                    !(oldResultList?.ResultItems.Select(x => x.Model)
                      .SequenceEqual(newResultList.ResultItems.Select(x => x.Model)) ?? false);
            if (needsNewList)
            {
                // Apply the currently selected results from the selection
                if (!(selection.Results is null))
                {
                    // The user's stored result selection is carried into the new list by matching
                    // ResultID; selected results missing from the list are skipped.
                    foreach (var selectedResult in selection.Results)
                    {
                        var selectedListResult = newResultList.ResultItems
                            .FirstOrDefault(x => x.Model.ResultID == selectedResult.ResultID);
                        if (selectedListResult is not null)
                            selectedListResult.IsSelected = true;
                    }
                }
                // The new list is only prepared here; it reaches ResultList when DoUpdateDisplay
                // runs.
                _processedResultList = newResultList;
            }
            else
            {
                // Reusing the old list keeps its selection and its event subscription, and only
                // the details flag is refreshed.
                _processedResultList = oldResultList;
                oldResultList.ShowDetails = showDetails;

                // Nodes are compared in Index order by ResultID and IsEnabled. For example, a
                // result that loses its available data flips IsEnabled and forces the graph swap.
                var oldNodes = oldResultList.ResultGraph.IdToNode.Values.OrderBy(x => x.Index);
                var newNodes = resultGraph.IdToNode.Values.OrderBy(x => x.Index);
                if (!oldNodes
                       .SequenceEqual(newNodes, new ResultGraphNodeEqualityComparer()))
                {
                    oldResultList.ResultGraph = resultGraph;
                    // The selection is published again so that the view receives it with the new
                    // graph.
                    SetSelectedResults();
                }
            }

            // The details refresh is queued on every successful processing, as if the visible
            // range had changed.
            UpdateResultDetails(selection, ResultViewsEventType.VisibleTimeRangeChanged);
        }

        /// <summary>
        /// Updates the display.
        /// </summary>
        protected override void DoUpdateDisplay()
        {
            ResultList = _processedResultList;
            UpdateTitle();
        }

        protected override void DoGetAndUpdateHistoricalDetails(object dataSource, Guid requestId, ViewItemSetting model, ResultViewUserSelectionState selection)
        {
            // Each guard returns quietly, leaving existing details untouched, when the settings or
            // source type do not match or there is no visible range.
            if (!(model.Settings is ResultSelectorViewItemSettings specific))
                return;

            if (!(dataSource is IResultSelectorViewItemDataSource source))
                return;

            var visibleTimeRange = selection.VisibleTimeRange;

            if (visibleTimeRange is null)
                return;

            var resultList = ResultList;

            // Details are loaded only for a published list whose ShowDetails is true, which
            // ProcessData allows only in historical display.
            if (resultList is not {ShowDetails: true})
                return;

            // The cursor marker is positioned before the slow per-item requests start.
            SetResultItemsCursorPosition(selection);

            // Selected items sort first, so their details load before the others.
            var resultItems = resultList.ResultItems
                .Where(x => x.Model.ResultType == ResultType.Double)
                .OrderBy(x => x.IsSelected ? 0 : 1)
                .Cast<ResultViewItemResultSelectorResultListItemViewModel>()
                .ToList();

            // Every item is cleared and marked as loading before any request, so the list shows a
            // loading state at once.
            foreach (var x in resultItems)
            {
                x.Details = null;
                x.LoadingDetails = true;
            }

            var productNames = selection.Products?.Select(x => x.Name).ToList();

            foreach (var resultItem in resultItems)
            {
                // Cancellation is checked before each request; items not reached keep null details
                // and stay marked as loading.
                if (HistoricalDetailsRequestCancelled)
                    return;

                var details = source.GetResultSelectorViewItemResultDetailsData(
                    requestId,
                    resultItem.Model.ResultID,
                    visibleTimeRange.Value,
                    productNames);

                // Categories switched off in settings are removed from the returned details before
                // display; a null result is stored as it is.
                if (details is not null)
                {
                    if (!specific.ShowErrors)
                        details.Errors = null;
                    if (!specific.ShowWarnings)
                        details.Warnings = null;
                    if (!specific.ShowInvalids)
                        details.Invalids = null;
                    if (!specific.ShowLoadEnds)
                    {
                        details.EvenRunsLoadEnds = null;
                        details.UnevenRunsLoadEnds = null;
                    }
                }

                resultItem.Details = details;
                resultItem.LoadingDetails = false;
            }
        }

        #endregion //Public methods

        #region Protected methods

        public override void OnViewsEvent(object sender, ResultViewsEventArgs args)
        {
            // The graph change raised by this item is ignored, so its own graph updates do not
            // come back to it.
            if (args.Type == ResultViewsEventType.ResultGraphChanged)
            {
                // Ignore this self-raised event
                return;
            }

            base.OnViewsEvent(sender, args);

            //Have to temporarily unhook the event handler because ClearSelection() triggers it
            if (args.Type == ResultViewsEventType.SelectedResultsChanged && args.Source != this)
            {
                var oldResultList = _resultList;
                if (oldResultList != null)
                {
                    oldResultList.SelectedItemsChanged -= OnResultListSelectedItemsChanged;
                    oldResultList.ClearSelection();
                    oldResultList.SelectedItemsChanged += OnResultListSelectedItemsChanged;
                }
            }
        }

        /// <summary>
        /// Two nodes count as equal when they have the same ResultID and the same IsEnabled flag;
        /// ProcessData uses this only through SequenceEqual.
        /// </summary>
        private class ResultGraphNodeEqualityComparer : IEqualityComparer<ResultGraphNode>
        {
            public bool Equals(ResultGraphNode x, ResultGraphNode y)
            {
                return x.Result.ResultID == y.Result.ResultID
                       && x.IsEnabled == y.IsEnabled;
            }

            public int GetHashCode(ResultGraphNode obj)
            {
                return obj.GetHashCode();
            }
        }
        #endregion //Protected methods
    }
}
