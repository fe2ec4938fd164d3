/*
 * Drives a non-modal editor window for ThemeManager2's current theme. Construction syncs the theme
 * with the user-definable entries and groups the editable entries into categories, each with its
 * own property editor. It then shows the window, owned by the main window. Property edits mark the
 * theme modified and are forwarded to the caller's callback. Save persists the theme through
 * ThemeManager2, while Cancel either runs the caller's cancel action or restores the values
 * snapshotted at the last category build. Extended edit mode rebuilds the categories with the
 * parent theme's missing entries added.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.IO;
using CALREFEN.Platform.Windows.Dialog;
using CALREFEN.Toolkit.Product.Theming;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.PropertyEditor.ViewModel;

namespace CALREFEN.UI.WPF.Theming
{
    public class ThemeEditor2ViewModel : ViewModelBase
    {
        #region Fields

        bool _isInExtendedEditMode;
        bool _themeModified;
        readonly Action _onCancel;
        readonly Action _onClosed;
        readonly Action<PropertyChangedEventArgs> _onThemePropertyModified;
        readonly Theme3Base _theme;
        /// <summary>
        /// Maps each editable entry to the value it had when the categories were last built; Cancel
        /// writes these values back when no cancel action was given.
        /// </summary>
        Dictionary<ThemeEntry, object> _entryToOldLocalValue;
        readonly ThemeEditor2Window _window;
        #endregion

        #region Properties

        public SimpleMasterDetailListViewModel<PropertyEditorViewModel> Categories { get; }

        public bool IsInExtendedEditMode
        {
            get { return _isInExtendedEditMode; }
            set
            {
                if (value == _isInExtendedEditMode) return;
                _isInExtendedEditMode = value;
                OnPropertyChanged("IsInExtendedEditMode");
                // Filter, clear-filter, import and export are available only in extended edit
                // mode, so their commands are refreshed on each change.
                UpdateCommands();
            }
        }

        #endregion

        #region Commands

        public RelayCommand EnableExtendedEditModeCommand { get; }

        void EnableExtendedEditMode()
        {
            // The mode must be set before repopulating, because only then does the sync add the
            // parent theme's missing entries.
            IsInExtendedEditMode = true;
            PopulateCategories();
        }

        public RelayCommand FilterCommand { get; }

        void Filter()
        {
        }

        bool CanFilter()
        {
            return IsInExtendedEditMode;
        }

        public RelayCommand ClearFilterCommand { get; }

        void ClearFilter()
        {
        }

        bool CanClearFilter()
        {
            return IsInExtendedEditMode;
        }

        public RelayCommand ImportCommand { get; }

        void Import()
        {
        }

        bool CanImport()
        {
            return IsInExtendedEditMode;
        }

        public RelayCommand ExportCommand { get; }

        void Export()
        {
            // With a selected category, its header is added to the name: theme Dark with category
            // Colors gives Dark_Colors.xaml.
            var fileName = _theme.Name + ".xaml";
            if (Categories.SelectedItem is { } selectedCategoryVM)
            {
                var category = selectedCategoryVM.Header.ToString();
                fileName = _theme.Name + "_" + category + ".xaml";
            }

            ThemeManager2.Instance.DialogHost.ShowSaveFileDialog(
                "Export as resource dictionary",
                "Resource dictionary|*.xaml",
                fileName,
                path =>
                {
                    try
                    {
                        // With a selected category, only its entries are written, keyed by entry
                        // key; otherwise the whole theme with its local values is written.
                        CalrefenFile.WriteAllText(path, Categories.SelectedItem != null
                            ? Framework.Singleton<ITheme2Persistor>()
                                .SerializeEntries(((ThemeCategoryListItemViewModel)Categories.SelectedItem).Entries.ToDictionary(e => e.Key, e => e), false)
                            : _theme.GetSerializedDictionaryWithLocalValues(false));
                    }
                    catch
                    {
                    }
                },
                null);
        }

        bool CanExport()
        {
            return IsInExtendedEditMode;
        }

        public RelayCommand SaveCommand { get; }

        public void Save()
        {
            ThemeManager2.Instance.SaveUserTheme(_theme);
            _window.Close();
        }

        public bool CanSave()
        {
            return _themeModified;
        }

        public RelayCommand CancelCommand { get; }

        public void Cancel()
        {
            // A caller's cancel action replaces the built-in restore. The restore uses the
            // snapshot from the last category build, and enabling extended mode takes a new
            // snapshot, so edits made before that stay.
            if (_onCancel != null)
                _onCancel();
            else
                foreach (var pair in _entryToOldLocalValue)
                    pair.Key.Value = pair.Value;

            _window.Close();
        }

        public RelayCommand ResetValueCommand { get; }

        void ResetValue()
        {
            ((ThemeEntry)Categories.SelectedItem.Details.PropertyList.SelectedItem.Model).Value = ThemeEntry.UnsetValue;
            _themeModified = true;
            UpdateCommands();
        }

        bool CanResetValue()
        {
            var themeEntry = (ThemeEntry)Categories.SelectedItem?.Details.PropertyList.SelectedItem?.Model;
            // Compares by reference against the sentinel, so an entry that is already unset, or no
            // selection at all, disables the reset.
            return themeEntry != null && !ReferenceEquals(themeEntry.Value, ThemeEntry.UnsetValue);
        }

        #endregion

        #region Construction

        public ThemeEditor2ViewModel(Action onCancel, Action onClosed, Action<PropertyChangedEventArgs> onThemePropertyModified)
        {
            _onCancel = onCancel;
            _onClosed = onClosed;
            _onThemePropertyModified = onThemePropertyModified;

            _theme = ThemeManager2.Instance.CurrentTheme;
            Categories = new SimpleMasterDetailListViewModel<PropertyEditorViewModel>();
            PopulateCategories();

            EnableExtendedEditModeCommand = new RelayCommand(EnableExtendedEditMode);
            FilterCommand = new RelayCommand(Filter, CanFilter);
            ClearFilterCommand = new RelayCommand(ClearFilter, CanClearFilter);
            ImportCommand = new RelayCommand(Import, CanImport);
            ExportCommand = new RelayCommand(Export, CanExport);
            SaveCommand = new RelayCommand(Save, CanSave);
            CancelCommand = new RelayCommand(Cancel);
            ResetValueCommand = new RelayCommand(ResetValue, CanResetValue);

            // The window is created after every command is set, because these get-only properties
            // raise no change notification that a later binding could pick up.
            var owner = System.Windows.Application.Current.MainWindow;
            _window = new ThemeEditor2Window(this)
            {
                Owner = owner,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false
            };
            _window.Closed += OnWindowClosed;
            // Show returns at once, so the editor stays open beside the main window; closing it
            // runs the caller's closed action.
            _window.Show();
        }

        public void ActivateWindow()
        {
            _window.Activate();
        }

        void OnWindowClosed(object sender, EventArgs e)
        {
            _onClosed?.Invoke();
        }

        #endregion

        #region Aux.

        void PopulateCategories()
        {
            SyncThemeProperties();
            var themeProperties = _theme.Entries.Where(x => x.ValueType != null).ToList();
            _entryToOldLocalValue = themeProperties.ToDictionary(x => x, x => x.Value);
            if (Categories.Items != null)
                foreach (var vm in Categories.Items)
                {
                    // Handlers are detached from the previous category editors so that a rebuild
                    // leaves no old editor still updating this view model.
                    vm.Details.PropertyModified -= OnPropertyEditorPropertyModified;
                    vm.Details.PropertyList.SelectedItemChanged -= OnPropertyListSelectedItemChanged;
                }

            var newCategories = new UIObservableCollection<SimpleMasterDetailListItemViewModel<PropertyEditorViewModel>>();
            // Groups entries by top-level category, the text before the first dot:
            // Editor.Colors.Text groups under Editor, while a null or empty category gives the
            // null key.
            var sortedCategories = themeProperties.ToLookup(x =>
            {
                var qualifiedCategory = x.QualifiedCategory ?? x.Category;
                if (string.IsNullOrEmpty(qualifiedCategory)) return null;
                return qualifiedCategory.Contains('.')
                    ? qualifiedCategory.Substring(0, qualifiedCategory.IndexOf('.'))
                    : qualifiedCategory;
            });
            var noSortedCategoriesAdded = false;
            foreach (var category in sortedCategories)
            {
                var categoryList = category.ToList();
                var vm = new ThemeCategoryListItemViewModel
                {
                    Header = (LazyLocalizationString)(category.Key != null ? ("ViewItemName_" + category.Key).ToLocalizableText() : "None".ToLocalizableText()),
                    Key = category.Key,
                    Entries = categoryList,
                    Details = new PropertyEditorViewModel
                    {
                        HideCategoryIfOnlyOne = category.Key == null,
                        SortComparism = category.Key != null ? PropertyEditorViewModel.SortOrderSortComparism : PropertyEditorViewModel.AlphabeticalSortComparison,
                    },
                };
                vm.Details.PropertyModified += OnPropertyEditorPropertyModified;
                vm.Details.PropertyList.SelectedItemChanged += OnPropertyListSelectedItemChanged;
                vm.Details.Update(categoryList);
                // Keeps the None group last, because groups arriving after it are inserted just
                // before it: the group order A, null, B gives A, B, None.
                if (category.Key != null && noSortedCategoriesAdded)
                    newCategories.Insert(newCategories.Count - 1, vm);
                else
                {
                    newCategories.Add(vm);
                    if (category.Key == null)
                        noSortedCategoriesAdded = true;
                }
            }

            Categories.Items = newCategories;
        }

        private void SyncThemeProperties()
        {
            // ToDictionary requires unique entry keys and throws on a duplicate.
            var keyToTheme = _theme.Entries.ToDictionary(x => x.Key);
            var originalEntryCount = keyToTheme.Count;
            foreach (var entryTheme in ThemeManager2.Instance.UserDefinableEntries)
            {
                // Known user-definable entries get updated metadata; unknown ones are added as
                // clones rather than the manager's own objects.
                if (keyToTheme.TryGetValue(entryTheme.Key, out var entry))
                    entry.UpdateMetaInformation(entryTheme);
                else
                    _theme.AddEntry(entryTheme.Clone());
            }

            if (IsInExtendedEditMode)
            {
                // The dictionary is rebuilt because the loop above may have added entries.
                keyToTheme = _theme.Entries.ToDictionary(x => x.Key);
                foreach (var entry in _theme.Parent.Entries)
                {
                    if (!keyToTheme.ContainsKey(entry.Key))
                    {
                        var clone = entry.Clone();
                        // Parent entries missing here are added unset; the loop below gives them a
                        // value type from their effective value when they lack one.
                        clone.Value = ThemeEntry.UnsetValue;
                        _theme.AddEntry(clone);
                    }
                }

                foreach (var entry in _theme.Entries.Where(x => x.ValueType == null))
                    if (entry.EffectiveValue != null)
                    {
                        // An entry without a value type is left out of the categories, so the
                        // runtime type of its effective value is used instead.
                        entry.ValueType = entry.EffectiveValue.GetType();
                        entry.IsLocalized = true;
                    }
            }

            // Entries are only ever added above, so a changed count means new entries. Switching
            // to the parent and back makes the manager process this theme again with them.
            if (_theme.Entries.Count() != originalEntryCount)
            {
                ThemeManager2.Instance.CurrentTheme = _theme.Parent;
                ThemeManager2.Instance.CurrentTheme = _theme;
            }
        }

        void OnPropertyEditorPropertyModified(object sender, PropertyChangedEventArgs e)
        {
            _themeModified = true;
            UpdateCommands(SaveCommand, ResetValueCommand);
            // The callback is invoked without a null check, so the constructor's third argument
            // must not be null.
            _onThemePropertyModified(e);
        }

        void OnPropertyListSelectedItemChanged(object sender, EventArgs e)
        {
            // Whether a value can be reset depends on which property is selected.
            UpdateCommands(ResetValueCommand);
        }

        #endregion
    }
}
