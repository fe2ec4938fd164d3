/*
 * Abstract product editing page that hosts a StepsViewModel of setup steps supplied by the derived
 * page's Init. The constructor stores its dependencies, creates the commands, steps and outputs
 * cache, runs Init, selects the first step and wires step modification to the Save command. It
 * then builds header navigation in one of two layouts and a Save button. Saving writes the product
 * and clears modified flags. Activation switches the background model checker on and off, and
 * going back with unsaved changes prompts before model listeners are detached.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Toolkit.Configuration;
using CALREFEN.Toolkit.Control;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using System.Linq;
using System.Windows.Input;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup
{
    public abstract class ProductPageViewModel : HeaderedPageViewModelBase
    {
        /// <summary>
        /// Called from this base constructor, so it runs before the derived class's constructor
        /// body. Anything the derived constructor assigns is not yet set inside Init.
        /// </summary>
        protected abstract void Init();

        public IProductDefinition AnonymousProduct { get; }
        public IProductProvider AnonymousProductProvider { get; }
        public IConfigurationProvider ConfigurationProvider { get; }
        public IControlProvider ControlProvider { get; }
        public IProductDefinition Product { get; }
        public AvailableOutputsCache OutputsCache { get; }
        public MessageDialogHostViewModel DialogHost { get; }
        public HeaderedPageViewModelBase ParentPage { get; }
        public StepsViewModel Steps { get; }
        public ICommand SaveCommand { get; }
        public bool WithHistorySupport { get; }

        protected ProductPageViewModel(IConfigurationProvider configurationProvider,
                                       IControlProvider controlProvider,
                                       IProductDefinition product,
                                       IProductDefinition anonymousProduct,
                                       IProductProvider anonymousProductProvider,
                                       MessageDialogHostViewModel dialogHost,
                                       HeaderedPageViewModelBase parentPage,
                                       bool withHistorySupport,
                                       string openLogActionId)
        {

            WithHistorySupport = withHistorySupport;

            ConfigurationProvider = configurationProvider;
            // The cache is reset before Init builds the steps, so equipment parameters are read
            // after the reset.
            if (ConfigurationProvider is CachingConfigurationProvider cachingConfigurationProvider)
            {
                cachingConfigurationProvider.ResetSystemEquipmentParameterCache();
            }

            ControlProvider = controlProvider;
            Product = product;
            AnonymousProduct = anonymousProduct;
            AnonymousProductProvider = anonymousProductProvider;
            DialogHost = dialogHost;
            ParentPage = parentPage;
            SaveCommand = new RelayCommand(OnSave, CanSave);
            OpenLogCommand = new UAC.UACRelayCommand(openLogActionId, OpenLog);

            Steps = new StepsViewModel();
            // The outputs cache exists before Init, so steps created there can be given it.
            OutputsCache = new AvailableOutputsCache(Product, Steps);
            Init();

            // Init must add at least one step, or this index throws.
            Steps.SelectedItem = Steps.Items[0];
            Steps.UpdateIsModified();
            // Subscribing after UpdateIsModified keeps that initial update from reaching
            // UpdateCommands. Later changes re-evaluate whether Save is enabled.
            Steps.IsModifiedChanged += (s, e) => UpdateCommands(SaveCommand);

            if (!Toolkit.UserInterface.ShellMode)
            {
                // Outside shell mode the bar shows home, then the parent page, which goes back one
                // level, then a disabled item for the product. In shell mode it shows the parent's
                // icon and the disabled product item.
                Header.NavigationBar.Items = new UIObservableCollection<PageHeaderNavigationBarItemViewModel>()
                {
                    new PageHeaderNavigationBarHomeItemViewModel(),
                    new PageHeaderNavigationBarItemViewModel()
                    {
                        Label = ParentPage.NavigateToNameKey.ToLocalizableText(),
                        GoBackParameter = 1
                    },
                    new PageHeaderNavigationBarItemViewModel()
                    {
                        IsEnabled = false
                    }
                };
            }
            else
            {
                Header.NavigationBar.Items = new UIObservableCollection<PageHeaderNavigationBarItemViewModel>()
                {
                    new PageHeaderNavigationBarIconItemViewModel()
                    {
                        IconKey = ParentPage.IconKey
                    },
                    new PageHeaderNavigationBarItemViewModel()
                    {
                        IsEnabled = false
                    }
                };
            }

            // In both layouts the last, disabled item is labelled with the product's name.
            Header.NavigationBar.Items.Last().Label = new LazyLocalizationString(Product.Description.Name);

            Header.CommandBar.Items = new UIObservableCollection<PageHeaderCommandBarItemViewModel>()
            {
                new PageHeaderCommandBarItemViewModel()
                {
                    LabelKey = "Save",
                    IconKey = "SaveIcon",
                    Command = SaveCommand
                }
            };
        }

        /// <summary>
        /// Writes the whole product through the provider and then marks every step unmodified,
        /// which in turn disables Save.
        /// </summary>
        protected virtual void OnSave()
        {
            ConfigurationProvider.Update(Product);
            Steps.ClearIsModified();
        }

        /// <summary>
        /// Save is enabled only while the steps report a modification.
        /// </summary>
        private bool CanSave()
        {
            return Steps.IsModified;
        }

        public RelayCommand OpenLogCommand { get; }

        private void OpenLog()
        {
            Frame.RequestNavigate(new ProductLogPage.ProductLogPageViewModel(this), null, true);
        }

        /// <summary>
        /// Also called with null from the prompt's cancel callback to switch the checker back on
        /// when the page stays open.
        /// </summary>
        public override void OnBeforeActivate(FrameNavigationArgs args)
        {
            Steps.BackgroundModelChecker.IsEnabled = true;
        }

        /// <summary>
        /// The checker is switched off on every deactivation, but only GoBack detaches models. With
        /// unsaved changes and a cancellable navigation, the prompt either saves then detaches,
        /// discards and detaches, or cancels and re-enables the checker. Wait blocks until the
        /// prompt completes.
        /// </summary>
        public override void OnDeactivate(FrameNavigationArgs args)
        {
            Steps.BackgroundModelChecker.IsEnabled = false;

            if (args.NavigationMethod == FrameNavigationMethod.GoBack)
            {
                if (Steps.IsModified && args.CanCancel)
                {
                    this.PromptForSaveAsync(DialogHost, args, () => { OnSave(); Deactivate(); }, Deactivate, () => { OnBeforeActivate(null); })
                        .Wait();
                }
                else
                {
                    Deactivate();
                }
            }
        }

        private void Deactivate()
        {
            // The listeners are collected with ToList first, so the loop runs over a fixed list
            // while each model detaches.
            foreach (var model in EnumerateReferencedViewModelsDepthFirst().OfType<IModelChangeListeningViewModel>().ToList())
                model.DetachFromModel();
        }

        /// <summary>
        /// The page reuses its parent's icon and provides no navigation name key of its own.
        /// </summary>
        public override string IconKey => ParentPage.IconKey;
        public override string NavigateToNameKey => null;
    }
}
