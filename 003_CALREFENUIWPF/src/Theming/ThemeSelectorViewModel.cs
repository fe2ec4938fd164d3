/*
 * Drives a popup that lists themes, tracks the selected one and offers add, delete, edit, rename
 * and availability-toggle commands. A selection change in the Themes list updates CurrentTheme,
 * calls the optional selection callback, refreshes command state and notifies weakly held
 * listeners. Adding, deleting and renaming go through the ThemeManager2 singleton and its
 * DialogHost. While a ThemeEditor2ViewModel is open, the popup is disabled and only that one
 * editor is kept. The editor's close callback clears it, and its property changes are passed on to
 * the listeners by name.
 */
using CALREFEN.Babel;
using CALREFEN.Toolkit.Product.Theming;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.ViewModels;
using CALREFEN.Common.Extensions;
using CALREFEN.UI.WPF.Theming;
using CALREFEN.UI.WPF.ThemeEditor.View;
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.UI.WPF.Dialogs;

namespace CALREFEN.UI.WPF.Theming
{
    public class ThemeSelectorViewModel : PopupViewModelBase
    {
        private bool _isAvailable = true;
        private Theme3Base _currentTheme;
        private ThemeEditor2ViewModel _openEditor;
        /// <summary>
        /// Listeners are held weakly, and dead entries are pruned whenever the list is enumerated;
        /// all access locks on the list itself.
        /// </summary>
        private readonly List<WeakReference<IThemeSelectorWeakChangeListener>> _changeListeners = new List<WeakReference<IThemeSelectorWeakChangeListener>>();
        /// <summary>
        /// Optional; when present it receives each new selection, including null.
        /// </summary>
        private readonly Action<Theme3Base> _setSelectedTheme;


        public PopupListViewModel<Theme3Base> Themes { get; }

        public Theme3Base CurrentTheme
        {
            get => _currentTheme;
            set
            {
                if (value == _currentTheme) return;
                _currentTheme = value;
                OnPropertyChanged(nameof(CurrentTheme));
            }
        }

        public bool IsAvailable
        {
            get => _isAvailable;
            set
            {
                if (value == _isAvailable) return;
                _isAvailable = value;
                OnPropertyChanged(nameof(IsAvailable));
            }
        }

        public ThemeEditor2ViewModel OpenEditor
        {
            get => _openEditor;
            private set
            {
                if (value == _openEditor) return;
                _openEditor = value;
                OnPropertyChanged(nameof(OpenEditor));
                // Disables the popup while an editor is open and re-enables it once OpenEditor is
                // cleared; UpdateCommands refreshes CanAdd, which checks OpenEditor.
                IsEnabled = _openEditor == null;
                UpdateCommands();
            }
        }

        public ThemeSelectorViewModel(List<Theme3Base> model, Theme3Base selectedTheme, Action<Theme3Base> setSelectedTheme = null)
        {
            _setSelectedTheme = setSelectedTheme;
            Themes = new PopupListViewModel<Theme3Base>(model, OnThemesUpdateItem, PopupListSortOrder.Natural);
            Themes.SelectedItemChanged += OnThemesSelectedItemChanged;
            Themes.ItemLeftDoubleClicked += OnThemesItemLeftDoubleClicked;
            // Falls back to the first item when selectedTheme is not listed; First throws if the
            // model list is empty. The handlers are subscribed first, so any event raised by this
            // assignment reaches them.
            Themes.SelectedItem = Themes.Items.FirstOrDefault(x => x.Model == selectedTheme) ??
                                  Themes.Items.First();

            // Delete, Edit and Rename share CanEdit, so they are enabled only for a selected user
            // theme when a dialog host exists.
            AddCommand = new RelayCommand(Add, CanAdd);
            DeleteCommand = new RelayCommand(Delete, CanEdit);
            EditCommand = new RelayCommand(Edit, CanEdit);
            RenameCommand = new RelayCommand(Rename, CanEdit);
            ToggleIsAvailableCommand = new RelayCommand(ToggleIsAvailable);
        }

        private static void OnThemesUpdateItem(PopupListItemViewModel<Theme3Base> item)
        {
            // Built-in themes get a localized header keyed by name plus "_ThemeName" (a theme
            // named "Dark" uses "Dark_ThemeName"); user themes show their name unchanged.
            item.Header = item.Model.Type == ThemeType.BuiltIn
                            ? (LazyLocalizationString)new LocalizableText(item.Model.Name + "_ThemeName")
                            : new LazyLocalizationString(item.Model.Name);
        }

        private void OnThemesSelectedItemChanged(object sender, EventArgs e)
        {
            CurrentTheme = Themes.SelectedItem?.Model;

            _setSelectedTheme?.Invoke(CurrentTheme);

            UpdateCommands();
            // The iterator keeps the list lock for the whole enumeration, including while each
            // listener's callback runs.
            GetAliveChangeListeners().ForEach(x => x.OnThemeChanged());
        }

        private void NotifyCurrentThemePropertyModified(System.ComponentModel.PropertyChangedEventArgs e)
        {
            GetAliveChangeListeners().ForEach(x => x.OnCurrentThemePropertyChanged(e.PropertyName));
        }

        private void OnThemesItemLeftDoubleClicked(object sender, PopupListItemEventArgs<Theme3Base> e)
        {
            // Re-sends the selection notification so the callback and listeners run even when the
            // clicked item was already selected.
            OnThemesSelectedItemChanged(null, null);
            Close();
        }

        public void AddWeakChangeListener(IThemeSelectorWeakChangeListener listener)
        {
            lock (_changeListeners)
            {
                // The duplicate check compares by reference among live listeners; the nested lock
                // inside GetAliveChangeListeners is taken on the same thread, which Monitor
                // allows.
                if (!GetAliveChangeListeners().Any(x => x == listener))
                {
                    _changeListeners.Add(new WeakReference<IThemeSelectorWeakChangeListener>(listener));
                }
            }
        }

        public void RemoveWeakChangeListener(IThemeSelectorWeakChangeListener listener)
        {
            lock (_changeListeners)
            {
                // Removes only the first live match and returns; dead entries passed over are left
                // for the next enumeration to prune.
                for (int c = 0; c < _changeListeners.Count; c++)
                {
                    if (_changeListeners[c].TryGetTarget(out var target))
                    {
                        if (target == listener)
                        {
                            _changeListeners.RemoveAt(c);
                            return;
                        }
                    }
                }
            }
        }
        private IEnumerable<IThemeSelectorWeakChangeListener> GetAliveChangeListeners()
        {
            lock (_changeListeners)
            {
                int c = 0;
                // c advances only past a live entry, because removing a dead one shifts the next
                // entry into index c. For [live, dead, live], it yields index 0, removes index 1,
                // then yields the entry now at index 1.
                while (c < _changeListeners.Count)
                {
                    if (_changeListeners[c].TryGetTarget(out var target))
                    {
                        yield return target;
                        c++;
                    }
                    else
                    {
                        _changeListeners.RemoveAt(c);
                    }
                }
            }
        }
        public RelayCommand AddCommand { get; }
        private void Add()
        {
            // AddInternal receives the chosen name; the names of all listed themes are handed to
            // the dialog as well.
            ThemeManager2.Instance.DialogHost.ShowAddNewNameInputDialog(MessageDialogCommonSymbol.New,
                "Add Theme".Localize(), "Please enter a name for the new theme".Localize(),
                AddInternal, "Theme".Localize(), Themes.Items.Select(x => x.Model.Name));
        }
        private void AddInternal(string name)
        {
            // The previous current theme is captured first, so cancelling the editor can reselect
            // it and delete the new theme.
            var oldTheme = ThemeManager2.Instance.CurrentTheme;
            var newTheme = ThemeManager2.Instance.AddUserTheme(name);
            Themes.SelectedItem = Themes.Items.FirstOrDefault(x => x.Model == newTheme);
            Close();

            // The arguments are the cancel callback, a close callback that clears OpenEditor and
            // re-enables the popup, and the relay for theme property changes.
            OpenEditor = new ThemeEditor2ViewModel(() => OnCancelAdd(newTheme, oldTheme), () =>
            {
                OpenEditor = null;
            }, NotifyCurrentThemePropertyModified);
        }

        private void OnCancelAdd(Theme3Base newTheme, Theme3Base currentTheme)
        {
            Themes.SelectedItem = Themes.Items.FirstOrDefault(x => x.Model == currentTheme);
            ThemeManager2.Instance.DeleteUserTheme(newTheme);
        }

        /// <summary>
        /// Adding stops at 100 listed themes and while an editor is open.
        /// </summary>
        private bool CanAdd() => ThemeManager2.Instance.DialogHost != null && Themes.Items.Count < 100 && OpenEditor == null;

        public RelayCommand DeleteCommand { get; }
        public void Delete()
        {
            // CanEdit limits the command to user themes; a direct call to this public method skips
            // that check.
            ThemeManager2.Instance.DeleteUserTheme(CurrentTheme);
        }


        public RelayCommand EditCommand { get; }
        private void Edit()
        {
            Close();
            // An existing editor is brought forward instead of opening a second one; a new editor
            // gets no cancel callback because there is no added theme to undo.
            if (OpenEditor != null)
            {
                OpenEditor.ActivateWindow();
                return;
            }
            OpenEditor = new ThemeEditor2ViewModel(null, () =>
            {
                OpenEditor = null;
            }, NotifyCurrentThemePropertyModified);
        }

        private bool CanEdit() => ThemeManager2.Instance.DialogHost != null && CurrentTheme != null && CurrentTheme.Type == ThemeType.User;

        public RelayCommand RenameCommand { get; }
        private void Rename()
        {
            // The current name is passed in, along with the names of every other listed theme.
            ThemeManager2.Instance.DialogHost.ShowRenameNameInputDialog(MessageDialogCommonSymbol.Edit,
                "Rename Theme".Localize(), "Please enter a new name for the theme".Localize(),
                RenameInternal, CurrentTheme.Name,
                Themes.Items.Where(x => x.Model != CurrentTheme).Select(x => x.Model.Name));
        }
        private void RenameInternal(string name)
        {
            ThemeManager2.Instance.RenameUserTheme(CurrentTheme, name);
        }

        public RelayCommand ToggleIsAvailableCommand { get; }
        private void ToggleIsAvailable()
        {
            // Only flips the flag and raises change notification for IsAvailable; nothing else in
            // this class reads it.
            IsAvailable = !IsAvailable;
        }
    }
}
