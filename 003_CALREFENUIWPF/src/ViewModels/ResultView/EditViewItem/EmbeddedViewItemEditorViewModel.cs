/*
 * Drives a step-by-step editor for one item of a result view grid: choose a view type, optionally
 * a result group, then results, options and style. Selection changes from the view reach
 * UpdateWithSelection through OnViewsEvent. That method loads the item's ViewItemSetting model
 * into the steps and decides which steps are visible and which one is selected. User edits in the
 * steps come back through event handlers that change the model and push undoable edits to the
 * editor's UndoManager, and OnEditUndoneOrRedone resyncs the steps after undo or redo. Handlers
 * are detached while steps are refreshed in code, so a refresh never records an edit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Model;
using CALREFEN.Toolkit.Product;
using CALREFEN.Toolkit.Product.Theming;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.PropertyEditor.ViewModel;
using CALREFEN.UI.WPF.Theming;
using CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup;

namespace CALREFEN.UI.WPF.ViewModels.ResultView.EditViewItem
{
    public class EmbeddedViewItemEditorViewModel : ViewModelBase, IResultViewsEventListener, IThemeSelectorWeakChangeListener
    {
        /// <summary>
        /// Last selection processed by UpdateWithSelection; used to skip repeated identical
        /// selections and set to null in OnTypesSelectedItemChanged to force a full refresh.
        /// </summary>
        private ResultViewItemCellsSelectionViewModel _selection;
        /// <summary>
        /// True only while OnTypesSelectedItemChanged applies a type change, so any
        /// UpdateWithSelection call reached in that window returns early; the handler resyncs
        /// explicitly afterwards.
        /// </summary>
        private bool _blockUpdateWithSelection;
        private readonly ResultViewViewModel _view;
        private readonly ResultViewEditorViewModel _editor;
        /// <summary>
        /// Selected item when exactly one item is selected; null for no selection, an empty cell or
        /// a multi-cell selection.
        /// </summary>
        private ResultViewItemViewModel _item;
        /// <summary>
        /// Setting of _item, or a freshly created one; replaced by a clone whenever the type
        /// changes.
        /// </summary>
        private ViewItemSetting _model;
        /// <summary>
        /// Option values by name from the last GetOptions call; supplies the old value for undo
        /// when a property changes.
        /// </summary>
        private Dictionary<string, object> _propertyValueByName;
        /// <summary>
        /// Graph read from the view at the last UpdateResultsStep; Open compares it with the
        /// current graph to detect changes made in history mode.
        /// </summary>
        private ResultGraph _brokerResultGraph;

        public StepsViewModel Steps { get; }

        public EmbeddedViewItemEditorTypeStepViewModel TypeStep { get; }

        public EmbeddedViewItemEditorResultGroupStepViewModel ResultGroupStep { get; }

        public EmbeddedViewItemEditorResultsStepViewModel ResultsStep { get; }

        public EmbeddedViewItemEditorOptionsStepViewModel OptionsStep { get; }

        /// <summary>
        /// Same step type as OptionsStep, but UpdateOptionsStep gives it only ThemeEntry
        /// properties.
        /// </summary>
        public EmbeddedViewItemEditorOptionsStepViewModel StyleStep { get; }

        public RelayCommand CloseCommand { get; }

        /// <summary>
        /// Clears the view's selection and hides the editor, then removes the theme listener on the
        /// app thread, pairing with the registration in Open.
        /// </summary>
        public void Close()
        {
            if (_editor != null)
            {
                _editor.View?.ClearSelection();
                _editor.ShowViewItemEditor = false;
            }
            ThreadingOperations.ExecuteOrBeginInvokeInAppThread(() => ThemeManager2.Instance.ThemeSelector.RemoveWeakChangeListener(this));
        }

        public void Open()
        {
            // Refresh options if editor is open and selection is unchanged, because underlying model
            //  may have been changed by graph editing features (e.g. source selection)

            if (_model != null && _view.IsHistory && _view.GetResultGraph() != _brokerResultGraph)
            {
                UpdateResultsStep();
            }

            // Registering here lets OnThemeChanged and OnCurrentThemePropertyChanged keep the
            // options and style steps current while the editor is shown.
            _editor.ViewItemEditor = this;
            ThemeManager2.Instance.ThemeSelector.AddWeakChangeListener(this);
        }

        public EmbeddedViewItemEditorViewModel(ResultViewEditorViewModel editor, ResultViewItemCellsSelectionViewModel selection)
        {
            _editor = editor;
            _view = _editor.View;

            // The base order is type, results, options, style; collection initializer assignments
            // also set the step properties.
            Steps = new StepsViewModel
            {
                Items = new UIObservableCollection<StepsItemViewModel>
                {
                    (TypeStep = new EmbeddedViewItemEditorTypeStepViewModel(_editor.ViewTypes)),
                    (ResultsStep = new EmbeddedViewItemEditorResultsStepViewModel()),
                    (OptionsStep = new EmbeddedViewItemEditorOptionsStepViewModel("ViewItemEditorStepLabel_Options")),
                    (StyleStep = new EmbeddedViewItemEditorOptionsStepViewModel("ViewItemEditorStepLabel_Style")),
                }
            };

            if (_editor.OutputsCache?.GroupedResults != null)
            {
                // The group step goes in at index 1, giving type, group, results, options, style;
                // without grouped results ResultGroupStep stays null, which is why later code
                // checks it.
                Steps.Items.Insert(1, (ResultGroupStep = new EmbeddedViewItemEditorResultGroupStepViewModel(editor.OutputsCache.GroupedResults)));
            }

            CloseCommand = new RelayCommand(Close);

            // Initial sync; _selection is still null here, so any non-null selection is processed.
            UpdateWithSelection(selection);
        }

        private void UpdateWithSelection(ResultViewItemCellsSelectionViewModel selection)
        {
            if (_blockUpdateWithSelection)
            {
                return;
            }

            // Ignore exact SAME selection

            if (selection == _selection || selection != null && _selection != null
                    && selection.IsSingleSelection == _selection.IsSingleSelection
                    && selection.GetIntBounds() == _selection.GetIntBounds()
                    && selection.SelectedItem == _selection.SelectedItem)
            {
                return;
            }

            // Detached so the programmatic changes to Types.SelectedItem below don't reach
            // OnTypesSelectedItemChanged, which would create or retype a model; reattached at the
            // end.
            TypeStep.Types.SelectedItemChanged -= OnTypesSelectedItemChanged;

            // With nothing selected, every step is hidden and no step is selected.
            if (selection == null)
            {
                // NO SELECTION
                _item = null;
                _model = null;

                TypeStep.Types.SelectedItem = null;

                if (ResultGroupStep != null)
                {
                    ResultGroupStep.Groups.SelectedItem = null;
                }

                UpdatePropertyEditor(OptionsStep.Properties.Properties, Enumerable.Empty<IProperty>());
                UpdatePropertyEditor(StyleStep.Properties.Properties, Enumerable.Empty<IProperty>());

                foreach (StepsItemViewModel step in Steps.Items)
                {
                    step.IsVisible = false;
                }

                Steps.SelectedItem = null;
            }
            else
            {
                // A multi-cell selection yields a null item, so it is handled like an empty cell:
                // only the type step is shown, and choosing a type then creates a model spanning
                // the selected bounds.
                _item = selection.IsSingleSelection ? selection.SelectedItem : null;

                if (_item == null)
                {
                    // EMPTY ITEM
                    _model = null;

                    TypeStep.Types.SelectedItem = null;

                    if (ResultGroupStep != null)
                    {
                        // With no type selected, UpdateResultGroupStep clears the group selection.
                        UpdateResultGroupStep();
                    }

                    UpdatePropertyEditor(OptionsStep.Properties.Properties, Enumerable.Empty<IProperty>());
                    UpdatePropertyEditor(StyleStep.Properties.Properties, Enumerable.Empty<IProperty>());

                    foreach (StepsItemViewModel step in Steps.Items)
                    {
                        step.IsVisible = step == TypeStep;
                    }

                    Steps.SelectedItem = TypeStep;
                }
                else
                {
                    // CONTENT ITEM (SINGLE SELECTION)
                    _model = _item.Model;

                    // Null when the model's type is not in the list, which also hides the group,
                    // options and style steps below.
                    TypeStep.Types.SelectedItem = TypeStep.Types.Items
                        .FirstOrDefault(x => Equals(x.Value, _model.ResultType));

                    if (ResultGroupStep != null)
                    {
                        UpdateResultGroupStep();
                    }

                    // The results step only applies to types that support result selection.
                    bool isMultiResult = _model.ResultType.SupportsResultSelection();

                    if (isMultiResult)
                    {
                        UpdateResultsStep();
                    }

                    UpdateOptionsStep();

                    TypeStep.IsVisible = true;

                    if (ResultGroupStep != null)
                    {
                        ResultGroupStep.IsVisible = TypeStep.Types.SelectedItem != null;
                    }

                    // Results appear for multi-result types when there is no group step, a group
                    // is chosen, or the item has missing results to resolve.
                    ResultsStep.IsVisible = isMultiResult
                        && (ResultGroupStep == null || ResultGroupStep.Groups.SelectedItem != null || _item.HasMissingResults);

                    OptionsStep.IsVisible = TypeStep.Types.SelectedItem != null;
                    StyleStep.IsVisible = OptionsStep.IsVisible;

                    // The current step is kept unless none is selected, it is the type step, it is
                    // hidden, or results are missing. Otherwise, results are chosen if that step
                    // is visible and the model has no results or missing ones. Next is the group
                    // step if it is visible and there are no results, and options in every other
                    // case. Example: a single-result type with no results and a visible group step
                    // opens on the group step.
                    if (Steps.SelectedItem == null || Steps.SelectedItem == TypeStep
                            || _item.HasMissingResults || !Steps.SelectedItem.IsVisible)
                    {
                        Steps.SelectedItem = ResultsStep.IsVisible
                                && (!_model.GetResultOrResults().Any() || _item.HasMissingResults)
                            ? (StepsItemViewModel) ResultsStep
                            : ResultGroupStep?.IsVisible == true && !_model.GetResultOrResults().Any()
                            ? ResultGroupStep
                            : OptionsStep;
                    }
                }
            }

            TypeStep.Types.SelectedItemChanged += OnTypesSelectedItemChanged;

            // Stored only after processing, so an early return keeps the previous selection.
            _selection = selection;
        }

        private void OnTypesSelectedItemChanged(object sender, EventArgs e)
        {
            // Prevents re-entry into UpdateWithSelection while the view model and selection are
            // being altered below.
            _blockUpdateWithSelection = true;

            ResultViewType type = (ResultViewType) TypeStep.Types.SelectedItem.Value;

            if (_model == null)
            {
                // Captured before the new item is selected, so the Add undo entry gets the
                // previously selected items.
                List<ViewItemSetting> selectedItems = _view.NonEmptyItems
                    .Where(x => x.IsSelected)
                    .Select(x => x.Model)
                    .ToList();

                // A new setting covers the selection's row, column and spans; trend display is on
                // only for the Status type.
                _model = new ViewItemSetting
                {
                    Row = _selection.Row,
                    Column = _selection.Column,
                    RowSpan = _selection.RowSpan,
                    ColumnSpan = _selection.ColumnSpan,
                    ResultType = type,
                    Settings = type.CreateViewItemSetting(),
                    ShowTrend = type == ResultViewType.Status,
                    IsDynamicResultSelectionEnabled = _view.ContainsResultSelector
                };

                // Must be added to the view model before GetItemForModel can find an item for it.
                _view.Model.ViewItemSettings.Add(_model);

                _item = _view.GetItemForModel(_model);

                _item.Select();

                _editor.UndoManager.Add(new UndoableAddOrEdit(
                    _editor.UndoManager, _editor.Model, _model, selectedItems, UndoableAddOrEditType.Add));
            }
            else
            {
                // Changing type of selected item

                List<ViewItemSetting> oldItems = new List<ViewItemSetting> { _model };

                // Cloned so the old model stays intact as oldItems for the undo entry while the
                // copy gets the new type.
                _model = _model.Clone();

                _model.ResultType = type;
                _model.Settings = type.CreateViewItemSetting();
                _model.ShowTrend = type == ResultViewType.Status;

                List<ResultType> types = type.GetSupportedResultTypes();
                List<ResultSourceType> sourceTypes = type.GetSupportedResultSourceTypes();

                // Keeps only results whose type and source type the new view type supports, capped
                // at its maximum count. Example: with a maximum of 1, three compatible results
                // shrink to the first one.
                _model.SetResultOrResults(_model.GetResultOrResults()
                    .Where(x => types.Contains(x.ResultType) && sourceTypes.Contains(x.ResultSourceType))
                    .Take(type.MaximumResultsCount())
                    .ToList());

                // Persisted selection could be set to disabled before - but the control enables it if no results are selected
                if (!_model.GetResultOrResults().Any()
                    && _view.ContainsResultSelector)
                {
                    _model.IsDynamicResultSelectionEnabled = true;
                }

                _editor.UndoManager.Add(new UndoableAddOrEdit(
                    _editor.UndoManager, _editor.Model, _model, oldItems, UndoableAddOrEditType.ChangeViewItemType));
            }

            _blockUpdateWithSelection = false;

            // Cleared so the same-selection check in UpdateWithSelection cannot skip the resync
            // that rebuilds the steps for the new model.
            _selection = null;

            UpdateWithSelection(_view.CellsSelectionDetails);
        }

        /// <summary>
        /// Rebuilds the results list from the newly chosen group's graph, then moves the user on.
        /// It goes to a cleared results step for types that support result selection, and to
        /// options otherwise.
        /// </summary>
        private void OnGroupsSelectedItemChanged(object sender, EventArgs e)
        {
            UpdateResultsStep();

            if (ResultGroupStep.Groups.SelectedItem != null)
            {
                if (_model.ResultType.SupportsResultSelection())
                {
                    Steps.SelectedItem = ResultsStep;
                    ResultsStep.Results.ClearSelection();
                    ResultsStep.IsVisible = true;
                }
                else
                {
                    Steps.SelectedItem = OptionsStep;
                }
            }

            // For Status settings, records an UndoableSetOption whose property carries the chosen
            // group's ProcessControllerName, with the setting's current name as the old value.
            if (_model.Settings is StatusViewItemSettings status && ResultGroupStep.Groups.SelectedItem != null)
            {
                string value = ((ResultGroup) ResultGroupStep.Groups.SelectedItem?.Value)?.ProcessControllerName;

                SimpleProperty oldValue = new SimpleProperty(nameof(status.ProcessControllerName), typeof(string), value);

                _editor.UndoManager.Add(new UndoableSetOption(
                    _editor.UndoManager, _editor.Model, _model, oldValue, status.ProcessControllerName));
            }
        }

        /// <summary>
        /// Runs for both result selection changes and toggles of dynamic selection, since
        /// UpdateResultsStep wires both events here. The previous results and flag are read before
        /// being overwritten so the undo entry can restore them.
        /// </summary>
        private void OnResultsSelectedItemsChanged(object sender, EventArgs e)
        {
            List<ResultDescription> oldValue = _model.GetResultOrResults();
            bool oldEnabled = _model.IsDynamicResultSelectionEnabled;

            _model.SetResultOrResults(ResultsStep.Results.SelectedResultItems
                .Select(x => x.Model)
                .ToList());
            _model.IsDynamicResultSelectionEnabled = ResultsStep.IsDynamicResultSelectionEnabled;

            _editor.UndoManager.Add(new UndoableSetResults(
                _editor.UndoManager, _editor.Model, _model, oldValue, oldEnabled));

            // The option and style steps are rebuilt from the item after its results change.
            UpdateOptionsStep();
        }

        #region Utils
        private void UpdateResultGroupStep()
        {
            // Detached so setting the group in code does not run OnGroupsSelectedItemChanged,
            // which would rebuild results and record undo.
            ResultGroupStep.Groups.SelectedItemChanged -= OnGroupsSelectedItemChanged;

            if (TypeStep.Types.SelectedItem == null)
            {
                ResultGroupStep.Groups.SelectedItem = null;
            }
            else
            {
                ViewItemSettingBase settings = _model.Settings;

                // Select in list explicitly
                if (settings is StatusViewItemSettings status)
                {
                    ResultGroupStep.Groups.SelectedItem = ResultGroupStep.Groups.Items
                        .FirstOrDefault(x => ((ResultGroup) x.Value).ProcessControllerName == status.ProcessControllerName);
                }
                else
                {
                    var results = _model.GetResultOrResults();

                    // For other settings, picks the first group whose graph contains any of the
                    // model's results, falling back to the current selection when none does.
                    ResultGroupStep.Groups.SelectedItem = ResultGroupStep.Groups.Items
                        .FirstOrDefault(x => results.Any(y => ((ResultGroup)x.Value).ResultGraph[y.ResultID] != null))
                        ?? ResultGroupStep.Groups.SelectedItem;
                }
            }

            ResultGroupStep.Groups.SelectedItemChanged += OnGroupsSelectedItemChanged;
        }

        private void UpdateResultsStep()
        {
            var results = ResultsStep.Results;

            // Making sure changes in one result don't create corresponding change in other, since selection is being replicated
            results.SelectedItemsChanged -= OnResultsSelectedItemsChanged;
            ResultsStep.IsDynamicResultSelectionEnabledChanged -= OnResultsSelectedItemsChanged;

            List<ResultType> supportedResultTypes = _model.ResultType.GetSupportedResultTypes();
            List<ResultSourceType> supportedResultSourceTypes = _model.ResultType.GetSupportedResultSourceTypes();

            // NOTE : Storing here for state-difference-checks in Open()
            _brokerResultGraph = _view.GetResultGraph();

            // History mode uses the view's graph. Otherwise the outputs cache graph is used when
            // there is no group step, and the selected group's graph when there is one; a missing
            // graph becomes ResultGraph.Empty.
            ResultGraph resultGraph = !_editor.IsHistory
                ? ResultGroupStep == null // History mode always uses the _brokerResultGraph
                    ? _editor.OutputsCache?.ResultGraph
                    : (ResultGroupStep.Groups.SelectedItem?.Value as ResultGroup)?.ResultGraph
                : _brokerResultGraph;

            resultGraph ??= ResultGraph.Empty;

            // Only results whose type and source type the model's view type supports are offered.
            List<ResultDescription> availableResults = resultGraph.GetOutputResults()
                .Where(x => supportedResultTypes.Contains(x.ResultType) && supportedResultSourceTypes.Contains(x.ResultSourceType))
                .ToList();
            HashSet<Guid> availableResultsLookup = new HashSet<Guid>(availableResults.Select(x => x.ResultID));
            // Results the model selects but the filtered list lacks count as missing; they are put
            // first so they stay visible and checked.
            List<ResultDescription> selectedMissingResults = _model.GetResultOrResults().Where(x => !availableResultsLookup.Contains(x.ResultID)).ToList();

            if (selectedMissingResults.Any())
            {
                availableResults.InsertRange(0, selectedMissingResults);

                List<ResultDescription> missingFromGraph = selectedMissingResults.Where(x => resultGraph[x.ResultID] == null).ToList();

                // Missing results absent from the graph itself are added to a clone, not to the
                // graph held by the view or group.
                if (missingFromGraph.Any())
                {
                    resultGraph = resultGraph.Clone();
                    resultGraph.AddFirst(missingFromGraph);
                }
            }

            // The focused result's ID is remembered so focus can be restored after Rebuild
            // replaces the items.
            Guid? currentItemId = (results.CurrentItem as ResultListResultItemViewModel)?.Model.ResultID;

            results.Rebuild(resultGraph, availableResults);

            // Multiple selection only for view types that accept several results.
            results.SelectionMode = _model.ResultType.SupportsMultipleResults() ? ListSelectionMode.Multiple : ListSelectionMode.Single;

            // Checks each of the model's results in the rebuilt list and flags those found missing
            // above.
            foreach (ResultDescription result in _model.GetResultOrResults())
            {
                var selectedItem = results.ResultItems.FirstOrDefault(x => x.Model.ResultID == result.ResultID);
                if (selectedItem != null)
                {
                    selectedItem.IsSelected = true;
                    selectedItem.IsMissing = selectedMissingResults.Contains(result);
                }
            }

            // Restores the previous focus by ID, or focuses the first selected result when nothing
            // was focused.
            results.CurrentItem = currentItemId.HasValue
                ? results.ResultItems.FirstOrDefault(x => x.Model.ResultID == currentItemId)
                : results.SelectedResultItems.FirstOrDefault();

            ResultsStep.IsDynamicResultSelectionEnabled = _model.IsDynamicResultSelectionEnabled;

            // Reattached last, so none of the assignments above records an undoable edit.
            results.SelectedItemsChanged += OnResultsSelectedItemsChanged;
            ResultsStep.IsDynamicResultSelectionEnabledChanged += OnResultsSelectedItemsChanged;
        }

        private void UpdateOptionsStep()
        {
            // Options come from the selected item's content, with flags derived from whether the
            // editor is in history mode; this needs a non-null _item.
            List<IProperty> itemOptions = ((ResultViewItemResultViewModelBase) _item.Content).GetOptions(!_editor.IsHistory, _editor.IsHistory).ToList();

            // Snapshot of current values, used as old values by OnOptionsLinksOrStyleChanged.
            _propertyValueByName = itemOptions.ToDictionary(x => x.Name, x => x.Value);

            // Theme entries go to the style step and all other options to the options step.
            UpdatePropertyEditor(OptionsStep.Properties.Properties, itemOptions.Where(x => x is not ThemeEntry));
            UpdatePropertyEditor(StyleStep.Properties.Properties, itemOptions.Where(x => x is ThemeEntry));
        }

        private void UpdatePropertyEditor(PropertyEditorViewModel propertyEditor, IEnumerable<IProperty> properties)
        {
            // Detached during Update so loading properties does not record edits.
            propertyEditor.PropertyModified -= OnOptionsLinksOrStyleChanged;

            // Set before Update so the editor's item context refers to the current item's content,
            // or null when there is none.
            propertyEditor.CreateItemContext.ResultViewItem = _item?.Content as ResultViewItemResultViewModelBase;

            propertyEditor.Update(properties);

            propertyEditor.PropertyModified += OnOptionsLinksOrStyleChanged;
        }
        #endregion

        #region Events

        #region IThemeSelectorWeakChangeListener
        /// <summary>
        /// A theme change rebuilds the options and style steps, but only when an item is being
        /// edited.
        /// </summary>
        public void OnThemeChanged()
        {
            if (_item != null)
            {
                UpdateOptionsStep();
            }
        }

        /// <summary>
        /// Only the style property whose name matches the changed theme property is refreshed.
        /// </summary>
        public void OnCurrentThemePropertyChanged(string propertyName)
        {
            if (_item == null) { return; }

            var styleProp = StyleStep.Properties.Properties.Properties.FirstOrDefault(x => x.Model.Name == propertyName);

            if (styleProp != null)
            {
                UpdateStyleProperty(styleProp);
            }
        }

        #endregion

        /// <summary>
        /// The old value comes from the snapshot, which is then set to the new value so the next
        /// change to the same property records the correct old value.
        /// </summary>
        private void OnOptionsLinksOrStyleChanged(object sender, PropertyChangedEventArgs e)
        {
            IProperty changedProperty = ((PropertyEditorViewModel) sender).PropertyList.Items
                .First(x => x.Model.Name == e.PropertyName).Model;

            object oldValue = _propertyValueByName[e.PropertyName];

            _propertyValueByName[e.PropertyName] = changedProperty.Value;

            _editor.UndoManager.Add(new UndoableSetOption(
                _editor.UndoManager, _editor.Model, _model, changedProperty, oldValue));
        }

        /// <summary>
        /// Reloads the item's options, refreshes the snapshot and updates this one list entry, then
        /// brings the style step forward if it is shown.
        /// </summary>
        private void UpdateStyleProperty(PropertyListItemViewModel styleProp)
        {
            List<IProperty> itemOptions = ((ResultViewItemResultViewModelBase) _item.Content).GetOptions(!_editor.IsHistory, _editor.IsHistory).ToList();

            _propertyValueByName = itemOptions.ToDictionary(x => x.Name, x => x.Value);

            var value = itemOptions.FirstOrDefault(x => x.Name == styleProp.Model.Name);

            styleProp.Update(value);

            if (StyleStep.IsVisible)
            {
                StyleStep.Select();
            }
        }
        #endregion

        #region IResultViewsEventListener impl
        /// <summary>
        /// Selection changes are taken only from this editor's own view. In history mode with a
        /// model loaded, a graph change rebuilds the results list.
        /// </summary>
        public void OnViewsEvent(object sender, ResultViewsEventArgs args)
        {
            if (args.Type == ResultViewsEventType.ViewItemsSelectionChanged && sender == _view)
            {
                UpdateWithSelection(args.Parameter as ResultViewItemCellsSelectionViewModel);
            }
            else if (_model != null && _view.IsHistory)
            {
                if (args.Type == ResultViewsEventType.ResultGraphChanged)
                {
                    UpdateResultsStep();
                }
            }
        }
        #endregion

        #region Undo/Redo
        /// <summary>
        /// Resyncs the steps after undo or redo, since those change the model without going through
        /// this view model's handlers.
        /// </summary>
        internal void OnEditUndoneOrRedone(UndoRedoEventArgs e)
        {
            if (e.Edit is UndoableSetResults)
            {
                // Just rebuild and update - list should have checks in it (they are triggered by the LIST rebuild)

                if (ResultGroupStep != null)
                {
                    UpdateResultGroupStep();
                }

                UpdateResultsStep();

                if (ResultsStep.IsVisible)
                {
                    ResultsStep.Select();
                }
            }
            else if (e.Edit is UndoableSetOption propChanged)
            {
                // Undoing a ProcessControllerName change affects which group matches, so the group
                // selection is recomputed.
                if (propChanged.Name == nameof(StatusViewItemSettings.ProcessControllerName) && ResultGroupStep != null)
                {
                    UpdateResultGroupStep();
                }

                // A style property is refreshed on its own; any other option rebuilds the options
                // step, which is selected only when it holds the changed property.
                PropertyListItemViewModel styleProp = StyleStep.Properties.Properties.Properties.FirstOrDefault(x => x.Model.Name == propChanged.Name);

                if (styleProp != null)
                {
                    UpdateStyleProperty(styleProp);
                }
                else
                {
                    UpdateOptionsStep();

                    if (OptionsStep.IsVisible && OptionsStep.Properties.Properties.Properties.Any(x => x.Model.Name == propChanged.Name))
                    {
                        OptionsStep.Select();
                    }
                }
            }
        }
        #endregion
    }
}
