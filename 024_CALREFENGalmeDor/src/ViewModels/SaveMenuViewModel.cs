/*
 * Builds the save popup menu's entries each time it opens. The first entry forwards to the main
 * view model's save-as command. It is followed, only if any remain after filtering, by a category
 * of per-application entries that each save the configuration for one application. The application
 * list comes from the main view model, sorted by display name. It is narrowed by the last used
 * application or cleared, depending on whether the setup is new and on the root composable kind.
 * The first entry's enabled state follows the main command through a weak CanExecuteChanged
 * subscription.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using CALREFEN.Babel;
using CALREFEN.Composables;
using CALREFEN.Licensing;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Storage;
using CALREFEN.UI.Base;
using CALREFEN.Windows.Dialogs;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class SaveMenuViewModel : PopupMenuViewModel, IWeakEventListener
    {
        public MainViewModel Main { get; }
        public ICommand SaveAsConfigurationCommand { get; }

        public SaveMenuViewModel(MainViewModel main)
        {
            Main = main;
            // Enabled exactly when the main command is. Running it goes through
            // SaveAsConfiguration, which also hides the menu.
            SaveAsConfigurationCommand = new RelayCommand(SaveAsConfiguration, p => Main.SaveAsConfigurationCommand.CanExecute(p));
            // Routes the main command's CanExecuteChanged into ReceiveWeakEvent so this wrapper
            // re-raises its own state instead of keeping a stale one.
            CanExecuteChangedEventManager.AddHandler(Main.SaveAsConfigurationCommand, (s, e) => ReceiveWeakEvent(typeof(CanExecuteChangedEventManager), s, e));
        }

        protected override bool OnOpen()
        {
            IEnumerable<ApplicationInfo> appInfos = Main.GetApplicationInfos(Main.OmcSmcBrandingInfo.SaveAsActionFilterMode)
                .OrderBy(x => x.DisplayName);

            MainViewModel mvm = MainViewModel.Instance;

            // A known last application keeps only entries matching it. In SMC mode the match is on
            // the name with major and minor version, otherwise on the plain name.
            if (mvm.LastApplicationInfo != null)
            {
                appInfos = appInfos.Where(x => mvm.IsSmc ? x.NameWithMajorMinorVersion.Equals(mvm.LastApplicationInfo.NameWithMajorMinorVersion)
                                                         : x.Name.Equals(mvm.LastApplicationInfo.Name)).OrderBy(x => x.DisplayName);
            }
            else if (mvm.IsNewConfiguration && mvm.Root.Composable.ComposableKind != ComposableKind.SpectrometerGroup)
            {
                // An empty ordered sequence keeps the variable's type, so the later Any check
                // simply skips the application section.
                appInfos = new List<ApplicationInfo>().OrderBy(x => x.DisplayName);
            }
            // LastApplicationInfo is empty but active setup is not new and not spectrometer group:
            //  => Ok must be another device type than SpectrometerGroup.
            // In this case first type no "SaveAs" to application.
            else if (mvm.ApplicationManager.GetRootComposableKind() != ComposableKind.None && mvm.ApplicationManager.GetRootComposableKind() != ComposableKind.SpectrometerGroup)
            {
                appInfos = new List<ApplicationInfo>().OrderBy(x => x.DisplayName);
            }

            // Items is rebuilt on every open, so the entries and their commands reflect the
            // current state rather than that of an earlier open.
            Items = new UIObservableCollection<ViewModelBase>(new[]
            {
                new PopupMenuItemViewModel { Header               = "File...".Localize()
                                           , Emphasize            = true
                                           , Command              = SaveAsConfigurationCommand },
            });

            // Separator and header are added only with at least one application, so an empty list
            // yields a single-entry menu.
            if (appInfos.Any())
            {
                Items.Add(new PopupMenuSeparatorViewModel());
                Items.Add(new PopupMenuCategoryItemViewModel { Header = "Application Configuration".Localize() });
                Items.AddRange(appInfos.Select(
                                   x =>
                                   {
                                       return new PopupMenuItemViewModel
                                              {
                                                  Header  = $"{x.Information} {"Configuration".Localize()}"
                                                , Command = new RelayCommand(() =>
                                                                             {
                                                                                 // Each entry's command captures its own
                                                                                 // ApplicationInfo. It is disabled while that
                                                                                 // application's system configuration is locked
                                                                                 // externally.
                                                                                 Main.SaveConfiguration(x);
                                                                                 IsVisible = false;
                                                                             }
                                                                           , () => Main.ApplicationManager
                                                                                       .IsAppSpecificSystemConfigurationLockedExternally(x)
                                                                                        == false)
                                              };
                                   }));
            }

            return true;
        }

        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // Only the main save-as command triggers an update. True is returned for every sender,
            // reporting the event as handled.
            if (sender == Main.SaveAsConfigurationCommand)
            {
                UpdateCommands(SaveAsConfigurationCommand);
            }

            return true;
        }

        private void SaveAsConfiguration(object parameter)
        {
            // Passes the menu's parameter through unchanged, then hides the menu whatever the
            // command did.
            Main.SaveAsConfigurationCommand.Execute(parameter);
            IsVisible = false;
        }
    }
}
