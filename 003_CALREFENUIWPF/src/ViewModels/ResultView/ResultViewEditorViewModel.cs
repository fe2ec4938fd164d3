/*
 * Lets a user edit a grid of result view items. A ViewSetting model is wrapped in a
 * ResultViewViewModel, and an edit mode switches on cell selection and empty cells. Commands
 * resize the grid, assign or edit a cell's result, cut, copy or clear selected cells, and create a
 * template. Adding, editing, replacing and deleting items go through undoables added to the
 * UndoManagerViewModel that the provider returns for the current model, while DropItem and Resize
 * move items directly and raise ConfigurationModified. Command states are refreshed when the
 * model, edit mode, grid size or view selection change, and ResultViewItemCellsSelectionViewModel
 * describes a selection as a value-comparable set of flags and bounds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Dialogs;
using CALREFEN.UI.WPF.Selectors;
using CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup;
using CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageViewStep;
using CALREFEN.UI.WPF.ViewModels.ResultView.EditViewItem;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    public class ResultViewEditorViewModel : ViewModelBase
    {
        /// <summary>
        /// Static, so every editor instance shares one clipboard; CopyCells only appends to it and
        /// nothing in this class removes entries.
        /// </summary>
        public static readonly ResultViewEditorClipboardViewModel ItemClipboard = new ResultViewEditorClipboardViewModel();
        /// <summary>
        /// True by default only when not running in-process; when false, AssignResult and
        /// EditResult open modal dialogs instead, and ShowViewItemEditor refuses to become true.
        /// </summary>
        public bool SupportsViewItemEditor { get; set; } = !UserInterface.IsInProcess;

        #region Init

        /// <summary>
        /// viewTemplateSelector and snapshotSupport may be omitted; without a template selector
        /// CreateTemplateCommand can never execute.
        /// </summary>
        public ResultViewEditorViewModel([NotNull] UndoManagerProvider undoManagerProvider, ResultViewType[] viewTypes, bool isHistory, AvailableOutputsCache outputsCache, IViewItemTitleGenerator titleGenerator, MessageDialogHostViewModel dialogHost, ViewTemplateSelectorViewModel viewTemplateSelector = null, SnapshotSupportViewModel snapshotSupport = null)
        {
            UndoManagerProvider = undoManagerProvider;
            ViewTypes = viewTypes;

            IsHistory = isHistory;

            OutputsCache = outputsCache;
            TitleGenerator = titleGenerator;
            DialogHost = dialogHost;

            ViewTemplateSelector = viewTemplateSelector;
            SnapshotSupport = snapshotSupport;

            // The source path runs through Model, so Columns follows SizeX of whichever
            // ViewSetting is assigned later, and writing Columns writes back to it; the Columns
            // setter then refreshes command states.
            _columnsBinding = new PropertyBinding(this, "Model.SizeX", this, nameof(Columns), BindingMode.TwoWay);
            _rowsBinding = new PropertyBinding(this, "Model.SizeY", this, nameof(Rows), BindingMode.TwoWay);
            // The context-menu way into edit mode is offered only when UserInterface.IsGarmerio is
            // true.
            SupportsEditStartViaContextMenu = UserInterface.IsGarmerio;
            // Activate can run only outside edit mode and Deactivate only inside it, so exactly
            // one of the two is executable at any time.
            ActivateEditModeCommand = new RelayCommand(() =>
            {
                IsInEditMode = true;
            }, () => !IsInEditMode);
            DeactivateEditModeCommand = new RelayCommand(() =>
            {
                IsInEditMode = false;
            }, () => IsInEditMode);
            ResizeGridCommand = new RelayCommand(ResizeGrid, CanResizeGrid);
            AssignResultCommand = new RelayCommand(AssignResult, AssignResultCanExecute);
            EditResultCommand = new RelayCommand(EditResult, EditResultCanExecute);
            // Cut, copy and clear share one CanExecute, so they are enabled and disabled together.
            CutCellsCommand = new RelayCommand(CutCells, CanCutCopyOrClearCells);
            CopyCellsCommand = new RelayCommand(CopyCells, CanCutCopyOrClearCells);
            ClearCellsCommand = new RelayCommand(ClearCells, CanCutCopyOrClearCells);
            CreateTemplateCommand = new RelayCommand(CreateTemplate, CanCreateTemplate);
        }

        public AvailableOutputsCache OutputsCache { get; }
        public IViewItemTitleGenerator TitleGenerator { get; }
        public MessageDialogHostViewModel DialogHost { get; }

        public ResultViewType[] ViewTypes { get; }

        public bool IsHistory { get; }

        public ViewTemplateSelectorViewModel ViewTemplateSelector { get; }
        public SnapshotSupportViewModel SnapshotSupport { get; }

        #endregion

        #region Model

        private ViewSetting _model;

        /// <summary>
        /// Assigning a different model rebuilds View (null for a null model), switches UndoManager
        /// to the one the provider keeps for that model, closes the embedded item editor and
        /// refreshes all command states.
        /// </summary>
        public ViewSetting Model
        {
            get => _model;
            set
            {
                // Reassigning the same instance is ignored, so the view, undo manager and editor
                // state survive a redundant set.
                if (ReferenceEquals(value, _model))
                    return;

                _model = value;
                OnPropertyChanged(nameof(Model));

                View = _model != null ? new ResultViewViewModel(_model, IsHistory, OutputsCache, TitleGenerator) : null;

                UndoManager = UndoManagerProvider.GetOrCreateUndoManager(_model);
                ShowViewItemEditor = false;
                // The cached editor was built with the old view's CellsSelectionDetails, so it is
                // dropped and ShowViewItemEditor creates a new one against the new view.
                _viewItemEditorInstance = null;

                UpdateCommands();
            }
        }

        #region UndoManager

        public UndoManagerProvider UndoManagerProvider { get; }

        public UndoManagerViewModel UndoManager { get; private set; }

        /// <summary>
        /// The embedded editor instance is notified before external subscribers, so it has updated
        /// itself when EditUndoneOrRedone handlers run.
        /// </summary>
        public void OnUndoManagerEditUndoneOrRedone(UndoRedoEventArgs e)
        {
            _viewItemEditorInstance?.OnEditUndoneOrRedone(e);
            EditUndoneOrRedone?.Invoke(this, e);
        }

        public event EventHandler<UndoRedoEventArgs> EditUndoneOrRedone;

        #endregion

        #endregion

        #region View

        private ResultViewViewModel _view;

        public ResultViewViewModel View
        {
            get => _view;
            // Detaches the old view (unsubscribes selection changes, clears its Editor back
            // reference) and attaches the new one, syncing its selection and empty-cell display
            // with the current edit mode.
            private set
            {
                if (ReferenceEquals(value, _view))
                    return;

                if (_view != null)
                {
                    _view.SelectionChanged -= OnViewSelectionChanged;

                    _view.Editor = null;
                }

                _view = value;

                if (View != null)
                {
                    View.Editor = this;
                    View.IsSelectingEnabled = View.ShowEmptyCells = IsInEditMode;

                    // initialize commands states of cached non-empty items that may be loaded on-demand
                    foreach (ResultViewItemViewModel i in View.NonEmptyItems)
                    {
                        if (i.Content is ResultViewItemResultViewModelBase chartItem)
                        {
                            SnapshotSupportViewModel.RestoreSnapshot(chartItem);

                            chartItem.ContextCommandsEnabled = !IsInEditMode;
                        }
                    }

                    View.SelectionChanged += OnViewSelectionChanged;
                }

                // Called even when the new view is null, so selection-dependent commands fall back
                // to disabled through the null checks in their CanExecute methods.
                OnViewSelectionChanged(null, null);

                OnPropertyChanged(nameof(View));
            }
        }

        #endregion

        #region ViewItemEditor

        private EmbeddedViewItemEditorViewModel _viewItemEditor;

        public EmbeddedViewItemEditorViewModel ViewItemEditor
        {
            get => _viewItemEditor;
            set
            {
                if (ReferenceEquals(value, _viewItemEditor))
                    return;

                _viewItemEditor = value;

                OnPropertyChanged(nameof(ViewItemEditor));
            }
        }

        private bool _showViewItemEditor = false;

        /// <summary>
        /// Opening is silently refused when SupportsViewItemEditor is false. Opening reuses the
        /// cached editor instance or creates one from View.CellsSelectionDetails, which requires
        /// View to be non-null the first time. Closing acts on ViewItemEditor and clears it, while
        /// the cached instance stays for reuse until the model changes.
        /// </summary>
        public bool ShowViewItemEditor
        {
            get => _showViewItemEditor;
            set
            {
                if (value == _showViewItemEditor)
                    return;

                if (value == true && !SupportsViewItemEditor)
                    return;

                _showViewItemEditor = value;
                OnPropertyChanged(nameof(ShowViewItemEditor));

                if (_showViewItemEditor)
                {
                    if (_viewItemEditorInstance == null)
                        _viewItemEditorInstance = new EmbeddedViewItemEditorViewModel(this, View.CellsSelectionDetails);

                    _viewItemEditorInstance.Open();
                }
                else
                {
                    ViewItemEditor?.Close();
                    ViewItemEditor = null;
                }
            }
        }

        /// <summary>
        /// Kept across close and open; only the Model setter resets it, and undo or redo
        /// notifications are forwarded to it while it exists.
        /// </summary>
        private EmbeddedViewItemEditorViewModel _viewItemEditorInstance;

        #endregion

        #region Edit mode

        public RelayCommand ActivateEditModeCommand { get; }

        public RelayCommand DeactivateEditModeCommand { get; }

        /// <summary>
        ///     Set to true, if the context command is supported by the UI
        /// </summary>
        public bool SupportsEditStartViaContextMenu { get; set; }

        public string EditUserActionIdentifier { get; set; }

        private bool _isInEditMode;

        /// <summary>
        /// Turning edit mode on enables selection and empty cells on the view and disables context
        /// commands of chart items that have them; turning it off reverses this and also closes the
        /// embedded item editor before command states are refreshed.
        /// </summary>
        public bool IsInEditMode
        {
            get => _isInEditMode;
            set
            {
                if (value == _isInEditMode)
                    return;

                _isInEditMode = value;
                OnPropertyChanged(nameof(IsInEditMode));

                if (View != null)
                {
                    View.IsSelectingEnabled = View.ShowEmptyCells = IsInEditMode;

                    // update commands states of items
                    foreach (ResultViewItemViewModel i in View.NonEmptyItems)
                    {
                        if (i.Content is ResultViewItemResultViewModelBase chartItem && chartItem.ContextCommands != null)
                            chartItem.ContextCommandsEnabled = !IsInEditMode;
                    }
                }

                if (!IsInEditMode)
                    ShowViewItemEditor = false;

                UpdateCommands();
            }
        }

        #endregion


        #region Grid size

        private int _columns;

        /// <summary>
        /// Normally written by _columnsBinding from Model.SizeX; each change refreshes command
        /// states.
        /// </summary>
        public int Columns
        {
            get => _columns;
            set
            {
                if (value == _columns)
                    return;

                _columns = value;
                OnPropertyChanged(nameof(Columns));

                UpdateCommands();
            }
        }

        private readonly PropertyBinding _columnsBinding;

        private int _rows;

        /// <summary>
        /// Normally written by _rowsBinding from Model.SizeY; each change refreshes command states.
        /// </summary>
        public int Rows
        {
            get => _rows;
            set
            {
                if (value == _rows)
                    return;

                _rows = value;
                OnPropertyChanged(nameof(Rows));

                UpdateCommands();
            }
        }

        private readonly PropertyBinding _rowsBinding;

        #endregion


        #region Configuration and view item (dialog)

        public event EventHandler ConfigurationModified;

        /// <summary>
        /// A null argument becomes EventArgs.Empty, so handlers never receive null event args.
        /// </summary>
        internal void InvokeConfigurationModified(EventArgs args = null)
        {
            ConfigurationModified?.Invoke(this, args ?? EventArgs.Empty);
        }

        #endregion

        #region ResizeGrid

        public RelayCommand ResizeGridCommand { get; }

        private void ResizeGrid()
        {
            // The dialog receives this editor, so it works against the current model and edit
            // state.
            ResizeGridDialogViewModel dialog = new ResultView.ResizeGridDialogViewModel(this);

            DialogHost.ShowDialog(dialog);
        }

        private bool CanResizeGrid()
        {
            return IsInEditMode;
        }

        #endregion ResizeGrid

        #region AssignResult

        public ICommand AssignResultCommand { get; }

        public event EventHandler<AssignResultEventArgs> AssignResultExecuted;

        public class AssignResultEventArgs : EventArgs
        {
            public ResultViewItemViewModel Item { get; }

            public AssignResultEventArgs(ResultViewItemViewModel item)
            {
                Item = item;
            }
        }


        /// <summary>
        /// Without the embedded editor, the first selected cell is opened in an edit dialog whose
        /// OK callback records an Add undoable and whose other callback raises
        /// AssignResultExecuted. With it, the embedded editor is opened and the selection is not
        /// used here.
        /// </summary>
        private void AssignResult()
        {
            ResultViewItemViewModel selectedItem = View.CellsSelection.First();

            if (!SupportsViewItemEditor)
            {
                EditViewDialogViewModel dialog = new EditViewItem.EditViewDialogViewModel(selectedItem, OutputsCache, ViewTypes, OnAssignViewOk, InvokeAssignResultExecuted);

                DialogHost.ShowDialog(dialog);
            }
            else
            {
                // nothing to do with selecteditem

                ShowViewItemEditor = true;
            }
        }

        /// <summary>
        /// Enabled in edit mode when the selection is not a single selection or nothing is
        /// selected. This is the exact complement of EditResultCanExecute within edit mode: a
        /// single selection with AnySelected true enables Edit and disables Assign.
        /// </summary>
        private bool AssignResultCanExecute()
        {
            var sel = View?.CellsSelectionDetails;

            return IsInEditMode && sel != null && (!sel.IsSingleSelection || !sel.AnySelected);
        }

        /// <summary>
        /// Raises AssignResultExecuted for an item that is already a view item.
        /// </summary>
        internal void InvokeAssignResultExecuted(ResultViewItemViewModel item)
        {
            AssignResultExecuted?.Invoke(this, new AssignResultEventArgs(item));
        }

        /// <summary>
        /// Dialog callback overload: finds the view item whose Model equals itemModel by == among
        /// NonEmptyItems and raises the event for it; if none matches, no event is raised.
        /// </summary>
        private void InvokeAssignResultExecuted(ViewItemSetting itemModel)
        {
            ResultViewItemViewModel existingItem = View.NonEmptyItems.FirstOrDefault(x => x.Model == itemModel);

            if (existingItem != null)
                InvokeAssignResultExecuted(existingItem);
        }

        /// <summary>
        /// The models of all items under the assigned area are passed as items to modify, and the
        /// change is recorded as one Add undoable.
        /// </summary>
        private void OnAssignViewOk(List<ResultViewItemViewModel> oldItems, ViewItemSetting oldItemModel, ViewItemSetting newItemModel)
        {
            var itemsToModify = oldItems.Select(x => x.Model).ToList();
            var undo = new UndoableAddOrEdit(UndoManager, Model, newItemModel, itemsToModify, UndoableAddOrEditType.Add);

            UndoManager.Add(undo);
        }

        #endregion

        #region EditResult

        public ICommand EditResultCommand { get; }

        /// <summary>
        /// Hidden when the embedded editor is supported, because EditResult then only opens that
        /// editor.
        /// </summary>
        public bool ShowEditResultCommand => !SupportsViewItemEditor;
        
        /// <summary>
        /// Without the embedded editor, the selected item opens in the edit dialog with
        /// OnEditViewOk as its OK callback. With it, the editor opens first and EditItemRequested
        /// is raised afterwards, so handlers see it open.
        /// </summary>
        internal void EditResult()
        {
            var selectedItem = View.CellsSelectionDetails.SelectedItem;

            if (!SupportsViewItemEditor)
            {
                EditViewDialogViewModel dialog = new EditViewItem.EditViewDialogViewModel(selectedItem, OutputsCache, ViewTypes, OnEditViewOk, InvokeAssignResultExecuted);

                DialogHost.ShowDialog(dialog);
            }
            else
            {
                ShowViewItemEditor = true;
                InvokeEditItemRequested();
            }
        }

        private bool EditResultCanExecute()
        {
            var sel = View?.CellsSelectionDetails;

            return IsInEditMode && sel != null && sel.AnySelected && sel.IsSingleSelection;
        }


        /// <summary>
        /// Only the single edited model is handed over for replacement, recorded as an Edit
        /// undoable.
        /// </summary>
        private void OnEditViewOk(List<ResultViewItemViewModel> oldItems, ViewItemSetting oldItemModel, ViewItemSetting newItemModel)
        {
            var itemsToModify = new List<ViewItemSetting> { oldItemModel };
            var undo = new UndoableAddOrEdit(UndoManager, Model, newItemModel, itemsToModify, UndoableAddOrEditType.Edit);

            UndoManager.Add(undo);
        }

        public event EventHandler EditItemRequested;

        /// <summary>
        /// Null args become EventArgs.Empty for handlers.
        /// </summary>
        internal void InvokeEditItemRequested(EventArgs args = null)
        {
            EditItemRequested?.Invoke(this, args ?? EventArgs.Empty);
        }
        #endregion

        #region CutItem

        public ICommand CutCellsCommand { get; }

        /// <summary>
        /// The selected-items query is deferred, so it is run twice, once for the models and once
        /// for the item list. Both runs see the same current selection, and the undoable also
        /// receives the view located for this editor.
        /// </summary>
        public void CutCells()
        {
            // create command
            var items = View.NonEmptyItems.Where(x => x.IsSelected);
            var itemModels = items.Select(x => x.Model).ToList();
            var view = ViewLocator.FindView(this);
            var undo = new UndoableCut(UndoManager, Model, itemModels, view, View.NonEmptyItems.Where(x => x.IsSelected).ToList());

            // Add the undoable to the manager
            UndoManager.Add(undo);
        }

        /// <summary>
        /// Requires edit mode, a view with selection details and at least one selected item.
        /// </summary>
        private bool CanCutCopyOrClearCells()
        {
            var sel = View?.CellsSelectionDetails;

            return IsInEditMode && sel != null && sel.AnySelected;
        }
        #endregion

        #region CopyItem

        public ICommand CopyCellsCommand { get; }

        /// <summary>
        /// ToArray takes a snapshot of the selection before entries are appended. Copying records
        /// no undoable and does not change the model.
        /// </summary>
        public void CopyCells()
        {
            foreach (ResultViewItemViewModel x in View.NonEmptyItems.Where(i => i.IsSelected).ToArray())
            {
                ItemClipboard.Items.Add(new ResultViewEditorClipboardItemViewModel(x, ViewLocator.FindView(this), false));
            }
        }
        #endregion

        #region ClearItem

        public ICommand ClearCellsCommand { get; }

        /// <summary>
        /// All selected non-empty items are deleted through one UndoableDelete, so a single undo
        /// restores them together.
        /// </summary>
        internal void ClearCells()
        {
            var items = View.NonEmptyItems.Where(x => x.IsSelected);
            var itemModels = items.Select(x => x.Model).ToList();
            UndoableDelete undo = new UndoableDelete(UndoManager, Model, itemModels);

            UndoManager.Add(undo);
        }
        #endregion

        #region CreateTemplate

        public RelayCommand CreateTemplateCommand { get; }

        private void CreateTemplate()
        {
            ViewTemplateSelector.CreateTemplate(this);
        }

        /// <summary>
        /// Needs both a dialog host and a template selector; edit mode is not required.
        /// </summary>
        private bool CanCreateTemplate()
        {
            return DialogHost != null && ViewTemplateSelector != null;
        }
        #endregion

        /// <summary>
        /// itemModel is changed in place. With a drop rectangle it takes those bounds and is added
        /// with no items to modify; for example X=2, Y=1, Width=3, Height=1 gives Column 2,
        /// ColumnSpan 3, Row 1, RowSpan 1. Otherwise, with a target, it takes the target's bounds
        /// and replaces the target's model. With neither, nothing happens.
        /// </summary>
        public void PasteItem(ViewItemSetting itemModel, ResultViewItemViewModel dropTarget, Int32Rect? dropRect)
        {
            // dropTarget is null if there is no item on the targeted cell
            if (dropRect.HasValue)
            {
                itemModel.Column = dropRect.Value.X;
                itemModel.ColumnSpan = dropRect.Value.Width;
                itemModel.Row = dropRect.Value.Y;
                itemModel.RowSpan = dropRect.Value.Height;

                List<ViewItemSetting> itemsToModify = new List<ViewItemSetting>();

                var undo = new UndoableAddOrEdit(UndoManager, Model, itemModel, itemsToModify, UndoableAddOrEditType.Add);

                UndoManager.Add(undo);
            }
            else if (dropTarget != null)
            {
                itemModel.Column = dropTarget.Column;
                itemModel.ColumnSpan = dropTarget.ColumnSpan;
                itemModel.Row = dropTarget.Row;
                itemModel.RowSpan = dropTarget.RowSpan;

                List<ViewItemSetting> itemsToModify = new List<ResultViewItemViewModel> { dropTarget }.Select(x => x.Model).ToList();

                var undo = new UndoableAddOrEdit(UndoManager, Model, itemModel, itemsToModify, UndoableAddOrEditType.Replace);

                UndoManager.Add(undo);
            }
        }

        /// <summary>
        /// Empty-cell updates stay blocked while items move and are recalculated once at the end. A
        /// rectangle drop moves the item only if it belongs to this view and its bounds change. A
        /// target drop swaps it with a non-empty target or moves it into an empty one.
        /// ConfigurationModified is raised only when something moved, but the item is always left
        /// selected.
        /// </summary>
        public void DropItem(ResultViewItemViewModel selectedItem, ResultViewItemViewModel dropTarget, Int32Rect? dropRect)
        {
            View.BlockEmptyCellsUpdate = true;
            bool resultModified = false;

            if (dropRect != null)
            {
                if (selectedItem.View == View && !dropRect.Value.Equals(selectedItem.GetIntBounds()))
                {
                    // Move takes row, column, rowSpan, columnSpan, while Int32Rect holds X as
                    // column and Y as row, hence the reordering.
                    selectedItem.Move(dropRect.Value.Y, dropRect.Value.X, dropRect.Value.Height, dropRect.Value.Width);

                    resultModified = true;
                }
            }
            else if (dropTarget != null && selectedItem.View == View)
            {
                // The target's bounds are captured first because the swap below moves dropTarget
                // onto the selected item's old place.
                int tempColumn = dropTarget.Column;
                int tempRow = dropTarget.Row;
                int tempColumnSpan = dropTarget.ColumnSpan;
                int tempRowSpan = dropTarget.RowSpan;

                // An empty target is not moved; the selected item simply takes over its cell.
                if (!dropTarget.IsEmpty) // if we are moving an item on an empty cell instead of swapping them
                    dropTarget.Move(selectedItem.Row, selectedItem.Column, selectedItem.RowSpan, selectedItem.ColumnSpan);

                selectedItem.Move(tempRow, tempColumn, tempRowSpan, tempColumnSpan);

                resultModified = true;
            }

            selectedItem.IsSelected = true;
            View.BlockEmptyCellsUpdate = false;
            View.UpdateEmptyCells();

            if (resultModified)
                InvokeConfigurationModified();
        }

        /// <summary>
        /// Equal bounds return early with no event. Otherwise, for example, newBounds X=0, Y=2,
        /// Width=2, Height=1 becomes Move(2, 0, 1, 2), with empty cells recalculated once
        /// afterwards.
        /// </summary>
        public void Resize(ResultViewItemViewModel item, Int32Rect newBounds)
        {
            if (item.GetIntBounds().Equals(newBounds))
                return;

            View.BlockEmptyCellsUpdate = true;
            item.Move(newBounds.Y, newBounds.X, newBounds.Height, newBounds.Width);
            View.BlockEmptyCellsUpdate = false;
            View.UpdateEmptyCells();

            InvokeConfigurationModified();
        }

        /// <summary>
        /// Only the five selection-dependent commands are refreshed here; the edit-mode and grid
        /// commands change with other state.
        /// </summary>
        private void OnViewSelectionChanged(object sender, EventArgs e)
        {
            UpdateCommands(AssignResultCommand, EditResultCommand, CutCellsCommand, CopyCellsCommand, ClearCellsCommand);
        }
    }
    
    /// <summary>
    /// Describes the current cell selection: whether it is single, whether any item is selected,
    /// the selected item, move and eight resize-handle permissions, and the bounds. Two instances
    /// are equal when all of these match.
    /// </summary>
    public class ResultViewItemCellsSelectionViewModel : ViewModelBase, IEquatable<ResultViewItemCellsSelectionViewModel>
    {
        public ResultViewViewModel View { get; }

        private bool _isSingleSelections;

        public bool IsSingleSelection
        {
            get => _isSingleSelections;
            set
            {
                if (value == _isSingleSelections)
                    return;

                _isSingleSelections = value;
                OnPropertyChanged(nameof(IsSingleSelection));
            }
        }

        private ResultViewItemViewModel _selectedItem;

        public ResultViewItemViewModel SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (ReferenceEquals(value, _selectedItem))
                    return;

                _selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        private bool _canMove;
        public bool CanMove
        {
            get => _canMove;
            set
            {
                if (value == _canMove)
                    return;

                _canMove = value;
                OnPropertyChanged(nameof(CanMove));
            }
        }

        private bool _canResizeTopLeft;
        private bool _canResizeTop;
        private bool _canResizeTopRight;
        private bool _canResizeLeft;
        private bool _canResizeRight;
        private bool _canResizeBottomLeft;
        private bool _canResizeBottom;
        private bool _canResizeBottomRight;

        public bool CanResizeTopLeft
        {
            get => _canResizeTopLeft;
            set
            {
                if (value == _canResizeTopLeft)
                    return;

                _canResizeTopLeft = value;
                OnPropertyChanged(nameof(CanResizeTopLeft));
            }
        }

        public bool CanResizeTop
        {
            get => _canResizeTop;
            set
            {
                if (value == _canResizeTop)
                    return;

                _canResizeTop = value;
                OnPropertyChanged(nameof(CanResizeTop));
            }
        }

        public bool CanResizeTopRight
        {
            get => _canResizeTopRight;
            set
            {
                if (value == _canResizeTopRight)
                    return;

                _canResizeTopRight = value;
                OnPropertyChanged(nameof(CanResizeTopRight));
            }
        }

        public bool CanResizeLeft
        {
            get => _canResizeLeft;
            set
            {
                if (value == _canResizeLeft)
                    return;

                _canResizeLeft = value;
                OnPropertyChanged(nameof(CanResizeLeft));
            }
        }

        public bool CanResizeRight
        {
            get => _canResizeRight;
            set
            {
                if (value == _canResizeRight)
                    return;

                _canResizeRight = value;
                OnPropertyChanged(nameof(CanResizeRight));
            }
        }

        public bool CanResizeBottomLeft
        {
            get => _canResizeBottomLeft;
            set
            {
                if (value == _canResizeBottomLeft)
                    return;

                _canResizeBottomLeft = value;
                OnPropertyChanged(nameof(CanResizeBottomLeft));
            }
        }

        public bool CanResizeBottom
        {
            get => _canResizeBottom;
            set
            {
                if (value == _canResizeBottom)
                    return;

                _canResizeBottom = value;
                OnPropertyChanged(nameof(CanResizeBottom));
            }
        }

        public bool CanResizeBottomRight
        {
            get => _canResizeBottomRight;
            set
            {
                if (value == _canResizeBottomRight)
                    return;

                _canResizeBottomRight = value;
                OnPropertyChanged(nameof(CanResizeBottomRight));
            }
        }

        private bool _anySelected;

        public bool AnySelected
        {
            get => _anySelected;
            set
            {
                if (value == _anySelected)
                    return;

                _anySelected = value;
                OnPropertyChanged(nameof(AnySelected));
            }
        }

        public ContextCommandsPopupViewModel ContextCommands { get; set; }
        public bool IsRefreshing { get; set; }
        public int Row { get; set; }
        public int Column { get; set; }
        public int RowSpan { get; set; }
        public int ColumnSpan { get; set; }

        /// <summary>
        /// Column and Row give X and Y, and the spans give Width and Height, so the result can be
        /// compared directly with an item's GetIntBounds.
        /// </summary>
        public Int32Rect GetIntBounds()
        {
            return new Int32Rect(Column, Row, ColumnSpan, RowSpan);
        }

        public ResultViewItemCellsSelectionViewModel(ResultViewViewModel view)
        {
            View = view;
        }

        #region Clone

        public bool Equals(ResultViewItemCellsSelectionViewModel other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;

            // non comparable data such as the ContextCommands and IsRefreshing properties is not compared
            return _isSingleSelections == other._isSingleSelections && Equals(_selectedItem, other._selectedItem) && _canMove == other._canMove && _canResizeTopLeft == other._canResizeTopLeft && _canResizeTop == other._canResizeTop && _canResizeTopRight == other._canResizeTopRight && _canResizeLeft == other._canResizeLeft && _canResizeRight == other._canResizeRight && _canResizeBottomLeft == other._canResizeBottomLeft && _canResizeBottom == other._canResizeBottom && _canResizeBottomRight == other._canResizeBottomRight && _anySelected == other._anySelected && Row == other.Row && Column == other.Column && RowSpan == other.RowSpan && ColumnSpan == other.ColumnSpan;
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact runtime types must match, so an instance of a derived type never equals a base
            // instance.
            if (obj.GetType() != GetType()) return false;

            return Equals((ResultViewItemCellsSelectionViewModel)obj);
        }

        /// <summary>
        /// Mixes the same fields that Equals compares, each step multiplying by 397 and XOR-ing the
        /// next value; unchecked lets overflow wrap instead of throwing. A null selected item
        /// contributes 0.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = _isSingleSelections.GetHashCode();

                hashCode = (hashCode * 397) ^ (_selectedItem != null ? _selectedItem.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ _canMove.GetHashCode();
                hashCode = (hashCode * 397) ^ _canResizeTopLeft.GetHashCode();
                hashCode = (hashCode * 397) ^ _canResizeTop.GetHashCode();
                hashCode = (hashCode * 397) ^ _canResizeTopRight.GetHashCode();
                hashCode = (hashCode * 397) ^ _canResizeLeft.GetHashCode();
                hashCode = (hashCode * 397) ^ _canResizeRight.GetHashCode();
                hashCode = (hashCode * 397) ^ _canResizeBottomLeft.GetHashCode();
                hashCode = (hashCode * 397) ^ _canResizeBottom.GetHashCode();
                hashCode = (hashCode * 397) ^ _canResizeBottomRight.GetHashCode();
                hashCode = (hashCode * 397) ^ _anySelected.GetHashCode();
                hashCode = (hashCode * 397) ^ Row;
                hashCode = (hashCode * 397) ^ Column;
                hashCode = (hashCode * 397) ^ RowSpan;
                hashCode = (hashCode * 397) ^ ColumnSpan;
                return hashCode;
            }
        }

        #endregion
    }
}
