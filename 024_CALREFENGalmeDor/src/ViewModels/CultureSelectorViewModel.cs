/*
 * Culture picker popup offering de-DE and en-US; a choice is saved to the user settings and
 * applied through CultureUpdateHelper. A culture given in the configuration info takes precedence
 * over the saved setting and hides the picker.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using CALREFEN.GalmeDor.Properties;
using CALREFEN.UI.Base;
using CALREFEN.UI.LocalizationHelper;
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class CultureSelectorViewModel : PopupViewModelBase
    {
        private CultureInfo _currentCulture;

        public CultureInfo CurrentCulture
        {
            get => _currentCulture;
            set
            {
                // The popup closes on every assignment, even when the same culture is chosen
                // again.
                IsVisible = false;
                if (value == _currentCulture) return;
                // Equals catches equal cultures held in separate instances, so picking the current
                // one again does not save or reapply it.
                if (value != null && value.Equals(_currentCulture)) return;
                _currentCulture = value;
                OnPropertyChanged();
                Settings.Default.Culture = _currentCulture?.Name;
                Settings.Default.Save();
                // A null selection is stored as a null name but applied as en-US.
                CultureUpdateHelper.ChangeTo(_currentCulture ?? CultureInfo.CreateSpecificCulture("en-US"));
            }
        }

        public IEnumerable<CultureInfo> Cultures { get; private set; }

        public ICommand SelectCommand { get; private set; }

        private void Select(object parameter)
        {
            CurrentCulture = parameter as CultureInfo;
        }

        public CultureSelectorViewModel()
        {
            Cultures = new[]
            {
                CultureInfo.CreateSpecificCulture("de-DE"),
                CultureInfo.CreateSpecificCulture("en-US")
            };

            // This runs through the setter, so construction already saves the choice and applies
            // it.
            if (MainViewModel.ConfigurationInfo != null && !String.IsNullOrWhiteSpace(MainViewModel.ConfigurationInfo.CultureInfo))
            {
                CurrentCulture = CultureInfo.CreateSpecificCulture(MainViewModel.ConfigurationInfo.CultureInfo);
            }
            else
            {
                CurrentCulture = CultureInfo.CreateSpecificCulture(Settings.Default.Culture ?? "en-US");
            }
            SelectCommand = new RelayCommand(Select);
            CultureUpdateHelper.RegisterBabelRefreshHotkey();
        }

        public Visibility ShowCultureSelector
        {
            get
            {
                if (MainViewModel.ConfigurationInfo != null)
                {
                    // Hidden rather than Collapsed keeps the picker's space in the layout when the
                    // configuration fixes the culture.
                    return String.IsNullOrWhiteSpace(MainViewModel.ConfigurationInfo.CultureInfo) ? Visibility.Visible : Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }
    }
}
