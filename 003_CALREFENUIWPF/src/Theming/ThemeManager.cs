/*
 * Keeps the application's single current Theme and switches themes by loading the new one before
 * unloading the old. It then reports the change and passes the new name to an optional callback.
 * Static lookups for colors, doubles and enum values read from three caches. These are cleared on
 * each switch and rebuilt from the current theme's dictionary on the next lookup. OnAppStartup
 * picks the starting theme by the name that GetCurrentThemeNameFunc returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using CALREFEN.Common.Extensions;
using CALREFEN.Platform.Windows.Application;

namespace CALREFEN.UI.WPF.Theming
{
    public class ThemeManager : INotifyPropertyChanged
    {
        #region Fields

        private static ThemeManager _instance;
        private Theme _theme;

        // To avoid re-enumerating all theme dictionaries on each lookup, maintain per-theme caches of resource values.
        private static Dictionary<string, Color> _currentThemeColorCache;
        private static Dictionary<string, double> _currentThemeDoubleCache;
        private static Dictionary<string, object> _currentThemeEnumCache;

        #endregion

        #region Properties

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public static ThemeManager Instance => _instance ?? (_instance = new ThemeManager());

        public Theme DefaultTheme { get; set; }

        public Theme[] AdditionalBuiltInThemes { get; set; }

        public string CustomThemesPath { get; set; }

        public Theme CurrentTheme
        {
            get => _theme;
            set
            {
                if (value == _theme) return;
                var oldTheme = _theme;
                _theme = value;
                _theme.Load();
                // Loading first and unloading second means the application resources hold one
                // theme's keys or the other's at every moment of the switch.
                oldTheme?.Unload();

                _currentThemeColorCache = null;
                _currentThemeDoubleCache = null;
                _currentThemeEnumCache = null;

                OnPropertyChanged("CurrentTheme");
                if (SetCurrentThemeNameAction != null) SetCurrentThemeNameAction(_theme.Name);
            }
        }

        public Func<string> GetCurrentThemeNameFunc { get; set; }

        public Action<string> SetCurrentThemeNameAction { get; set; }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Methods

        void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public void OnAppStartup(object sender, EventArgs e)
        {
            // GetCurrentThemeNameFunc must be set before startup; an unknown or null name falls
            // back to DefaultTheme.
            CurrentTheme = GetThemeForName(GetCurrentThemeNameFunc());
        }

        public IEnumerable<Theme> EnumerateThemes()
        {
            // The default theme comes first, then the additional themes in array order; a null
            // array yields only the default.
            yield return DefaultTheme;
            if (AdditionalBuiltInThemes != null)
                foreach (var theme in AdditionalBuiltInThemes)
                    yield return theme;
        }

        Theme GetThemeForName(string name)
        {
            return EnumerateThemes().FirstOrDefault(x => x.Name == name) ?? DefaultTheme;
        }

        public static Color GetColor(string key) => Instance.CurrentTheme == null ? new Color() : GetResourceValue(key, () => _currentThemeColorCache);

        public static double GetDouble(string key) => Instance.CurrentTheme == null ? 0.0 : GetResourceValue(key, () => _currentThemeDoubleCache);

        /// <summary>
        /// The enum cache holds values of any enum type, so a stored value of an enum type other
        /// than T gives default(T), as does a missing key.
        /// </summary>
        public static T GetEnum<T>(string key) => Instance.CurrentTheme == null ? default(T) : GetResourceValue(key, () => _currentThemeEnumCache) is T value ? value : default(T);

        static T GetResourceValue<T>(string key, Func<Dictionary<string, T>> getCache)
        {
            EnsureCaches();
            return getCache().TryGetValue(key, out var result) ? result : default(T);
        }

        static void EnsureCaches()
        {
            // All three caches are created together, so the color cache alone shows whether they
            // are built.
            if (_currentThemeColorCache != null) return;
            _currentThemeColorCache = new Dictionary<string, Color>();
            _currentThemeDoubleCache = new Dictionary<string, double>();
            _currentThemeEnumCache = new Dictionary<string, object>();
            // Each entry goes into at most one cache, chosen by its runtime type; the first value
            // seen for a key is kept, and later ones with the same key are skipped.
            foreach (var entry in Instance.CurrentTheme.Dictionary.EnumerateInDescendingPriority())
                if (entry.Value is Color && !_currentThemeColorCache.ContainsKey(entry.Key.ToString()))
                    _currentThemeColorCache.Add(entry.Key.ToString(), (Color)entry.Value);
                else if (entry.Value is double && !_currentThemeDoubleCache.ContainsKey(entry.Key.ToString()))
                    _currentThemeDoubleCache.Add(entry.Key.ToString(), (double)entry.Value);
                else if (entry.Value != null && entry.Value.GetType().IsEnum && !_currentThemeEnumCache.ContainsKey(entry.Key.ToString()))
                    _currentThemeEnumCache.Add(entry.Key.ToString(), entry.Value);
        }

        #endregion
    }
}
