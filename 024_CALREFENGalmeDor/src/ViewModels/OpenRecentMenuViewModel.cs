/*
 * Builds the "Open Recent" popup from the recent-configuration list in application settings and
 * shows only entries that can still be opened. Entries with a file name refer to a file, and
 * entries without one refer to an application's assigned configuration. The chosen entry is
 * reopened after Main's unsaved-changes prompt.
 */
namespace CALREFEN.GalmeDor.ViewModels
{
  using System.IO;
  using System.Linq;
  using System.Windows;
  using CALREFEN.Babel;
  using CALREFEN.Common.IO;
  using CALREFEN.GalmeDor.Base;
  using CALREFEN.GalmeDor.Properties;
  using CALREFEN.Toolkit.Storage;
  using CALREFEN.UI.Base;
  using CALREFEN.UI.Data;

  public class OpenRecentMenuViewModel : PopupMenuViewModel
  {
    public MainViewModel Main
    {
      get;
      private set;
    }

    public OpenRecentMenuViewModel(MainViewModel main)
    {
      Main = main;
    }

    /// <summary>
    /// The menu can open only when settings hold a recent list with at least one entry.
    /// </summary>
    protected override bool OpenCanExecute(object parameter)
    {
      return Settings.Default.RecentConfigurations != null &&
        Settings.Default.RecentConfigurations.Files.Any();
    }

    protected override bool OnOpen()
    {
      var configurations = Settings.Default.RecentConfigurations;

      var applicationInfos = from x in Main.GetApplicationInfos(Main.OmcSmcBrandingInfo.OpenActionFilterMode)
                             where x.IsConfigurationAssigned
                             orderby x.DisplayName
                             select x;

      // An entry without a file name is kept only if its ApplicationInfo matches, by
      // DataMemberEquals, an application that currently has an assigned configuration; an entry
      // with a file name is kept only if that file exists.
      var a = from x in configurations.Files
              where string.IsNullOrEmpty(x.Filename)
                ? applicationInfos.Any(y => y.DataMemberEquals(x.ApplicationInfo))
                : CalrefenFile.Exists(x.Filename)
              select x;

      Items = new UIObservableCollection<ViewModelBase>(from x in a
                                                        select new PopupMenuItemViewModel
                                                          {
                                                            Header = !string.IsNullOrEmpty(x.Filename) ?
                                                              Path.GetFileName(x.Filename) :
                                                              (x.ApplicationInfo.Information + " " + "Configuration".Localize()),
                                                            Command = new RelayCommand(() => OpenConfiguration(x)),
                                                          });

      return true;
    }

    /// <summary>
    /// Picks file reload or application configuration reload with the same Filename test the filter
    /// uses; the popup is hidden once the prompt call returns, whichever branch ran.
    /// </summary>
    private void OpenConfiguration(RecentConfigurationInfo recentConfigurationInfo)
    {
      if (!string.IsNullOrEmpty(recentConfigurationInfo.Filename))
      {
        Main.PromptProceedWithoutSaving(() => Main.PerformConfigReload(recentConfigurationInfo.Filename));
      }
      else
      {
        Main.PromptProceedWithoutSaving(() => Main.PerformApplicationConfigReload(recentConfigurationInfo.ApplicationInfo));
      }

      IsVisible = false;
    }
  }
}
