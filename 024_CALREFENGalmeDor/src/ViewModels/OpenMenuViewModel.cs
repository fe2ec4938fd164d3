/*
 * Builds the "Open" popup menu: a "File..." entry, a "Reload" entry when Main's reload command can
 * run, and one entry per application with an assigned configuration. Three wrapper commands
 * forward to Main's matching commands and close the popup. CanExecuteChanged from Main's commands
 * arrives through weak event subscriptions, and ReceiveWeakEvent maps it to the matching wrapper.
 */
namespace CALREFEN.GalmeDor.ViewModels
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows;
  using System.Windows.Input;
  using CALREFEN.Babel;
  using CALREFEN.Composables;
  using CALREFEN.GalmeDor.Base;
  using CALREFEN.Toolkit.Storage;
  using CALREFEN.UI.Base;

  public class OpenMenuViewModel : PopupMenuViewModel, IWeakEventListener
  {
    public MainViewModel Main
    {
      get;
      private set;
    }

    public ICommand OpenCommonConfigurationCommand
    {
      get;
      private set;
    }

    public ICommand OpenConfigurationCommand
    {
      get;
      private set;
    }

    public ICommand ReloadConfigurationCommand
    {
      get;
      private set;
    }

    public OpenMenuViewModel(MainViewModel main)
    {
      Main = main;
      // Each wrapper runs the main command and closes the popup; CanExecute is delegated unchanged.
      OpenCommonConfigurationCommand = new RelayCommand(ExecuteOpenCommonConfiguration, p => Main.OpenCommonConfigurationCommand.CanExecute(p));
      OpenConfigurationCommand = new RelayCommand(ExecuteOpenConfiguration, p => Main.OpenConfigurationCommand.CanExecute(p));
      ReloadConfigurationCommand = new RelayCommand(ExecuteReloadConfiguration, p => Main.ReloadConfigurationCommand.CanExecute(p));

      // Each subscription passes Main's command as the sender, which ReceiveWeakEvent uses to pick
      // the matching wrapper.
      CanExecuteChangedEventManager.AddHandler(Main.OpenCommonConfigurationCommand, (s, e) => ReceiveWeakEvent(typeof(CanExecuteChangedEventManager), s, e));
      CanExecuteChangedEventManager.AddHandler(Main.OpenConfigurationCommand, (s, e) => ReceiveWeakEvent(typeof(CanExecuteChangedEventManager), s, e));
      CanExecuteChangedEventManager.AddHandler(Main.ReloadConfigurationCommand, (s, e) => ReceiveWeakEvent(typeof(CanExecuteChangedEventManager), s, e));
    }

    protected override bool OnOpen()
    {
      // Deferred query; a.Any() and the AddRange each enumerate it, so the filtering and ordering
      // run twice.
      var a = from x in Main.GetApplicationInfos(Main.OmcSmcBrandingInfo.OpenActionFilterMode)
              where x.IsConfigurationAssigned
              orderby x.DisplayName
              select x;

      // "File..." is always first; "Reload" is added only if CanExecute is true at the moment of
      // opening, so a later change shows at the next open.
      Items = new UIObservableCollection<ViewModelBase>(
        new ViewModelBase[]
          {
            new PopupMenuItemViewModel
              {
                Header = "File...".Localize(),
                Emphasize = true,
                Command = OpenConfigurationCommand,
              }
          });

      //
      // Check if the 'Reload' command is enabled in the view model..
      //
      if (ReloadConfigurationCommand.CanExecute(null))
      {
        //
        // Add reload..
        //
        Items.Add(new PopupMenuItemViewModel
          {
            Header = "Reload".Localize(),
            Emphasize = true,
            Command = ReloadConfigurationCommand,
          });
      }

      if (a.Any())
      {
        Items.Add(new PopupMenuSeparatorViewModel());
        Items.Add(new PopupMenuCategoryItemViewModel
          {
            Header = "Application Configuration".Localize(),
          });

        // Each item's CanExecute re-reads IsConfigurationAssigned whenever it is evaluated, so it
        // reports false if the assignment is removed after the menu was built.
        Items.AddRange(from x in a
                       select new PopupMenuItemViewModel
                         {
                           // For example, Information "Alpha" gives the header "Alpha
                           // Configuration", with the second word localized.
                           Header = x.Information + " " + "Configuration".Localize(),
                           Command = new RelayCommand(() =>
                             {
                               Main.OpenConfiguration(x);
                               IsVisible = false;
                             }, () => x.IsConfigurationAssigned),
                         });
      }

      return true;
    }

    public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
    {
      // The sender is compared by reference with each of Main's three commands; any other sender
      // is ignored and true is still returned.
      if (sender == Main.OpenCommonConfigurationCommand)
        UpdateCommands(OpenCommonConfigurationCommand);
      else if (sender == Main.OpenConfigurationCommand)
        UpdateCommands(OpenConfigurationCommand);
      else if (sender == Main.ReloadConfigurationCommand)
        UpdateCommands(ReloadConfigurationCommand);

      return true;
    }

    private void ExecuteOpenCommonConfiguration(object p)
    {
      Main.OpenCommonConfigurationCommand.Execute(p);
      IsVisible = false;
    }

    private void ExecuteOpenConfiguration(object p)
    {
      Main.OpenConfigurationCommand.Execute(p);
      IsVisible = false;
    }

    private void ExecuteReloadConfiguration(object p)
    {
      Main.ReloadConfigurationCommand.Execute(p);
      IsVisible = false;
    }
  }
}
