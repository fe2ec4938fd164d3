/*
 * Lists the last-used application's configuration file backups as popup items and reloads the
 * chosen file after Main's unsaved-changes prompt.
 */
namespace CALREFEN.GalmeDor.ViewModels
{
  using System.IO;
  using System.Linq;
  using System.Windows;
  using CALREFEN.Babel;
  using CALREFEN.GalmeDor.Base;
  using CALREFEN.UI.Base;
  using CALREFEN.UI.WPF.Interop;
  using CALREFEN.UI.WPF.ViewModels.Pages.DeviceSettings;

  public class OpenBackupMenuViewModel : PopupMenuViewModel
  {
    public MainViewModel Main
    {
      get;
      private set;
    }

    public OpenBackupMenuViewModel(MainViewModel main)
    {
      Main = main;
    }

    protected override bool OnOpen()
    {
      // With no last application there is nothing to list, so false is returned and Items is left
      // as it was.
      if (Main.LastApplicationInfo != null)
      {
        // Sorted descending by path text, not by file time.
        var paths = Main.ApplicationManager.CalrefenConfigRepo.GetAppSpecificConfigurationFileBackups(Main.LastApplicationInfo).OrderByDescending(x => x);
        // Read once so every entry's relative time text is measured from the same instant.
        var utcNow = CALREFEN.Common.Utility.CalrefenDateTime.UtcNow;

        Items = new UIObservableCollection<ViewModelBase>(from configPath in paths
                                                          select new ExtendedPopupMenuItemViewModel
                                                              {
                                                                // Header describes the backup's UTC creation time
                                                                // relative to utcNow; SubHeader is the bare file
                                                                // name.
                                                                Header = DevicePropertiesViewModel.ReferenceTimestampToText(utcNow, File.GetCreationTimeUtc(configPath)).Localize(),
                                                                SubHeader = new LazyLocalizationString(Path.GetFileName(configPath)),
                                                                Command = new RelayCommand(() => Main.PromptProceedWithoutSaving(() => Main.PerformConfigReload(configPath))),
                                                              });

        return true;
      }

      return false;
    }
  }
}
