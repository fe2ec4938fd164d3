/*
 * Presents the windows of a product setup as a tree, with each window's views as children, and
 * keeps that tree in step with the shared Windows and Views collections. The constructor builds
 * one window item per WindowSetting and sorts each view under its window by name. It then appends
 * add-view placeholders and subscribes through AttachToModel. After that, the collection-changed
 * handlers insert, move or remove tree items at positions computed from the same
 * live-then-historical layout the constructor built. Selecting a view item swaps the shared
 * Editor, moves the matching data source onto it and records the choice in ProductViewState so
 * that SelectSmart can restore it. DetachFromModel or DetachFromModelRecursive must be called to
 * drop the subscriptions.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.Base;
using CALREFEN.UI.ResultView;
using CALREFEN.UI.WPF.Dialogs;
using CALREFEN.UI.WPF.TypeConversion;
using CALREFEN.UI.WPF.ViewModels.ResultView;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageViewStep;

public class ViewTreeViewModel : EditableTreeViewModelBase<ViewTreeViewModel, ViewTreeItemViewModelBase>, IModelChangeListeningViewModel
{
    public ViewTreeViewModel(
        WindowSettingCollection windows, 
        WindowSetting? window, 
        ViewSettingCollection views, 
        bool withLive, 
        bool withHistorical, 
        bool supportsEditStartViaContextMenu,
        IMeasurementWindowManager windowManager,
        UndoManagerProvider undoManagerProvider,
        MessageDialogHostViewModel dialogHost,
        AvailableOutputsCache outputsCache,
        SnapshotSupportViewModel snapshotSupport,
        IViewTemplateProvider viewTemplateProvider,
        object? liveDataSource,
        object? historicalDataSource,
        ProductViewState productViewState,
        IViewItemTitleGenerator viewItemTitleGenerator)
    {
        HistoricalDataSource = historicalDataSource;
        LiveDataSource = liveDataSource;
        ProductViewState = productViewState;
        ViewItemTitleGenerator = viewItemTitleGenerator;
        ViewTemplateProvider = viewTemplateProvider;
        WindowManager = windowManager;
        UndoManagerProvider = undoManagerProvider;
        SupportsEditStartViaContextMenu = supportsEditStartViaContextMenu;
        DialogHost = dialogHost;
        OutputsCache = outputsCache;
        SnapshotSupport = snapshotSupport;
        // Both selectors add views through AddViewCore and list existing views through
        // GetViewsInSelectedWindow, so a new view always lands in the window currently selected in
        // this tree.
        HistoricalViewTemplateSelector = new ViewTemplateSelectorViewModel(
            viewTemplateProvider,
            true,
            dialogHost,
            AddViewCore,
            GetViewsInSelectedWindow);
        LiveViewTemplateSelector = new ViewTemplateSelectorViewModel(
            viewTemplateProvider,
            false,
            dialogHost,
            AddViewCore,
            GetViewsInSelectedWindow);

        ExpansionMode = TreeExpansionMode.RevealSelectedItem;
        
        Windows = windows;
        Views = views;
        WithLive = withLive;
        WithHistorical = withHistorical;

        // This runs before AttachToModel subscribes to Windows, so the default window gets its
        // tree item from the list built below and not from OnWindowsCollectionChanged. It also
        // guarantees that windows[0] exists for the fallback in the next statement.
        if (windows.Count == 0)
        {
            //add a default main window if there are no defined windows yet
            windows.Add(new WindowSetting()
            {
                Name = "MainWindow".Localize(),
                RestoreState = WindowSettingRestoreState.Maximized,
                RestoreBounds = GetInitialRestoreBounds(0).CreateCalrefenRect()
            });
        }
        
        Window = window ?? windows[0];

        ViewsPopup = new ViewsPopupViewModel(this, Window);

        // Window items follow the order of Windows exactly, because OnWindowsCollectionChanged
        // uses collection indices directly as indices into Items.
        var orderedWindowItems = windows.Select(x => new ViewTreeWindowItemViewModel(x)).ToList();
        var firstWindowItem = orderedWindowItems.First();

        if (withLive)
        {
            foreach (var view in Views.Where(x => !x.IsHistorical))
            {
                // A view whose window name matches no window falls back to the first window item.
                var windowItem = orderedWindowItems.FirstOrDefault(x => x.Window.Name == view.Window) ?? firstWindowItem;
                // The view's Window is rewritten to the first window's name so that later lookups
                // by name, such as GetViewItems and the Views handlers, find it under the item it
                // was placed in.
                if (windowItem == firstWindowItem)
                {
                    view.Window = firstWindowItem.Window.Name;
                }
                windowItem.SubItems.Add(new ViewTreeViewItemViewModel(view, this));
            }

            // Live views for all windows are added before any placeholder. Each window item
            // therefore ends up as: live views in Views order, the live placeholder, historical
            // views, then the historical placeholder. The index arithmetic in
            // OnViewsCollectionChanged depends on this layout.
            foreach (var windowItem in orderedWindowItems)
            {
                windowItem.SubItems.Add(new ViewTreeAddViewItemViewModel(LiveViewTemplateSelector));
            }
        }

        if (withHistorical)
        {
            foreach (var view in Views.Where(x => x.IsHistorical))
            {
                var windowItem = orderedWindowItems.FirstOrDefault(x => x.Window.Name == view.Window) ?? firstWindowItem;
                if (windowItem == firstWindowItem)
                {
                    view.Window = firstWindowItem.Window.Name;
                }
                windowItem.SubItems.Add(new ViewTreeViewItemViewModel(view, this));
            }

            foreach (var windowItem in orderedWindowItems)
            {
                windowItem.SubItems.Add(new ViewTreeAddViewItemViewModel(HistoricalViewTemplateSelector));
            }
        }

        Items = new UIObservableCollection<ViewTreeItemViewModelBase>(orderedWindowItems);
        UpdateWindowItemsVisibility();

        // Only the tree for the main window is editable, and only that tree listens for additional
        // measurement windows being created or closed.
        IsEditable = Window.IsMainWindow;
        AttachToModel();
    }

    public WindowSettingCollection Windows { get; }
    public WindowSetting Window { get; }
    public ViewSettingCollection Views { get; }
    public bool WithLive { get; }
    public bool WithHistorical { get; }
    public bool SupportsEditStartViaContextMenu { get; }
    /// <summary>
    /// This value is copied into an editor only when that editor is assigned to Editor, so changing
    /// it later does not reach the editor already shown.
    /// </summary>
    public bool SupportsViewItemEditor { get; set; } = !UserInterface.IsInProcess;
    public IViewItemTitleGenerator ViewItemTitleGenerator { get; }
    public object? LiveDataSource { get; }
    private object? _historicalDataSource;
    public object? HistoricalDataSource
    {
        get => _historicalDataSource;
        // Only the current editor is updated, and only when its view is historical. Other view
        // items receive the new source when they become the Editor.
        set
        {
            if (value == _historicalDataSource) return;
            _historicalDataSource = value;
            OnPropertyChanged();
            var editor = Editor;
            if (editor?.View != null && editor.View.IsHistory)
            {
                editor.View.DataSource = _historicalDataSource;
            }
        }
    }
    public IMeasurementWindowManager WindowManager { get; }
    public UndoManagerProvider UndoManagerProvider { get; }
    public MessageDialogHostViewModel DialogHost { get; }
    public AvailableOutputsCache OutputsCache { get; }
    public SnapshotSupportViewModel SnapshotSupport { get; }
    public IViewTemplateProvider ViewTemplateProvider { get; }
    public ViewTemplateSelectorViewModel HistoricalViewTemplateSelector { get; }
    public ViewTemplateSelectorViewModel LiveViewTemplateSelector { get; }
    public ProductViewState ProductViewState { get; }
    public ViewsPopupViewModel ViewsPopup { get; }

    private readonly object _modificationLock = new();
    private bool _isInEditMode;
    private ResultViewEditorViewModel? _editor;
    public bool IsInEditMode
    {
        get => _isInEditMode;
        // The flag is pushed to the editor of every view item in every window, not just the
        // selected one.
        set
        {
            if (value == _isInEditMode) return;
            _isInEditMode = value;
            OnPropertyChanged();

            foreach (var viewItem in EnumerateItemsDepthFirst().OfType<ViewTreeViewItemViewModel>())
            {
                viewItem.Editor.IsInEditMode = _isInEditMode;
            }
        }
    }
    public ResultViewEditorViewModel? Editor
    {
        get => _editor;
        // The old editor's view loses its data source before the switch, so within this tree only
        // the selected editor's view is bound to data. The new view gets the historical or live
        // source according to its IsHistory flag.
        set
        {
            if (ReferenceEquals(value, _editor)) return;
            if (_editor?.View != null) { _editor.View.DataSource = null; }
            _editor = value;
            OnPropertyChanged();
            if (_editor != null) { _editor.SupportsViewItemEditor = SupportsViewItemEditor; }
            if (_editor?.View != null) { _editor.View.DataSource = _editor.View.IsHistory ? HistoricalDataSource : LiveDataSource; }
        }
    }
    public ViewTreeWindowItemViewModel? GetWindowItem(WindowSetting window) => WindowItems.FirstOrDefault(x => x.Window.Name == window.Name);
    /// <summary>
    /// Returns a snapshot copy taken under the modification lock. Callers can iterate it while the
    /// handlers change Items.
    /// </summary>
    public List<ViewTreeWindowItemViewModel> WindowItems
    {
        get
        {
            // ReSharper disable once InconsistentlySynchronizedField
            lock (_modificationLock)
            {
                return Items.OfType<ViewTreeWindowItemViewModel>().ToList();
            }
        }
    }
    public List<ViewTreeViewItemViewModel> GetViewItems(WindowSetting window) => ViewItems.Where(x => x.View.Window == window.Name).ToList();
    /// <summary>
    /// The depth-first walk collects view items across all windows. Placeholders and window items
    /// are filtered out by type.
    /// </summary>
    public List<ViewTreeViewItemViewModel> ViewItems
    {
        get
        {
            // ReSharper disable once InconsistentlySynchronizedField
            lock (_modificationLock)
            {
                return EnumerateItemsDepthFirst().OfType<ViewTreeViewItemViewModel>().ToList();
            }
        }
    }
    public event EventHandler? Modified;
    internal void InvokeModified() => Modified?.Invoke(this, EventArgs.Empty);
    public event EventHandler? EditItemRequested;
    // ReSharper disable once UnusedMember.Global
    internal void InvokeEditItemRequested() => EditItemRequested?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// Called at construction and whenever the window manager reports an additional measurement
    /// window created or closed.
    /// </summary>
    public void UpdateWindowItemsVisibility()
    {
        foreach (var windowItem in WindowItems)
        {
            windowItem.UpdateVisibility();
        }
    }
    /// <summary>
    /// Restores the last selection with a fallback chain. It first tries the saved view name in the
    /// saved window, provided that window still exists and is visible. Next it takes the first view
    /// of this tree's own window, and last the first sub-item of that window item, or the window
    /// item itself when it has no sub-items. Example: if the saved window "Window 2" is hidden, the
    /// saved view name is looked up in Window instead.
    /// </summary>
    public void SelectSmart()
    {
        var viewState = GetOrCreateWindowViewState();
        
        var windowName = viewState.SelectedViewWindow;
        var desiredWindow = windowName == null ? Window : Windows.FirstOrDefault(x => x.Name == windowName) ?? Window; //support changing the default window at any time
        if (GetWindowItem(desiredWindow)?.IsVisible == false) desiredWindow = Window; //do not select a view in another window if that window is not visible

        var viewName = viewState.SelectedView;
        SelectAndExpandTo(
            GetViewItems(desiredWindow).FirstOrDefault(x => x.View.Name == viewName) ??
            GetViewItems(Window).FirstOrDefault());

        if (SelectedItem == null)
        {
            var windowItem = GetWindowItem(Window);
            if (windowItem != null)
            {
                SelectAndExpandTo(windowItem.SubItems.FirstOrDefault() ?? windowItem);
            }
        }
    }
    private WindowViewState GetOrCreateWindowViewState() => GetOrCreateWindowViewState(Window.Name);
    // ReSharper disable once MemberCanBePrivate.Global
    internal WindowViewState GetOrCreateWindowViewState(string windowName)
    {
        var windowViewState = ProductViewState.Windows.FirstOrDefault(x => x.WindowName == windowName);
        if (windowViewState == null)
        {
            // Removal is done over a ToList copy, so entries can be removed from
            // ProductViewState.Windows while the filtered sequence is enumerated.
            if (ProductViewState.Windows.ToList().Where(x => Windows.All(y => y.Name != x.WindowName)) is var unknownWindows)
            {
                foreach (var x in unknownWindows) { ProductViewState.Windows.Remove(x); }
            }

            windowViewState = new WindowViewState { WindowName = windowName };
            ProductViewState.Windows.Add(windowViewState);
        }

        return windowViewState;
    }

    /// <summary>
    /// The constructor already calls this. Each call adds the handlers again, so calls must be
    /// balanced with DetachFromModel.
    /// </summary>
    public void AttachToModel()
    {
        Windows.CollectionChanged += OnWindowsCollectionChanged;
        Views.CollectionChanged += OnViewsCollectionChanged;
        if (Window.IsMainWindow)
        {
            WindowManager.AdditionalMeasurementWindowCreated += OnAdditionalMeasurementWindowCreatedOrClosed;
            WindowManager.AdditionalMeasurementWindowClosed += OnAdditionalMeasurementWindowCreatedOrClosed;
        }
    }
    public void DetachFromModel()
    {
        Windows.CollectionChanged -= OnWindowsCollectionChanged;
        Views.CollectionChanged -= OnViewsCollectionChanged;
        if (Window.IsMainWindow)
        {
            WindowManager.AdditionalMeasurementWindowCreated -= OnAdditionalMeasurementWindowCreatedOrClosed;
            WindowManager.AdditionalMeasurementWindowClosed -= OnAdditionalMeasurementWindowCreatedOrClosed;
        }
    }
    /// <summary>
    /// Besides this tree's own subscriptions, every item and its Details that implement
    /// IModelChangeListeningViewModel are detached as well.
    /// </summary>
    public void DetachFromModelRecursive()
    {
        DetachFromModel();

        foreach (var item in EnumerateItemsDepthFirst())
        {
            (item as IModelChangeListeningViewModel)?.DetachFromModel();
            (item.Details as IModelChangeListeningViewModel)?.DetachFromModel();
        }
    }
    /// <summary>
    /// Handles one window per event and relies on Items and Windows having the same order. Replace
    /// and Reset actions throw.
    /// </summary>
    private void OnWindowsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
            {
                // A new window starts with placeholders only. Its views reach the tree later
                // through the Views handler.
                var windowItem = new ViewTreeWindowItemViewModel((WindowSetting)e.NewItems![0]!);
                if (WithLive)
                {
                    windowItem.SubItems.Add(new ViewTreeAddViewItemViewModel(LiveViewTemplateSelector));
                }
                if (WithHistorical)
                {
                    windowItem.SubItems.Add(new ViewTreeAddViewItemViewModel(HistoricalViewTemplateSelector));
                }
                // ReSharper disable once InconsistentlySynchronizedField
                lock (_modificationLock) { Items.Insert(e.NewStartingIndex, windowItem); }
                break;
            }
            case NotifyCollectionChangedAction.Move:
                // ReSharper disable once InconsistentlySynchronizedField
                lock (_modificationLock) { Items.Move(e.OldStartingIndex, e.NewStartingIndex); }
                break;
            case NotifyCollectionChangedAction.Remove:
                // ReSharper disable once InconsistentlySynchronizedField
                lock (_modificationLock)
                {
                    ((ViewTreeWindowItemDetailsViewModel)Items[e.OldStartingIndex].Details!).DetachFromModel();
                    ((ViewTreeWindowItemViewModel)Items[e.OldStartingIndex]).DetachFromModel();
                    Items.RemoveAt(e.OldStartingIndex);
                }
                break;
            default:
                throw new InvalidOperationException();
        }
    }
    /// <summary>
    /// Each case works out a sub-item index within the owning window item. The index counts only
    /// the views of that window whose kind this tree shows, ordered live before historical, and a
    /// historical view is shifted by one when the live placeholder precedes it.
    /// </summary>
    private void OnViewsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
            {
                var view = (ViewSetting)e.NewItems![0]!;
                // Views of a kind this tree does not show have no tree item and are ignored.
                if (view.IsHistorical ? !WithHistorical : !WithLive) break;
                // Position of the view within its window item: shown views of this window, live before
                // historical (OrderBy on a bool is stable and false sorts first). A historical
                // view is shifted by one past the live add-view placeholder when live views are
                // shown. Example: two live and one historical view, with live shown, puts the
                // historical view at index 2 + 1 = 3.
                var targetIndex = Views.Where(x => x.Window == view.Window && (x.IsHistorical ? WithHistorical : WithLive)).OrderBy(x => x.IsHistorical).ToList().IndexOf(view) + (!view.IsHistorical || !WithLive ? 0 : 1);
                // First throws InvalidOperationException when no window item carries the view's
                // window name.
                var windowItem = WindowItems.First(x => x.Window.Name == view.Window);
                var viewItem = new ViewTreeViewItemViewModel(view, this);
                // ReSharper disable once InconsistentlySynchronizedField
                lock (_modificationLock) { windowItem.SubItems.Insert(targetIndex, viewItem); }
                break;
            }
            case NotifyCollectionChangedAction.Move:
            {
                var view = (ViewSetting)e.NewItems![0]!;
                if (view.IsHistorical ? !WithHistorical : !WithLive) break;
                // The pre-move order is rebuilt by undoing the move on a copy. Example: Views
                // [A,B,C] after Move(0,2) is [B,C,A]; moving the copy back with (2,0) gives
                // [A,B,C], which yields A's old index.
                var oldViews = new ObservableCollection<ViewSetting>(Views);
                oldViews.Move(e.NewStartingIndex, e.OldStartingIndex);
                var oldIndex = oldViews.Where(x => x.Window == view.Window && (x.IsHistorical ? WithHistorical : WithLive)).OrderBy(x => x.IsHistorical).ToList().IndexOf(view) + (!view.IsHistorical || !WithLive ? 0 : 1);
                var newIndex = Views.Where(x => x.Window == view.Window && (x.IsHistorical ? WithHistorical : WithLive)).OrderBy(x => x.IsHistorical).ToList().IndexOf(view) + (!view.IsHistorical || !WithLive ? 0 : 1);
                var windowItem = WindowItems.First(x => x.Window.Name == view.Window);
                // ReSharper disable once InconsistentlySynchronizedField
                lock (_modificationLock) { windowItem.SubItems.Move(oldIndex, newIndex); }
                break;
            }
            case NotifyCollectionChangedAction.Remove:
            {
                var view = (ViewSetting)e.OldItems![0]!;
                if (view.IsHistorical ? !WithHistorical : !WithLive) break;
                // Reinserting the removed view at its old position recreates the order the tree
                // was built from, so its sub-item index can be found.
                var oldViews = Views.ToList();
                oldViews.Insert(e.OldStartingIndex, view);
                var targetIndex = oldViews.Where(x => x.Window == view.Window && (x.IsHistorical ? WithHistorical : WithLive)).OrderBy(x => x.IsHistorical).ToList().IndexOf(view) + (!view.IsHistorical || !WithLive ? 0 : 1);
                var windowItem = WindowItems.FirstOrDefault(x => x.Window.Name == view.Window);
                // ReSharper disable once InconsistentlySynchronizedField
                lock (_modificationLock)
                {
                    // The window item may already be gone, for example when its window was removed
                    // first. In that case there is nothing to remove.
                    if (windowItem != null)
                    {
                        var viewItem = (ViewTreeViewItemViewModel)windowItem.SubItems[targetIndex];
                        viewItem.DetachFromModel();
                        windowItem.SubItems.RemoveAt(targetIndex);
                    }
                }
                break;
            }
            default:
                throw new InvalidOperationException();
        }
    }
    private void OnAdditionalMeasurementWindowCreatedOrClosed(object? sender, EventArgs e) => UpdateWindowItemsVisibility();

    protected override void OnSelectedItemChanged(ViewTreeItemViewModelBase? newItem, ViewTreeItemViewModelBase? oldItem)
    {
        // Editor is set before UpdateViewsPopupHeader because the header reads Editor.
        if (newItem is ViewTreeViewItemViewModel viewItem)
        {
            Editor = viewItem.Editor;
            // The entry is stored under this tree's window, while SelectedViewWindow holds the
            // view's own window, which SelectSmart later resolves.
            var viewState = GetOrCreateWindowViewState();
            viewState.SelectedView = viewItem.View.Name;
            viewState.SelectedViewWindow = viewItem.View.Window;
        }
        else
        {
            Editor = null;
        }
        UpdateViewsPopupHeader();
        base.OnSelectedItemChanged(newItem, oldItem);
    }

    protected override void AddItem()
    {
        // The suggested name numbers past the current count; with two windows it is "Window 3".
        // The existing window names are passed to the dialog as well.
        DialogHost.ShowAddNewNameInputDialog(
            MessageDialogCommonSymbol.New,
            "Add Window".Localize(),
            "Please enter a name for the new window".Localize(),
            AddWindowCore,
            string.Format("Window {0}".Localize(), WindowItems.Count + 1),
            Windows.Select(x => x.Name));
    }
    private void AddWindowCore(string name)
    {
        // MonitorIndex and the screen index both come from counts taken before the add. With one
        // existing window, MonitorIndex is 2 and the bounds use screen index 1, which is the first
        // entry of AllScreens.
        var window = new WindowSetting
        {
            Name = name,
            MonitorIndex = Windows.Count + 1,
            RestoreState = WindowSettingRestoreState.Normal,
            RestoreBounds = GetInitialRestoreBounds(WindowItems.Count).CreateCalrefenRect()
        };
        // Adding to Windows fires OnWindowsCollectionChanged synchronously, which inserts the
        // window item that the next line looks up.
        Windows.Add(window);
        var windowItem = WindowItems.First(x => x.Window == window);
        SelectAndExpandTo(windowItem);
        windowItem.IsExpanded = true;

        InvokeModified();
    }
    private static Rect GetInitialRestoreBounds(int windowIndex)
    {
        System.Windows.Forms.Screen[] screens = System.Windows.Forms.Screen.AllScreens;
        // Index 0, or an index past the number of screens, uses the primary screen; otherwise
        // index n maps to screens[n - 1]. Example: with three screens, index 2 gives screens[1]
        // and index 4 gives the primary screen.
        System.Windows.Forms.Screen screen = windowIndex == 0 || windowIndex > screens.Length ? System.Windows.Forms.Screen.PrimaryScreen : screens[windowIndex - 1];

        var result = (UserInterface.IsGarmerio ? new Rect(0, 0, 1024, 712) : new Rect(0, 0, 800, 600));
        // Centres the rectangle using the screen's width and height. Example: on a 1920 × 1080
        // screen an 800 × 600 rectangle moves by (560, 240).
        result.Offset((screen.Bounds.Width - result.Width) / 2, (screen.Bounds.Height - result.Height) / 2);
        return result;
    }
    private void AddViewCore(ViewSetting view, string? templateName)
    {
        // The target window is either the selected window item or the parent of the selected view
        // or placeholder. With nothing suitable selected, the add is silently dropped.
        var selectedWindow = SelectedItem as ViewTreeWindowItemViewModel ?? SelectedItem?.ParentItem as ViewTreeWindowItemViewModel;
        if (selectedWindow == null) { return; }

        view.Window = selectedWindow.Window.Name;
        // Adding to Views fires OnViewsCollectionChanged, which creates the view item that is
        // found by reference below.
        Views.Add(view);

        var viewItem = ViewItems.First(x => x.View == view);
        SelectAndExpandTo(viewItem);
        
        InvokeModified();
    }
    public IEnumerable<ViewSetting> GetViewsInSelectedWindow()
    {
        // The window is resolved when this method is called, but the returned sequence filters
        // Views lazily when it is enumerated.
        var selectedWindow = SelectedItem as ViewTreeWindowItemViewModel ?? SelectedItem?.ParentItem as ViewTreeWindowItemViewModel;
        if (selectedWindow == null) { return Enumerable.Empty<ViewSetting>(); }

        return Views.Where(x => x.Window == selectedWindow.Window.Name);
    }
    /// <summary>
    /// The header shows the edited model's name when an editor is active. Otherwise it shows a
    /// prompt when the popup's window has views, and it is null when that window has none.
    /// </summary>
    internal void UpdateViewsPopupHeader() => ViewsPopup.Header = 
        Editor != null ? new LazyLocalizationString(Editor.Model.Name) : 
        GetViewItems(ViewsPopup.Window).Any() ? (LazyLocalizationString)"Select View...".ToLocalizableText() : 
        null;
    /// <summary>
    /// Returns null when the tree is not built, or as soon as a view item has no editor view. Flags
    /// already set on earlier view items stay set in that case. Otherwise the error and warning
    /// flags are set per view, and the top-level items then refresh their aggregated sub-item
    /// state.
    /// </summary>
    public List<ModelCheckResult>? PerformModelCheck()
    {
        if (Items == null) return null;

        var result = new List<ModelCheckResult>();
        foreach (var viewItem in ViewItems)
        {
            var viewItems = viewItem.Editor?.View?.NonEmptyItems;
            if (viewItems == null) { return null; }

            var checkResults = viewItems.Select(x => x.EditorModelCheckResult).Where(x => x != null).Select(x => x!.Model).ToList();
            viewItem.HasErrors = checkResults.Any(x => x.Type == ModelCheckResultType.Error);
            viewItem.HasWarnings = checkResults.Any(x => x.Type == ModelCheckResultType.Warning);
            result.AddRange(checkResults);
        }

        foreach (var item in Items)
        {
            item.UpdateHasSubItemsWithErrorsOrWarnings();
        }

        return result;
    }
    /// <summary>
    /// Matches by reference, not by value. The view is selected first so that its editor becomes
    /// Editor before the item inside it is selected and the check result is activated. When nothing
    /// matches, nothing changes.
    /// </summary>
    public void GotoModelCheckResult(ModelCheckResult checkResult)
    {
        foreach (var viewItem in ViewItems)
        {
            foreach (var item in viewItem.Editor.View.NonEmptyItems)
            {
                var checkResultViewModel = item.EditorModelCheckResult;
                if (checkResultViewModel != null && ReferenceEquals(checkResultViewModel.Model, checkResult))
                {
                    SelectAndExpandTo(viewItem);
                    item.Select();
                    checkResultViewModel.Activate();
                    return;
                }
            }
        }
    }
}
