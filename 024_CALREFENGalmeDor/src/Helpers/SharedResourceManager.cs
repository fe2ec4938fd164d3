/*
 * Loads a fixed set of XAML resource dictionaries once, in the static constructor, and hands the
 * same list to every caller. The files come from this assembly's Themes folder and from a UI
 * library assembly, and Application.LoadComponent loads each one.
 */
namespace CALREFEN.GalmeDor.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Windows;

    public static class SharedResourceManager
    {
        private static List<ResourceDictionary> _sharedDictionaries;

        /// <summary>
        /// If any load or cast fails here, for example because a file is missing or its root is not
        /// a ResourceDictionary, the failure surfaces as TypeInitializationException on every later
        /// use of this class.
        /// </summary>
        static SharedResourceManager()
        {
            _sharedDictionaries = new List<ResourceDictionary>();

            // The list keeps this load order, so the application and default theme dictionaries
            // come last.
            _sharedDictionaries.Add((ResourceDictionary)Application.LoadComponent(new Uri("/GalmeDor;component/Themes/System.Windows.xaml", UriKind.Relative)));
            _sharedDictionaries.Add((ResourceDictionary)Application.LoadComponent(new Uri("/GalmeDor;component/Themes/Telerik.Windows.Controls.xaml", UriKind.Relative)));
            _sharedDictionaries.Add((ResourceDictionary)Application.LoadComponent(new Uri("/GalmeDor;component/Themes/Telerik.Windows.Controls.Data.xaml", UriKind.Relative)));
            _sharedDictionaries.Add((ResourceDictionary)Application.LoadComponent(new Uri("/GalmeDor;component/Themes/Telerik.Windows.Controls.Input.xaml", UriKind.Relative)));
            _sharedDictionaries.Add((ResourceDictionary)Application.LoadComponent(new Uri("/GalmeDor;component/Themes/Telerik.Windows.Controls.Navigation.xaml", UriKind.Relative)));
            _sharedDictionaries.Add((ResourceDictionary)Application.LoadComponent(new Uri("/GalmeDor;component/Themes/Application.xaml", UriKind.Relative)));
            _sharedDictionaries.Add((ResourceDictionary)Application.LoadComponent(new Uri("/CALREFEN.UI.WPF;component/Themes/DefaultTheme.xaml", UriKind.Relative)));
        }

        /// <summary>
        /// Returns the shared list itself rather than a copy, so a change made by one caller is
        /// seen by all.
        /// </summary>
        public static List<ResourceDictionary> SharedDictionaries
        {
            get { return _sharedDictionaries; }
        }
    }
}
