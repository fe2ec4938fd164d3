/*
 * Base view model for a product's data display page. It builds a tree of result views for the main
 * window plus any additional measurement windows from the product's stored view and window
 * settings. It switches those trees between a frozen mode and an edit mode, tracks unsaved edits,
 * and saves or reloads the product through the product provider. While active, it refreshes live
 * results every 500 ms and forwards the selected data history to every tree. Activation rebuilds
 * the views when the dispatcher is idle and starts the refresh timer. Deactivation may first ask
 * whether to save, then stops the timer, closes extra windows and drops the views.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Utility;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Configuration;
using CALREFEN.Toolkit.EvaluationModel;
using CALREFEN.Toolkit.Product;
using CALREFEN.Toolkit.ResultView;
using CALREFEN.UI.Base;
using CALREFEN.UI.Processes;
using CALREFEN.UI.ResultView;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.UAC;
using CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup;
using CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageViewStep;
using CALREFEN.UI.WPF.ViewModels.Pages.SystemSetup;
using CALREFEN.UI.WPF.ViewModels.ResultView;
using CALREFEN.UI.WPF.Views.Pages.DataDisplay;
using CALREFEN.UI.WPF.Views.ResultDisplay;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;

namespace CALREFEN.UI.WPF.ViewModels.Pages.DataDisplay;

public abstract class DataDisplayPageViewModelBase : HeaderedPageViewModelBase, IAutomaticModeRightSidebarParent, IAdditionalMeasurementWindowParent, IResultViewEditorsByModelProvider
{
    /// <summary>
    /// Backing field for Views; the setter moves event subscriptions from the old tree to the new
    /// one.
    /// </summary>
    private ViewTreeViewModel _views;
    private bool _isInViewEditMode;
    private bool _isProductModified;
    /// <summary>
    /// Baseline copy of the view state, taken in SetProductViewState and on forward navigation;
    /// OnDeactivate restores it when edits are discarded.
    /// </summary>
    private ProductViewState _oldProductViewState;
    /// <summary>
    /// Null while no refresh is running; StartUpdates and StopUpdates use that null as their guard.
    /// </summary>
    private IntervalActionHelper _updateTimer;

    public Guid ProductId { get; private set; }
    public IProductDescription ProductDescription { get; private set; }
    public IProductDefinition Product { get; private set; }
    public bool SupportsCommandsPopup { get => true; }
    public IProductDefinition AnonymousProduct { get; }
    public ProductViewState ProductViewState { get; protected set; }
    public IViewItemLiveDataSource LiveDataSource { get; }
    public WindowSetting Setting { get; set; }
    public IProductProvider ProductProvider { get; }
    public IProductProvider AnonymousProductProvider { get; }
    public IConfigurationProvider ConfigurationProvider { get; }
    public bool IsHistory { get; protected set; }
    public DataHistorySelectorViewModel DataHistorySelector { get; }
    public PopupListButtonViewModel DataHistorySelectorButton { get; private set; }
    public IDataHistory DataHistory { get; private set; }
    public MessageDialogHostViewModel DialogHost { get; }
    public string EditAuth { get; }
    public ButtonStripViewModel ButtonStrip { get; }
    public ContextCommandsPopupViewModel CommandsPopup { get; }
    public SnapshotSupportViewModel SnapshotSupport { get; }
    public AvailableOutputsCache OutputsCache { get; protected set; }

    public ViewTreeViewModel Views
    {
        get => _views;
        // The old tree is detached and unsubscribed before the swap, so a replaced tree can no
        // longer mark this page modified or change its header. Setting null only detaches. The
        // unfreeze command is refreshed because its CanExecute requires a non-null tree.
        set
        {
            if (value == _views)
                return;

            if (_views != null)
            {
                _views.Editor = null;
                _views.DetachFromModelRecursive();
                _views.SelectedItemChanged -= OnViewsSelectedItemChanged;
                _views.EditItemRequested -= OnEditItemRequested;
                _views.Modified -= OnViewsModified;
            }

            _views = value;
            OnPropertyChanged(nameof(Views));
            OnViewsChanged();

            if (_views != null)
            {
                _views.SelectedItemChanged += OnViewsSelectedItemChanged;
                _views.EditItemRequested += OnEditItemRequested;
                _views.Modified += OnViewsModified;
            }

            UpdateCommands(UnfreezeViewsCommand);
        }
    }

    public ICommand SaveProductCommand { get; }
    /// <summary>
    /// Persists the in-memory product, then leaves edit mode, which also removes the Save and
    /// Cancel header buttons. Selection is then corrected so an add-view placeholder is not left
    /// selected.
    /// </summary>
    private void SaveProduct()
    {
        ProductProvider.Update(Product);
        IsProductModified = false;
        IsInViewEditMode = false;
        EnsureCorrectViewSelection();
    }

    public ICommand CancelEditCommand { get; }
    /// <summary>
    /// When edits exist, the product is fetched again from the provider, which discards them and
    /// rebuilds the views with corrected selection. Otherwise only the selection is fixed.
    /// </summary>
    private void CancelEdit()
    {
        IsInViewEditMode = false;

        if (IsProductModified)
        {
            IsProductModified = false;
            ReloadProduct();
        }
        else
            EnsureCorrectViewSelection();
    }

#pragma warning disable CA1030 // Use events where appropriate

    public ICommand FreezeViewsCommand { get; }
    private void FreezeViews()
    {
        IsInViewEditMode = false;
    }

    public ICommand UnfreezeViewsCommand { get; }
    /// <summary>
    /// Enters edit mode and gives every tree that has nothing selected, main or additional, a
    /// selection through SelectSmart, so the editor has an item to work on.
    /// </summary>
    private void UnfreezeViews()
    {
        IsInViewEditMode = true;

        if (Views.SelectedItem == null)
            Views.SelectSmart();

        foreach (AdditionalMeasurementWindow window in Views.WindowManager.GetAdditionalMeasurementWindows().OfType<AdditionalMeasurementWindow>())
        {
            if (window.Model.Views.SelectedItem == null)
                window.Model.Views.SelectSmart();
        }

        OnViewsUnfreezed();
    }

    protected virtual void OnViewsUnfreezed() { }

    public bool IsInViewEditMode
    {
        get => _isInViewEditMode;
        // The setter dereferences Views, so a tree must exist whenever the value changes;
        // Deactivate clears edit mode before dropping Views for this reason. Save and Cancel
        // header buttons are added only on the switch to true. Because equal values return early,
        // each removal by label follows an earlier add.
        set
        {
            if (value == _isInViewEditMode)
                return;

            _isInViewEditMode = value;
            OnPropertyChanged(nameof(IsInViewEditMode));

            Views.IsInEditMode = IsInViewEditMode;
            foreach (AdditionalMeasurementWindow window in Views.WindowManager.GetAdditionalMeasurementWindows().OfType<AdditionalMeasurementWindow>())
            {
                window.Model.Views.IsInEditMode = IsInViewEditMode;
            }

            (LeftSidebar ?? RightSidebar).IsVisible = IsInViewEditMode;

            // The sidebar and the sidebars of additional windows are visible only in edit mode;
            // the left sidebar is used when present, otherwise the right one.
            foreach (AdditionalMeasurementWindow window in Views.WindowManager.GetAdditionalMeasurementWindows().OfType<AdditionalMeasurementWindow>())
            {
                window.Model.LeftSidebar.IsVisible = IsInViewEditMode;
            }

            if (_isInViewEditMode)
            {
                Header.CommandBar.Items.Add(new AlternativePageHeaderCommandBarItemViewModel
                {
                    Command = SaveProductCommand,
                    IconKey = "SaveIcon",
                    LabelKey = "Save",
                    BackgroundThemeEntryKey = "AutomaticModeSaveButtonBackgroundBrush"
                });
                Header.CommandBar.Items.Add(new AlternativePageHeaderCommandBarItemViewModel
                {
                    Command = CancelEditCommand,
                    IconKey = "CancelIcon",
                    LabelKey = "Cancel",
                    BackgroundThemeEntryKey = "AutomaticModeCancelButtonBackgroundBrush"
                });
            }
            else
            {
                Header.CommandBar.Items.Remove(Header.CommandBar.Items.First(x => x.LabelKey == "Save"));
                Header.CommandBar.Items.Remove(Header.CommandBar.Items.First(x => x.LabelKey == "Cancel"));
            }

            UpdateCommands(FreezeViewsCommand, UnfreezeViewsCommand, CancelEditCommand);

            OnIsInViewEditModeChanged();
        }
    }

    protected virtual void OnIsInViewEditModeChanged() { }

    public bool IsProductModified
    {
        get => _isProductModified;
        // Only the save command depends on this flag, so only that command is refreshed.
        set
        {
            if (value == _isProductModified)
                return;

            _isProductModified = value;
            OnPropertyChanged(nameof(IsProductModified));

            UpdateCommands(SaveProductCommand);
        }
    }

#pragma warning restore CA1030 // Use events where appropriate

    public IViewItemTitleGenerator ViewItemTitleGenerator { get; protected set; } = new ViewItemTitleGenerator();

    /// <summary>
    /// A null live data source puts the page into history mode. The product must be non-null
    /// because its description is read at once. The history selection handler is attached after the
    /// initial view state is applied, so that setup does not pass through it. The popup lambda
    /// reads CommandsPopup when the popup opens, after the property has been assigned.
    /// </summary>
    protected DataDisplayPageViewModelBase(IProductDefinition product, IProductDefinition anonymousProduct, ProductViewState productViewState,
        IProductProvider productProvider, IProductProvider anonymousProductProvider, IConfigurationProvider configurationProvider, IDataHistoryProvider dataHistoryProvider,
        IViewItemLiveDataSource liveDataSource, ButtonStripViewModel buttonStrip, MessageDialogHostViewModel dialogHost, string editAuth)
    {
        LiveDataSource = liveDataSource;
        IsHistory = liveDataSource == null;

        Product = product;
        AnonymousProduct = anonymousProduct;
        ProductDescription = Product.Description;
        ProductId = ProductDescription.ProductID;

        ProductProvider = productProvider;
        AnonymousProductProvider = anonymousProductProvider;
        ConfigurationProvider = configurationProvider;

        ButtonStrip = buttonStrip;
        DialogHost = dialogHost;
        EditAuth = editAuth;

        CommandsPopup = new ContextCommandsPopupViewModel(
            () => OnCommandsPopupBeforeOpen(CommandsPopup));
        RightSidebar = new DataDisplayPageRightSidebarViewModel(this);

        DataHistorySelector = new DataHistorySelectorViewModel(dataHistoryProvider);
        if (productViewState != null)
            SetProductViewState(productViewState);
        DataHistorySelector.List.SelectedItemChanged += OnDataHistoriesSelectedItemChanged;

        SnapshotSupport = new SnapshotSupportViewModel(product, anonymousProduct, EditAuth, DialogHost);

        // Unfreezing is gated by the EditAuth authorization and allowed only when a tree exists
        // and edit mode is off.
        UnfreezeViewsCommand = new UACRelayCommand(EditAuth, UnfreezeViews, () => Views != null && !IsInViewEditMode);
        FreezeViewsCommand = new RelayCommand(FreezeViews, () => IsInViewEditMode);
        SaveProductCommand = new RelayCommand(SaveProduct, () => IsProductModified);
        CancelEditCommand = new RelayCommand(CancelEdit, () => IsInViewEditMode);
    }

    /// <summary>
    /// Swaps the product and view state and refreshes the outputs cache. With updateViews set, it
    /// closes extra windows, drops the tree and rebuilds it at ApplicationIdle with selection
    /// correction. Without it, the existing views stay in place.
    /// </summary>
    protected void ChangeProduct(IProductDefinition newProduct, ProductViewState newProductViewState, bool updateViews)
    {
        Product = newProduct;
        ProductDescription = Product.Description;
        ProductId = ProductDescription.ProductID;
        SetProductViewState(newProductViewState);
        OutputsCache?.UpdateFrom(newProduct);

        if (updateViews)
        {
            CloseAdditionalWindows();
            Views = null;
            ThreadingOperations.BeginInvokeInAppThread(() => RestoreViews(true), DispatcherPriority.ApplicationIdle);
        }
    }

    /// <summary>
    /// Both variants fetch the stored definition by description and keep the current view state;
    /// only the first rebuilds the views.
    /// </summary>
    protected void ReloadProduct() => ChangeProduct(ProductProvider.GetDefinition(ProductDescription), ProductViewState, true);
    protected void ReloadProductSilently() => ChangeProduct(ProductProvider.GetDefinition(ProductDescription), ProductViewState, false);

    /// <summary>
    /// The history's name is stored in the view state so SetProductViewState can select the same
    /// history later; a null selection stores null. The new source is then pushed to every tree.
    /// </summary>
    private void OnDataHistoriesSelectedItemChanged(object sender, EventArgs e)
    {
        DataHistory = DataHistorySelector.SelectedModel;
        ProductViewState.SelectedDataHistory = DataHistory?.Name;

        foreach (var view in GetViewTrees())
            view.HistoricalDataSource = DataHistory;
    }

    protected virtual void OnViewsChanged() { }

    public void OnEditItemRequested(object sender, EventArgs e)
    {
        IsInViewEditMode = true;
    }

    private void OnViewsSelectedItemChanged(object sender, EventArgs e)
    {
        UpdateHeaderInfo();
    }
    /// <summary>
    /// Requires Views to be non-null.
    /// </summary>
    internal void UpdateHeaderInfo()
    {
        Header.Info = Views.ViewsPopup.Header;
    }

    /// <summary>
    /// SelectSmart may land on the add-view placeholder; in that case the tree is left with no
    /// selection instead.
    /// </summary>
    private void EnsureCorrectViewSelection()
    {
        foreach (var view in GetViewTrees())
        {
            view.SelectSmart();

            if (view.SelectedItem is ViewTreeAddViewItemViewModel)
                view.SelectedItem = null;
        }
    }

    /// <summary>
    /// Calling this again while a timer exists does nothing, so repeated activation does not stack
    /// timers.
    /// </summary>
    protected void StartUpdates()
    {
        if (_updateTimer != null)
            return;

        _updateTimer = new IntervalActionHelper(TimeSpan.FromMilliseconds(500), OnUpdateTimerElapsed)
        {
            IsEnabled = true
        };
    }

    private void StopUpdates()
    {
        if (_updateTimer == null)
            return;

        _updateTimer.Finish(false);
        _updateTimer = null;
    }

    /// <summary>
    /// Each result view is locked while it is checked and updated. The source is asked whether new
    /// data exists for that view's InstanceId; with no tree or no live source, as in history mode,
    /// the answer is false. The new-data flags are reset once, after all views are handled.
    /// </summary>
    protected virtual void OnUpdateTimerElapsed()
    {
        IViewItemLiveDataSource viewItemLiveDataSource = Views?.LiveDataSource as IViewItemLiveDataSource;
        foreach (ResultViewItemResultViewModelBase resultView in GetAtomicResultViews())
        {
            lock (resultView)
            {
                bool hasNewLiveData = viewItemLiveDataSource?.HasNewLiveData(resultView.InstanceId) ?? false;
                resultView.UpdateResult(null, Guid.Empty, hasNewLiveData);
            }
        }

        viewItemLiveDataSource?.ResetHasNewLiveData();
    }

    /// <summary>
    /// Collects the result contents of the currently open editor view in the main tree and in each
    /// additional window; trees without an open editor add nothing. Views is copied to a local so a
    /// single tree is used for the whole walk.
    /// </summary>
    internal List<ResultViewItemResultViewModelBase> GetAtomicResultViews()
    {
        List<ResultViewItemResultViewModelBase> atomicResultViews = new List<ResultViewItemResultViewModelBase>();

        var mainViews = Views;
        if (mainViews != null)
        {
            var view = mainViews.Editor?.View;
            if (view != null)
                atomicResultViews.AddRange(view.ResultContents);

            foreach (AdditionalMeasurementWindow window in mainViews.WindowManager.GetAdditionalMeasurementWindows().OfType<AdditionalMeasurementWindow>())
            {
                view = window.Model.Views.Editor?.View;
                if (view != null)
                    atomicResultViews.AddRange(view.ResultContents);
            }
        }

        return atomicResultViews;
    }

    /// <summary>
    /// The popup is rebuilt on each opening; its only entry is Unfreeze Views, and only while that
    /// command can run.
    /// </summary>
    public virtual void OnCommandsPopupBeforeOpen(ContextCommandsPopupViewModel popup)
    {
        popup.Clear();

        if (UnfreezeViewsCommand.CanExecute(null))
            popup.AddItem(new ContextCommandModel((LazyLocalizationString)"Unfreeze Views".ToLocalizableText(), UnfreezeViewsCommand));
    }

    /// <summary>
    /// Selects the history whose name matches the saved one, falling back to the first history, or
    /// none if the list is empty.
    /// </summary>
    protected void SetProductViewState(ProductViewState productViewState)
    {
        ProductViewState = productViewState;
        _oldProductViewState = ProductViewState.Clone();
        DataHistorySelector.SelectedItem = DataHistorySelector.Items.FirstOrDefault(x => x.Model.Name == ProductViewState.SelectedDataHistory) ?? DataHistorySelector.Items.FirstOrDefault();
        DataHistory = DataHistorySelector.SelectedModel;
    }

    /// <summary>
    /// The baseline is retaken only on forward navigation, so returning to the page keeps the
    /// earlier one. The history selector button appears only when there are at least two histories.
    /// </summary>
    public override void OnBeforeActivate(FrameNavigationArgs args)
    {
        if (args.NavigationMethod == FrameNavigationMethod.Navigate)
            _oldProductViewState = ProductViewState.Clone();

        if(DataHistorySelector.List.Items.Count > 1)
        {
            DataHistorySelectorButton = new PopupListButtonViewModel(DataHistorySelector, "DataHistorySelectorPopup");
            ButtonStrip.Buttons = new UIObservableCollection<ButtonViewModel>
            {
                DataHistorySelectorButton
            };
        }

        OnBeforeActivateRestoreViewsAndStartUpdates();
    }

    /// <summary>
    /// View restoration is deferred until the dispatcher is idle, while updates start at once;
    /// until then, the timer finds no tree and updates nothing.
    /// </summary>
    protected virtual void OnBeforeActivateRestoreViewsAndStartUpdates()
    {
        ThreadingOperations.BeginInvokeInAppThread(() => RestoreViews(false), DispatcherPriority.ApplicationIdle);
        StartUpdates();
    }

    /// <summary>
    /// The save prompt appears only on a cancellable back navigation with unsaved edits, and this
    /// call blocks until the prompt completes. Saving persists the product and then deactivates.
    /// Discarding restores the baseline view state, reloads the product without rebuilding views in
    /// history mode, and clears the flag before deactivating.
    /// </summary>
    public override void OnDeactivate(FrameNavigationArgs args)
    {
        if (args.NavigationMethod == FrameNavigationMethod.GoBack && args.CanCancel && IsProductModified)
        {
            Action onSave = () =>
            {
                SaveProduct();
                Deactivate();
            };
            Action onNoChanges = () =>
            {
                ProductViewState.SetFrom(_oldProductViewState);
                if (IsHistory)
                    ReloadProductSilently();
                IsProductModified = false;
                Deactivate();
            };

            PromptForSaveAsync(DialogHost, args, onSave, onNoChanges).Wait();
        }
        else
            Deactivate();
    }

    /// <summary>
    /// Edit mode is cleared while Views still exists, because its setter reads the tree. Extra
    /// windows are closed before the tree is dropped, because closing goes through the tree's
    /// window manager.
    /// </summary>
    protected virtual void Deactivate()
    {
        StopUpdates();
        if (ButtonStrip != null)
            ButtonStrip.Buttons = null;

        IsInViewEditMode = false;

        CloseAdditionalWindows();
        Views = null;
    }

    /// <summary>
    /// The first window setting describes the main window, and every later one opens an additional
    /// measurement window; windowSettings must hold at least one entry. isInViewEditMode holds
    /// whether the EditAuth authorization currently allows a command to run. When any tree lands on
    /// the add-view placeholder, an authorized user is put into edit mode; otherwise those
    /// selections are cleared.
    /// </summary>
    private void RestoreViews(bool ensureCorrectViewSelection)
    {
        ViewSettingCollection viewSettings = Product.Current.ViewSetting.ViewSettings;
        WindowSettingCollection windowSettings = Product.Current.ViewSetting.WindowSettings;

        bool isInViewEditMode = new UACRelayCommand(EditAuth, () => { }).CanExecute(null);

        Views = new ViewTreeViewModel(windowSettings, null, viewSettings,
            !IsHistory, DataHistorySelector.Items.Any(), isInViewEditMode,
            new MeasurementWindowManager(this), new UndoManagerProvider(this), DialogHost, OutputsCache, SnapshotSupport, ConfigurationProvider,
            LiveDataSource, DataHistory, ProductViewState, ViewItemTitleGenerator);

        Setting = windowSettings[0];

        // Additional Windows
        foreach (WindowSetting windowSetting in windowSettings.Skip(1))
            Views.WindowManager.CreateAdditionalMeasurementWindow(windowSetting);

        var viewTrees = GetViewTrees();

        Views.SelectSmart();

        if (ensureCorrectViewSelection)
            EnsureCorrectViewSelection();
        else if (viewTrees.Any(x => x.SelectedItem is ViewTreeAddViewItemViewModel))
        {
            if (isInViewEditMode)
                OnEditItemRequested(null, null);
            else
                foreach (var tree in viewTrees.Where(x => x.SelectedItem is ViewTreeAddViewItemViewModel))
                    tree.SelectedItem = null;
        }

        UpdateHeaderInfo();
    }

    /// <summary>
    /// Any change reported by the main tree marks the product as needing a save.
    /// </summary>
    public void OnViewsModified(object sender, EventArgs e)
    {
        IsProductModified = true;
    }

    /// <summary>
    /// The asynchronous close is started and not awaited.
    /// </summary>
    private void CloseAdditionalWindows()
    {
        Views?.WindowManager.CloseAdditionalMeasurementWindowsAsync();
    }

    /// <summary>
    /// The main tree comes first, followed by the tree of each additional window. An empty list is
    /// returned when no views exist.
    /// </summary>
    private List<ViewTreeViewModel> GetViewTrees()
    {
        var mainViews = Views;
        if (mainViews == null)
            return new List<ViewTreeViewModel>();

        List<ViewTreeViewModel> viewTrees = new List<ViewTreeViewModel> { mainViews };
        viewTrees.AddRange(Views.WindowManager.GetAdditionalMeasurementWindows().OfType<AdditionalMeasurementWindow>().Select(x => x.Model.Views));
        return viewTrees;
    }

    /// <summary>
    /// Matches view items by reference to the given setting instance, not by value, and returns
    /// their editors from every tree.
    /// </summary>
    public List<ResultViewEditorViewModel> GetResultViewEditorsByModel(ViewSetting model)
    {
        return GetViewTrees().SelectMany(x => x.ViewItems.Where(y => ReferenceEquals(y.View, model)).Select(y => y.Editor)).ToList();
    }
}
