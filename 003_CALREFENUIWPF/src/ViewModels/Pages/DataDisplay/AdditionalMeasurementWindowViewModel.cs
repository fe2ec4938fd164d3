/*
 * Builds the view model for a secondary measurement window. It creates its own dialog host and
 * sidebar, then a view tree that shares the parent tree's windows, views, data sources, caches and
 * edit state but shows its dialogs in this window's host. Selection changes in the tree drive the
 * window title, and Localize re-runs the same title logic. Changes made in the tree, and edit
 * requests when the parent allows them, go to the parent's handlers. A commands popup exists only
 * when the parent supports one.
 */
using System.Diagnostics;
using CALREFEN.Babel;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup;
using CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageViewStep;
using CALREFEN.UI.WPF.ViewModels.ResultView;
using JetBrains.Annotations;

namespace CALREFEN.UI.WPF.ViewModels.Pages.DataDisplay;

[UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
public class AdditionalMeasurementWindowViewModel
    : ViewModelBase
    , ILocalizableViewModel
    , IAutomaticModeRightSidebarParent
{
    public IAdditionalMeasurementWindowParent Parent { get; }
    public WindowSetting Setting { get; }

    public MessageDialogHostViewModel DialogHost { get; set; }

    private LazyLocalizationString _title;

    public LazyLocalizationString Title
    {
        [DebuggerStepThrough]
        get => _title;
        set
        {
            // Skips notification when the title is unchanged, so repeated UpdateTitle calls raise
            // no redundant PropertyChanged.
            if (value == _title)
                return;

            _title = value;
            OnPropertyChanged(nameof(Title));
        }
    }

    private void UpdateTitle()
    {
        // With no selected view the title falls back to the localized "Views" text.
        Title = Views.SelectedItem != null
            ? Views.SelectedItem.Header
            : "Views".ToLocalizableText();
    }

    public ViewTreeViewModel Views { get; set; }

    public ContextCommandsPopupViewModel CommandsPopup { get; }

    public DataDisplayPageRightSidebarViewModel LeftSidebar { get; }

    public AdditionalMeasurementWindowViewModel(IAdditionalMeasurementWindowParent parent, WindowSetting setting)
    {
        Parent = parent;
        Setting = setting;
        DialogHost = new MessageDialogHostViewModel();
        // The sidebar gets this window as its parent, which is why the class implements
        // IAutomaticModeRightSidebarParent.
        LeftSidebar = new DataDisplayPageRightSidebarViewModel(this);
        // Every argument except Setting and DialogHost comes from the parent's tree, so both trees
        // work on the same views and sources; IsInEditMode is copied once here.
        Views = new ViewTreeViewModel(
                Parent.Views.Windows,
                Setting,
                Parent.Views.Views,
                Parent.Views.WithLive,
                Parent.Views.WithHistorical,
                Parent.Views.SupportsEditStartViaContextMenu,
                Parent.Views.WindowManager,
                Parent.Views.UndoManagerProvider,
                DialogHost,
                Parent.Views.OutputsCache,
                Parent.Views.SnapshotSupport,
                Parent.Views.ViewTemplateProvider,
                Parent.Views.LiveDataSource,
                Parent.Views.HistoricalDataSource,
                Parent.Views.ProductViewState,
                Parent.Views.ViewItemTitleGenerator) {
                IsInEditMode = Parent.Views.IsInEditMode
            }
            ;
        // Subscribed before SelectSmart so that a selection it makes updates the title;
        // UpdateTitle is still called at the end in case no change event fires.
        Views.SelectedItemChanged += OnViewsSelectedItemChanged;
        Views.Modified += Parent.OnViewsModified;
        if (Parent.Views.SupportsEditStartViaContextMenu)
            Views.EditItemRequested += Parent.OnEditItemRequested;
        Views.SelectSmart();

        // When unsupported, CommandsPopup stays null; the lambda reads CommandsPopup only when the
        // popup opens, after assignment, and the parent supplies the commands then.
        if (Parent.SupportsCommandsPopup)
        {
            //Command context menu
            CommandsPopup = new ContextCommandsPopupViewModel(
                () => Parent.OnCommandsPopupBeforeOpen(CommandsPopup),
                Array.Empty<ContextCommandModel>()
            );
        }

        UpdateTitle();
    }

    private void OnViewsSelectedItemChanged(object? sender, EventArgs e)
    {
        UpdateTitle();
    }

    public void Localize()
    {
        UpdateTitle();
    }

    public void OnWindowClosed()
    {
        // The editor is cleared before the tree and its children are detached from the shared
        // model.
        Views.Editor = null;
        Views.DetachFromModelRecursive();
    }
}
