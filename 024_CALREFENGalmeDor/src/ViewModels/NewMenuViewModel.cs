/*
 * Builds the "New" popup menu afresh each time it opens. The menu holds an optional
 * new-configuration entry, then one entry per action and object type when not in SMC mode, then
 * grouped system configuration templates for each application. Each application's templates come
 * from license-gated subdirectory mappings in the branding info, or else from its default
 * templates. Main's CanExecuteChanged reaches ReceiveWeakEvent so the wrapper command can be
 * refreshed.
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
  using CALREFEN.Toolkit;
  using CALREFEN.Toolkit.Services;
  using CALREFEN.Toolkit.SystemConfigurations;
  using CALREFEN.Toolkit.Storage;
  using CALREFEN.UI.Base;

  public class NewMenuViewModel : PopupMenuViewModel, IWeakEventListener
  {
    public MainViewModel Main
    {
      get;
      private set;
    }

    public ICommand NewConfigurationCommand
    {
      get;
      private set;
    }

    public NewMenuViewModel(MainViewModel main)
    {
      Main = main;
      // Runs Main's command with the item's parameter, then hides the popup; CanExecute defers to
      // Main's command.
      NewConfigurationCommand = new RelayCommand(p =>
        {
          Main.NewConfigurationCommand.Execute(p);
          IsVisible = false;
        }, p => Main.NewConfigurationCommand.CanExecute(p));

      // Uses the WPF weak event manager and forwards each event to ReceiveWeakEvent with Main's
      // command as the sender.
      CanExecuteChangedEventManager.AddHandler(Main.NewConfigurationCommand, (s, e) => ReceiveWeakEvent(typeof(CanExecuteChangedEventManager), s, e));
    }

    protected override bool OnOpen()
    {
      // Below, every application returned for the New filter mode is paired with an empty template
      // list, which the loop fills.
      var manager = Main.ApplicationManager;

      //
      // Get application names..
      //
      var a =
        Main
        .GetApplicationInfos(Main.OmcSmcBrandingInfo.NewActionFilterMode)
        .ToList()
        .Select(x => new
          {
            Info = x,
            Templates = new List<SystemConfigurationTemplateInfo>(),
          })
        .ToList();

      //
      // For each application..
      //
      foreach (var application in a)
      {
        var info = application.Info;
        var assigned = false;

        // Mappings are consulted only in Filter mode with a non-null mapping list; otherwise, or
        // when no mapping matches, the default templates (null subdirectory) are added.
        if ((Main.OmcSmcBrandingInfo.NewActionFilterMode == OmcSmcBrandingInfo.FilterMode.Filter)
          && (Main.OmcSmcBrandingInfo.NewActionFeaturesToTemplatesSubdirectoryMappings != null))
        {
          try
          {
            var licenseManager = new GalmeDorLicenseManager(info.Name);

            foreach (var t in Main.OmcSmcBrandingInfo.NewActionFeaturesToTemplatesSubdirectoryMappings)
            {
              // Each Item1 entry is split on '|' with empty pieces dropped, and every entry must
              // pass IsLicensed; e.g. {"A|B", "C"} needs IsLicensed(["A","B"]) and
              // IsLicensed(["C"]). Every matching mapping adds its Item2 subdirectory's templates.
              if (t.Item1.All(x => licenseManager.IsLicensed(x.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))))
              {
                application.Templates.AddRange(manager.GetSystemConfigurationTemplates(info, t.Item2));
                assigned = true;
              }
            }
          }
          catch
          {
            // An exception falls back to the default templates; templates already added from
            // earlier mappings stay in the list.
            assigned = false;
          }
        }

        if (!assigned)
        {
          //
          // Get application specific templates..
          //
          application.Templates.AddRange(manager.GetSystemConfigurationTemplates(info, null));
        }
      }

      // Keeps only applications that have templates, sorted by display name; this deferred query
      // is enumerated by both g.Any() and the AddRange below.
      var g =
        from x in a
        where x.Templates.Any()
        orderby x.Info.DisplayName
        select x;

      Items = new UIObservableCollection<ViewModelBase>();

      if (Main.OmcSmcBrandingInfo.DisplayNewConfiguration)
      {
        Items.Add(new PopupMenuItemViewModel
          {
            Header = Main.IsSmc ? "New Configuration".Localize() : "Equipment".Localize(),
            Emphasize = true,
            Command = NewConfigurationCommand,
            CommandParameter = new NewMenuPopupItem(ComposableKind.Configuration, "General"),
          });
      }

      if (!Main.IsSmc)
      {
        Items.AddRange(
          from act in manager.TypeProvider.GetTypes(ComposableKind.Action)
          select new PopupMenuItemViewModel
            {
              Header = act.Name.Localize(),
              Emphasize = true,
              Command = NewConfigurationCommand,
              CommandParameter = new NewMenuPopupItem(ComposableKind.Action, act.Name),
            });

        Items.AddRange(
          from act in manager.TypeProvider.GetTypes(ComposableKind.Object)
          select new PopupMenuItemViewModel
            {
              Header = act.Name.Localize(),
              Emphasize = true,
              Command = NewConfigurationCommand,
              CommandParameter = new NewMenuPopupItem(ComposableKind.Object, act.Name),
            });
      }

      if (g.Any())
      {
        Items.Add(new PopupMenuSeparatorViewModel());

        // Each application yields a category header ("<Information> Template") followed by one
        // item per template; each command captures its own application and template, creates the
        // configuration through Main and hides the popup.
        Items.AddRange(g.SelectMany(x =>
          new ViewModelBase[]
              {
                new PopupMenuCategoryItemViewModel
                {
                  Header = x.Info.Information + " " + "Template".Localize(),
                }
              }.Concat(
              from y in x.Templates
              select new PopupMenuItemViewModel
                {
                  Header = y.DisplayName,
                  Command = new RelayCommand(() =>
                    {
                      Main.NewConfiguration(x.Info, y);
                      IsVisible = false;
                    }),
                })));
      }

      return true;
    }

    /// <summary>
    /// Only events from Main's NewConfigurationCommand are acted on; true is returned for every
    /// sender.
    /// </summary>
    public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
    {
      if (sender == Main.NewConfigurationCommand)
        UpdateCommands(NewConfigurationCommand);

      return true;
    }
  }
}
