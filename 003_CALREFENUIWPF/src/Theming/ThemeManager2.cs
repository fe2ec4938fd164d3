/*
 * Keeps the application's themes: global themes built into a themes assembly as XAML resources,
 * and user themes stored as .themex files in a chosen directory. One shared instance is created by
 * Init, or lazily by Instance. It loads the global themes, picks the starting theme from the
 * settings' "Theme" key, and hands both to a ThemeSelectorViewModel. When the selector picks a
 * theme, the callback sets CurrentTheme and saves its key back to the settings. The CurrentTheme
 * change handler keeps a static copy for CreateIndividualTheme and moves Individual child themes
 * from the old theme to the new one; the user-theme methods change files, UserThemes and the
 * selector's items together.
 */
using CALREFEN.Toolkit.Product.Theming;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using CALREFEN.Babel;
using CALREFEN.UI.WPF.ViewModels;
using CALREFEN.UI.WPF.Base;
using CALREFEN.Common.IO;
using CALREFEN.UI.WPF.Localization;
using CALREFEN.Common.UI;
using CALREFEN.UI.WPF.Model;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Extensions;

namespace CALREFEN.UI.WPF.Theming
{
  public class ThemeManager2 : ThemeManager2Base
  {
    /// <summary>
    /// The selector always receives these lists with the global themes first and the user themes
    /// after them; UserThemes is re-sorted by name after each change made here.
    /// </summary>
    public readonly List<Theme3Base> GlobalThemes = new List<Theme3Base>();
    public readonly List<Theme3Base> UserThemes = new List<Theme3Base>();

    /// <summary>
    /// Holds the shared instance: Init replaces it, and Instance creates one with default arguments
    /// when Init was never called.
    /// </summary>
    private static ThemeManager2 _instance;
    /// <summary>
    /// Static copy of the last CurrentTheme set on any instance, so the static
    /// CreateIndividualTheme can parent new themes without an instance.
    /// </summary>
    private static Theme3Base _currentTheme;

    /// <summary>
    /// Stays null until it is passed in or found by GetSelectedThemeFromSettings; while it is null,
    /// theme choices are not saved.
    /// </summary>
    private ApplicationSettingsBase _applicationSettings;
    private string _userThemesDirectory;
    private Assembly _themesAssembly;

    private ThemeManager2(Assembly themesAssembly = null, ApplicationSettingsBase settings = null)
    {
      _themesAssembly = themesAssembly ?? GetEntryAssembly();
      _applicationSettings = settings;

      // Only resource names under themes/ that end in theme.baml count as themes; each .baml name
      // is later turned into the .xaml path the pack URI needs.
      var themes = _themesAssembly.GetResourceNames().Where(x => x.StartsWith("themes/") && x.EndsWith("theme.baml")).ToList();

      if (themes.Count == 0)
      {
        Logger.Warning("ThemeManager", "No global themes found.");
        // Returning here leaves ThemeSelector null, because the selector is only built once global
        // themes exist.
        return;
      }

      var componentName = _themesAssembly?.GetName().Name;
      // A themes assembly named GalmeDor (in any case) always gets the component-qualified URI.
      var useComponentName = !string.IsNullOrEmpty(componentName) && string.Compare(componentName, "GalmeDor", StringComparison.CurrentCultureIgnoreCase) == 0;

      // The default pack URI resolves against the entry assembly only, so with no entry assembly
      // or a themes assembly other than it the component-qualified form is forced.
      if (!useComponentName && !string.IsNullOrEmpty(componentName) && _themesAssembly != Assembly.GetEntryAssembly())
      {
        useComponentName = true;
      }

      foreach (var theme in themes)
      {
        // Strips the "theme.baml" suffix, a trailing '/' and the folder path, so both
        // "themes/dark/theme.baml" and "themes/darktheme.baml" give "dark".
        var _themename = Path.GetFileName(theme.Substring(0, theme.Length - ("theme.baml").Length).TrimEnd('/'));
        var _theme = new Theme2(ThemeType.Global, _themename);
        _theme.LoadFromDictionary(new Uri("pack://application:,,,/" + (useComponentName || _themesAssembly == null ? componentName + ";component/" : "") + theme.Replace(".baml", ".xaml")));
        GlobalThemes.Add(_theme);
      }

      // This must run before the list is built, because loading a saved user theme from the
      // settings adds it to UserThemes.
      var selectedTheme = GetSelectedThemeFromSettings();
      ThemeSelector = new ThemeSelectorViewModel(GlobalThemes.Concat(UserThemes).ToList(), selectedTheme, OnThemeSelectorCurrentThemeChanged);
    }

    /// <summary>
    /// Picks the entry assembly unless it is absent or named waspect (in any case), then falls back
    /// to the main window's assembly, then to the assembly running this code.
    /// </summary>
    private Assembly GetEntryAssembly()
    {
      var result = Assembly.GetEntryAssembly();

      var assemblyName = result?.GetName().Name;
      if (!string.IsNullOrEmpty(assemblyName) && string.Compare(assemblyName, "waspect", StringComparison.CurrentCultureIgnoreCase) == 0)
      {
        result = null;
      }

      return result ?? Application.Current?.MainWindow?.GetType().Assembly ?? Assembly.GetExecutingAssembly();
    }

    public static void Init(Assembly themesAssembly = null, ApplicationSettingsBase settings = null)
    {
      _instance = new ThemeManager2(themesAssembly, settings);
    }

    public static ThemeManager2 Instance
    {
      // This is a lazy fallback with no themes assembly or settings given; calling Init later
      // discards this instance along with its lists and selector.
      get { return _instance ?? (_instance = new ThemeManager2()); }
    }

    public static readonly DependencyProperty ThemeSelectorProperty = DependencyProperty.Register("ThemeSelector", typeof(ThemeSelectorViewModel), typeof(ThemeManager2),
      new PropertyMetadata(null));

    /// <summary>
    /// A new view model replaces this whenever the whole list is reloaded; Add, Delete and Rename
    /// only refresh its Themes items.
    /// </summary>
    public ThemeSelectorViewModel ThemeSelector
    {
      get { return (ThemeSelectorViewModel)GetValue(ThemeSelectorProperty); }
      set { SetValue(ThemeSelectorProperty, value); }
    }

    /// <summary>
    /// Setting this runs OnCurrentThemeChanged, which updates the static copy and moves Individual
    /// child themes across.
    /// </summary>
    public static readonly DependencyProperty CurrentThemeProperty = DependencyProperty.Register("CurrentTheme", typeof(Theme3Base), typeof(ThemeManager2),
      new PropertyMetadata(null, OnCurrentThemeChanged));

    public Theme3Base CurrentTheme
    {
      get { return (Theme3Base)GetValue(CurrentThemeProperty); }
      set { SetValue(CurrentThemeProperty, value); }
    }

    public MessageDialogHostViewModel DialogHost { get; set; }
    public List<ThemeEntry> UserDefinableEntries { get; set; }

    /// <summary>
    /// Creates the directory if needed, then reloads UserThemes from its *.themex files and
    /// rebuilds the selector around the theme chosen in the settings. A bad file only affects that
    /// file; any other failure is logged and shown in a dialog. If the failure comes before the
    /// assignment below, the previous directory is kept.
    /// </summary>
    public void SetUserThemesDirectory(string path)
    {
      try
      {
        if (!Directory.Exists(path))
          Directory.CreateDirectory(path);

        _userThemesDirectory = path;

        UserThemes.Clear();
        foreach (var themex in Directory.EnumerateFiles(_userThemesDirectory, "*.themex"))
        {
          try
          {
            var theme = new Theme2(ThemeType.User, Path.GetFileNameWithoutExtension(themex));
            theme.LoadFromThemeFile(themex, GlobalThemes.ToDictionary(x => x.Key));
            UserThemes.Add(theme);
          }
          catch (Exception x)
          {
            // Not a valid theme file, rename to something that will be filtered when we browse for themes.
            var destFile = themex.Substring(0, themex.Length - (".themex").Length) + "._themex";
            // For example, Night.themex becomes Night._themex; an older Night._themex is deleted
            // first so the move does not collide with it.
            if (CalrefenFile.Exists(destFile))
              CalrefenFile.Delete(destFile);
            CalrefenFile.Move(themex, destFile);

            Logger.Error("ThemeManager", $"Load theme '{path}' failed: {x}");
            DialogHost?.ShowDialog(MessageDialogStyle.Close, "InitialLoadThemeFromFileErrorDialogCaption".Localize(), string.Format("InitialLoadThemeFromFileErrorDialogMessage".Localize(), path, destFile, x),
              new[] { new MessageDialogButtonViewModel("OK".Localize(), true, true) });
          }
        }
        // Sorting happens before the selector is built, so user themes appear in name order after
        // the global ones.
        UserThemes.Sort(UserThemesSort);

        var selectedTheme = GetSelectedThemeFromSettings();
        ThemeSelector = new ThemeSelectorViewModel(GlobalThemes.Concat(UserThemes).ToList(), selectedTheme, OnThemeSelectorCurrentThemeChanged);
      }
      catch (Exception x)
      {
        Logger.Error("ThemeManager", $"SetUserThemesDirectory '{path}' failed: {x}");
        DialogHost?.ShowDialog(MessageDialogStyle.Close, "SetUserThemesDirectoryErrorDialogCaption".Localize(), string.Format("SetUserThemesDirectoryErrorDialogMessage".Localize(), path, x),
          new[] { new MessageDialogButtonViewModel("OK".Localize(), true, true) });
      }
    }

    /// <summary>
    /// Builds an in-memory user theme from UserDefinableEntries; nothing is written to disk until
    /// SaveUserTheme. Both CurrentTheme and UserDefinableEntries must be set. The parent is
    /// CurrentTheme when it is global, and otherwise CurrentTheme's parent. When CurrentTheme is a
    /// user theme, its values are copied for matching keys, so the new theme starts as a copy of
    /// it.
    /// </summary>
    public Theme3Base AddUserTheme(string name)
    {
      var parent = CurrentTheme.Type == ThemeType.Global ? CurrentTheme : CurrentTheme.Parent;

      var newTheme = new Theme2(ThemeType.User, name, parent);
      foreach (var userDefinedEntry in UserDefinableEntries)
      {
        var newEntry = userDefinedEntry.Clone();

        if (CurrentTheme.Type == ThemeType.User)
        {
          var currentThemeEntry = CurrentTheme[newEntry.Key];
          if (currentThemeEntry != null)
            newEntry.Value = currentThemeEntry.Value;
        }

        newTheme.AddEntry(newEntry);
      }

      UserThemes.Add(newTheme);
      UserThemes.Sort(UserThemesSort);

      // This refreshes the existing selector's items instead of creating a new view model.
      ThemeSelector.Themes.Update(GlobalThemes.Concat(UserThemes).ToList(), PopupListSortOrder.Natural);

      return newTheme;
    }

    /// <summary>
    /// Deletes the file if it exists, removes the theme from UserThemes, and moves the selector to
    /// the theme's parent before refreshing the items.
    /// </summary>
    public void DeleteUserTheme(Theme3Base theme)
    {
      try
      {
        var destFile = Path.Combine(_userThemesDirectory, $"{theme.Name}.themex");
        if (CalrefenFile.Exists(destFile))
          CalrefenFile.Delete(destFile);

        UserThemes.Remove(theme);
      // Selects the item whose model is the deleted theme's parent; when none matches,
      // FirstOrDefault gives null.
      ThemeSelector.Themes.SelectedItem = ThemeSelector.Themes.Items.FirstOrDefault(x => x.Model == theme.Parent);

        ThemeSelector.Themes.Update(GlobalThemes.Concat(UserThemes).ToList(), PopupListSortOrder.Natural);
      }
      catch (Exception x)
      {
        Logger.Error("ThemeManager", $"Deleting usertheme '{theme.Key}' failed: {x}");
        DialogHost?.ShowDialog(MessageDialogStyle.Close, "DeleteUserThemeErrorDialogCaption".Localize(), string.Format("DeleteUserThemeErrorDialogMessage".Localize(), theme.Key, x),
          new[] { new MessageDialogButtonViewModel("OK".Localize(), true, true) });
      }
    }

    /// <summary>
    /// Writes to &lt;directory&gt;/&lt;Name&gt;.themex, so a theme named Night is saved as
    /// Night.themex; SetUserThemesDirectory must have run first to set the directory.
    /// </summary>
    public void SaveUserTheme(Theme3Base theme)
    {
      try
      {
        var destFile = Path.Combine(_userThemesDirectory, $"{theme.Name}.themex");
        theme.SaveAsThemeFile(destFile);
      }
      catch (Exception x)
      {
        Logger.Error("ThemeManager", $"Saving usertheme '{theme.Key}' failed: {x}");
        DialogHost?.ShowDialog(MessageDialogStyle.Close, "SaveUserThemeErrorDialogCaption".Localize(), string.Format("SaveUserThemeErrorDialogMessage".Localize(), theme.Key, x),
          new[] { new MessageDialogButtonViewModel("OK".Localize(), true, true) });
      }
    }

    public void RenameUserTheme(Theme3Base theme, string name)
    {
      try
      {
        var destFile = Path.Combine(_userThemesDirectory, $"{theme.Name}.themex");
        var newDestFile = Path.Combine(_userThemesDirectory, $"{name}.themex");
        // The file is moved before the name changes, so if the move throws, the theme keeps its
        // old name and the catch block reports the error.
        CalrefenFile.Move(destFile, newDestFile);

        theme.Name = name;
        UserThemes.Sort(UserThemesSort);

        ThemeSelector.Themes.Update(GlobalThemes.Concat(UserThemes).ToList(), PopupListSortOrder.Natural);
      }
      catch (Exception x)
      {
        Logger.Error("ThemeManager", $"Renaming usertheme '{theme.Key}' failed: {x}");
        DialogHost?.ShowDialog(MessageDialogStyle.Close, "RenameUserThemeErrorDialogCaption".Localize(), string.Format("RenameUserThemeErrorDialogMessage".Localize(), theme.Key, x),
          new[] { new MessageDialogButtonViewModel("OK".Localize(), true, true) });
      }
    }

    /// <summary>
    /// The parent is the static _currentTheme, meaning whichever theme is current at the time of
    /// the call; it is null if CurrentTheme was never set.
    /// </summary>
    public static Theme3Base CreateIndividualTheme(string name, IEnumerable<ThemeEntry> entries = null)
    {
      var individualTheme = new Theme2(ThemeType.Individual, name, _currentTheme);
      if (entries != null)
        individualTheme.AddEntries(entries);

      return individualTheme;
    }

    private static void OnCurrentThemeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var oldTheme = e.OldValue as Theme3Base;
      var newTheme = e.NewValue as Theme3Base;

      _currentTheme = newTheme;

      // On the first assignment there is no old theme, so nothing needs moving.
      if (oldTheme == null)
        return;

      // The children are copied to a list first because RemoveChild changes Children during the
      // loop. If the new theme is null, the individual themes are removed and attached nowhere.
      var individualThemes = oldTheme.Children.Where(x => x.Type == ThemeType.Individual).ToList();
      foreach (var individualTheme in individualThemes)
      {
        oldTheme.RemoveChild(individualTheme);
        newTheme?.AddChild(individualTheme);
      }
    }

    private Theme3Base GetSelectedThemeFromSettings()
    {
      var assembly = _themesAssembly;

      // First choice ... the default theme (or the first theme found).
      var result = GlobalThemes.FirstOrDefault(x => x.Name == "default") ?? GlobalThemes.First();

      if (_applicationSettings == null)
      {
        // Without given settings, this looks in the themes assembly for a class named Settings
        // deriving directly from ApplicationSettingsBase and reads its static Default property.
        // The result is kept, so later theme choices are saved there too.
        var type = assembly.GetTypes().FirstOrDefault(x => x.Name == "Settings" && x.BaseType == typeof(ApplicationSettingsBase));
        if (type != null)
          _applicationSettings = (ApplicationSettingsBase)type.GetProperty("Default").GetValue(null, null);
        else
        {
          Logger.Warning("ThemeManager", "No Settings class found ... cannot read or write selected theme.");
          return result;
        }
      }

      // Keys start with the theme type's name: a key beginning with Global is looked up in
      // GlobalThemes, one beginning with User in UserThemes. A missing key, a key of any other
      // form, or a key with no match leaves the default.
      var selectedThemeKey = (string)_applicationSettings["Theme"];
      if (selectedThemeKey != null)
      {
        // Global Theme
        if (selectedThemeKey.StartsWith(ThemeType.Global.ToString()))
          result = GlobalThemes.FirstOrDefault(x => x.Key == selectedThemeKey) ?? result;

        // User Theme
        else if (selectedThemeKey.StartsWith(ThemeType.User.ToString()))
        {
          var selectedTheme = UserThemes.FirstOrDefault(x => x.Key == selectedThemeKey);
          if (selectedTheme == null)
          {
            try
            {
              // A user theme not yet listed is loaded from the location held in its key and added
              // to UserThemes; if loading fails, the error is shown and the default stays.
              var location = Theme2.GetNameOrLocationFromKey(selectedThemeKey);
              selectedTheme = new Theme2(ThemeType.User, Path.GetFileNameWithoutExtension(location));
              selectedTheme.LoadFromThemeFile(location, GlobalThemes.ToDictionary(x => x.Key));

              UserThemes.Add(selectedTheme);
              result = selectedTheme;
            }
            catch (Exception x)
            {
              Logger.Error("ThemeManager", $"Loading usertheme '{selectedThemeKey}' failed: {x}");
              DialogHost?.ShowDialog(MessageDialogStyle.Close, "LoadUserThemeErrorDialogCaption".Localize(), string.Format("LoadUserThemeErrorDialogMessage".Localize(), selectedThemeKey, x),
                new[] { new MessageDialogButtonViewModel("OK".Localize(), true, true) });
            }
          }
          else
            result = selectedTheme;
        }
      }

      return result;
    }

    /// <summary>
    /// Ignores a null selection. Otherwise it sets CurrentTheme and stores its Key under the
    /// "Theme" setting, saving at once so the choice is kept for the next start.
    /// </summary>
    private void OnThemeSelectorCurrentThemeChanged(Theme3Base theme)
    {
      if (theme == null)
      {
        return;
      }

      CurrentTheme = theme;

      if (_applicationSettings != null)
      {
        _applicationSettings["Theme"] = CurrentTheme.Key;
        _applicationSettings.Save();
      }
    }

    /// <summary>
    /// Orders user themes by Name using the invariant culture, so the order does not depend on the
    /// user's culture.
    /// </summary>
    private static int UserThemesSort(Theme3Base x, Theme3Base y)
    {
      return string.Compare(x.Name, y.Name, StringComparison.InvariantCulture);
    }
  }
}
