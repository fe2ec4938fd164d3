/*
 * Runs a theme editor window that lists the available themes and shows the current theme's
 * resources as editable properties. A static command opens a single editor window owned by the
 * main window, and the private constructor builds the theme list and resource editor. Selecting a
 * theme sets ThemeManager's current theme and rebuilds the resource list. In filter mode a click
 * on the main window scans the clicked element's ancestors, styles, triggers and templates for
 * resource keys, weights each key, and filters and sorts the editor by them. Edits go back through
 * wrapper properties that write into the theme dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Reflection;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Theming;
using CALREFEN.UI.WPF.PropertyEditor.ViewModel;
using CALREFEN.UI.WPF.ThemeEditor.View;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CALREFEN.UI.WPF.Extensions;
using System;
using CALREFEN.Common;
using CALREFEN.Platform.Windows.Application;

namespace CALREFEN.UI.WPF.ThemeEditor.ViewModel
{
    using Math = System.Math;

    /// <summary>
    /// Instances are created only in OpenEditor, since the constructor is private.
    /// </summary>
    public class ThemeEditorViewModel : ViewModelBase
    {
        /// <summary>
        /// Backs Filtering, whose setter attaches or detaches the main-window hooks.
        /// </summary>
        private bool _filtering;
        /// <summary>
        /// Cursor saved by BeginFilter and restored by EndFilter.
        /// </summary>
        private Cursor _mainWindowCursor;

        /// <summary>
        /// Static, so it can be bound before any editor exists. It is created in the static
        /// constructor.
        /// </summary>
        public static RelayCommand OpenEditorCommand { get; private set; }

        private static void OpenEditor()
        {
            // Only one editor window is kept: an open one is brought to the front instead of
            // opening another.
            if (ThemeEditorWindow != null)
            {
                ThemeEditorWindow.Activate();
                return;
            }

            var themeEditorWindow = new ThemeEditorWindow
                {
                    Owner = MainWindow,
                    Icon = MainWindow.Icon,
                    DataContext = new ThemeEditorViewModel()
                };

            // Closing the main window closes the editor. The editor's own Closed handler removes
            // this subscription, so reopening the editor does not stack handlers on the main
            // window.
            MainWindow.Closed += OnMainWindowClosed;
            themeEditorWindow.Closed += OnThemeEditorWindowClosed;
            themeEditorWindow.Show();
        }

        private static void OnMainWindowClosed(object sender, EventArgs e)
        {
            ThemeEditorWindow?.Close();
        }

        private static void OnThemeEditorWindowClosed(object sender, EventArgs e)
        {
            // Guards against there being no current application or no main window.
            if (MainWindow != null) MainWindow.Closed -= OnMainWindowClosed;
        }

        private static Window MainWindow
        {
            get { return Application.Current?.MainWindow; }
        }

        private static Window ThemeEditorWindow
        {
            // Found by type among the application's open windows, so it is null while no editor
            // window is open.
            get { return Application.Current.Windows.OfType<ThemeEditorWindow>().FirstOrDefault(); }
        }

        static ThemeEditorViewModel()
        {
            OpenEditorCommand = new RelayCommand(OpenEditor);
        }

        public ThemeListViewModel Themes { get; private set; }

        public PropertyEditorViewModel ResourcesEditor { get; private set; }

        public RelayCommand DeleteCommand { get; private set; }

        private void Delete()
        {
        }

        public RelayCommand SaveCommand { get; private set; }

        private void Save()
        {
        }

        public RelayCommand ReloadCommand { get; private set; }

        private void Reload()
        {
            // The wrappers hold values read before the reload, so they are rebuilt after the theme
            // reloads.
            CurrentTheme.Reload();
            UpdateResourcesEditor();
        }

        public RelayCommand AddCopyCommand { get; private set; }

        private void AddCopy()
        {
        }

        public RelayCommand RenameCommand { get; private set; }

        private void Rename()
        {
        }

        public RelayCommand ImportCommand { get; private set; }

        private void Import()
        {
        }

        public RelayCommand ExportCommand { get; private set; }

        private static void Export()
        {
            // Writes the current theme's dictionary as indented UTF-8 XAML to a file chosen in a
            // Windows Forms save dialog. Cancelling the dialog writes nothing.
            var dialog = new System.Windows.Forms.SaveFileDialog
                {
                    FileName = ThemeManager.Instance.CurrentTheme.Name,
                    DefaultExt = ".xaml", // Default file extension
                    Filter = "Theme Dictionaries|*.xaml|All Files|*.*" // Filter files by extension
                };

            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            using (var xmlTextWriter = new System.Xml.XmlTextWriter(dialog.FileName, System.Text.Encoding.UTF8))
            {
                xmlTextWriter.Formatting = System.Xml.Formatting.Indented;
                var serializationManager =
                    new System.Windows.Markup.XamlDesignerSerializationManager(xmlTextWriter)
                        {
                            XamlWriterMode = System.Windows.Markup.XamlWriterMode.Value
                        };
                System.Windows.Markup.XamlWriter.Save(CurrentTheme.Dictionary, serializationManager);
            }
        }

        public RelayCommand FilterCommand { get; private set; }

        public bool Filtering
        {
            get { return _filtering; }
            set
            {
                // Setting the same value again does nothing, so BeginFilter and EndFilter run once
                // per transition and handlers are never attached twice.
                if (value == _filtering)
                {
                    return;
                }

                _filtering = value;
                OnPropertyChanged("Filtering");

                if (Filtering)
                {
                    BeginFilter();
                }
                else
                {
                    EndFilter();
                }
            }
        }

        private void Filter()
        {
            Filtering = !Filtering;
        }

        /// <summary>
        /// Escape ends filter mode without changing the current filter. Marking the key handled
        /// stops it from reaching the main window's controls.
        /// </summary>
        private void OnMainWindowPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Escape)
            {
                return;
            }

            Filtering = false;
            e.Handled = true;
        }

        /// <summary>
        /// Removes the editor's owner so the main window can come in front of it. A forced cross
        /// cursor then shows that the next click picks an element.
        /// </summary>
        private void BeginFilter()
        {
            MainWindow.PreviewKeyDown += OnMainWindowPreviewKeyDown;
            MainWindow.PreviewMouseLeftButtonDown += OnMainWindowPreviewMouseLeftButtonDown;
            ThemeEditorWindow.Owner = null;
            MainWindow.Activate();
            _mainWindowCursor = MainWindow.Cursor;
            MainWindow.Cursor = Cursors.Cross;
            MainWindow.ForceCursor = true;
        }

        /// <summary>
        /// The first element in the ancestors-and-self sequence gets weight Length and the last
        /// gets weight 1. For example, three elements get 3, 2 and 1. A key's weight is the highest
        /// weight of any element it was found under.
        /// </summary>
        private void OnMainWindowPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var dynamicResourceKeys = new Dictionary<string, int>();
            var staticResourceKeys = new Dictionary<string, int>();
            var checkedDependencyObjects = new HashSet<DependencyObject>();
            var dependencyObject = e.OriginalSource as DependencyObject;

            if (dependencyObject != null)
            {
                var ancestorsAndSelf = dependencyObject.EnumerateAncestorsAndSelf().ToArray();

                for (var i = ancestorsAndSelf.Length; i > 0; i--)
                {
                    var element = ancestorsAndSelf[ancestorsAndSelf.Length - i];

                    // An element that appears more than once in the sequence is scanned only once.
                    if (!checkedDependencyObjects.Add(element))
                    {
                        continue;
                    }

                    CheckForResources(element, i, dynamicResourceKeys, staticResourceKeys);
                }
            }

            // If any key has a weight above 1, keys found only at weight 1 are dropped. For
            // example, {A:3, B:1} keeps only A, while {A:1, B:1} keeps both.
            if (dynamicResourceKeys.Values.Any(x => x > 1))
            {
                foreach (var item in dynamicResourceKeys.Where(x => x.Value == 1).ToArray())
                {
                    dynamicResourceKeys.Remove(item.Key);
                }
            }

            // The editor shows only the collected dynamic keys, with higher weights first. Equal
            // weights fall back to the editor's standard sort order.
            ResourcesEditor.SetFilterAndSort(item => dynamicResourceKeys.ContainsKey(item.Model.Name),
                                             (x, y) =>
                                             {
                                                 // Example: A at 3 and B at 2 compare as positive,
                                                 // which is negated to negative, so A comes before B.
                                                 var comparison = dynamicResourceKeys[x.Model.Name].CompareTo(dynamicResourceKeys[y.Model.Name]);

                                                 if (comparison == 0)
                                                 {
                                                     return PropertyEditorViewModel.SortOrderAndAlphabeticalSortComparison(x, y);
                                                 }

                                                 return -comparison;
                                             });

            // Filter mode ends after one click. Handling the click keeps it from reaching the main
            // window's controls.
            Filtering = false;
            e.Handled = true;
        }

        /// <summary>
        /// Collects keys for one element at weight i in this order: its own local dynamic
        /// references, then the setters and triggers of its explicit or default style, then its
        /// templates and its unloaded content. Every key found in these nested parts gets the same
        /// weight i as the element.
        /// </summary>
        private void CheckForResources(DependencyObject d, int i,
                                       Dictionary<string, int> dynamicResourceKeys, Dictionary<string, int> staticResourceKeys)
        {
            CheckForResourceReferenceExpression(d, i, dynamicResourceKeys);

            var frameworkElement = d as FrameworkElement;

            if (frameworkElement == null)
            {
                return;
            }

            var style = frameworkElement.Style;

            if (style == null)
            {
                // With no explicit Style, the style is looked up with the element's
                // DefaultStyleKey, which is read by name through GetPropertyValue.
                var defaultStyleKey = frameworkElement.GetPropertyValue("DefaultStyleKey");

                if (defaultStyleKey != null)
                {
                    style = frameworkElement.TryFindResource(defaultStyleKey) as Style;
                }
            }

            if (style != null)
            {
                CheckForResourceExtension(style.Setters, i, dynamicResourceKeys, staticResourceKeys);
                CheckForResourceExtension(style.Triggers, i, dynamicResourceKeys, staticResourceKeys);
            }

            var contentPresenter = frameworkElement as ContentPresenter;

            // The exact type check means only plain ContentPresenter instances, not subclasses,
            // take this path. It scans the content template or, if there is none, the value read
            // from the presenter's Template property.
            if (contentPresenter != null && frameworkElement.GetType() == typeof(ContentPresenter))
            {
                CheckForResources(contentPresenter.ContentTemplate ?? contentPresenter.GetPropertyValue<DataTemplate>("Template"), i, dynamicResourceKeys, staticResourceKeys);
                return;
            }

            var contentControl = frameworkElement as ContentControl;

            // For a content control that is not loaded yet and holds an element as its content,
            // that element and its visual descendants are scanned with the same weight.
            if (contentControl != null &&
                !contentControl.IsLoaded && contentControl.Content is UIElement)
            {
                var content = (UIElement)contentControl.Content;

                CheckForResources(content, i, dynamicResourceKeys, staticResourceKeys);

                foreach (var element in content.EnumerateVisualDescendantsDepthFirst())
                {
                    CheckForResources(element, i, dynamicResourceKeys, staticResourceKeys);
                }
            }

            var control = frameworkElement as Control;

            if (control != null)
            {
                // The control's template is scanned as a definition, through a fresh instance of
                // its content, not through the applied visual tree.
                CheckForResources(control.Template, i, dynamicResourceKeys, staticResourceKeys);
            }
        }

        /// <summary>
        /// Scans a template's triggers, then builds a new instance of its content with LoadContent
        /// and scans that tree. This instance is separate from any live element and is created
        /// again on each visit.
        /// </summary>
        private void CheckForResources(FrameworkTemplate template, int i,
                                       Dictionary<string, int> dynamicResourceKeys, Dictionary<string, int> staticResourceKeys)
        {
            if (template == null)
            {
                return;
            }

            var dataTemplate = template as DataTemplate;

            if (dataTemplate != null)
            {
                CheckForResourceExtension(dataTemplate.Triggers, i, dynamicResourceKeys, staticResourceKeys);
            }
            else
            {
                var controlTemplate = template as ControlTemplate;

                if (controlTemplate != null)
                {
                    CheckForResourceExtension(controlTemplate.Triggers, i, dynamicResourceKeys, staticResourceKeys);
                }
            }

            var uiElement = template.LoadContent() as UIElement;

            if (uiElement != null)
            {
                CheckForResources(uiElement, i, dynamicResourceKeys, staticResourceKeys);

                foreach (var element in uiElement.EnumerateVisualDescendantsDepthFirst())
                {
                    CheckForResources(element, i, dynamicResourceKeys, staticResourceKeys);
                }
            }
        }

        /// <summary>
        /// Finds properties set with a dynamic resource reference. Their stored local value has the
        /// runtime type named ResourceReferenceExpression, and its ResourceKey is read by name.
        /// Keys that are not strings are skipped.
        /// </summary>
        private void CheckForResourceReferenceExpression(DependencyObject d, int i, Dictionary<string, int> dynamicResourceKeys)
        {
            var localValueEnumerator = d.GetLocalValueEnumerator();

            while (localValueEnumerator.MoveNext())
            {
                if (localValueEnumerator.Current.Value == null)
                {
                    continue;
                }

                if (localValueEnumerator.Current.Value.GetType().Name != "ResourceReferenceExpression")
                {
                    continue;
                }

                var resourceKey = localValueEnumerator.Current.Value.GetPropertyValue("ResourceKey") as string;

                if (resourceKey == null)
                {
                    continue;
                }

                // A key found at several elements keeps its highest weight: found at 2 and then at
                // 4, it stays 4.
                if (!dynamicResourceKeys.ContainsKey(resourceKey))
                {
                    dynamicResourceKeys.Add(resourceKey, i);
                }
                else
                {
                    dynamicResourceKeys[resourceKey] = Math.Max(dynamicResourceKeys[resourceKey], i);
                }
            }
        }

        /// <summary>
        /// Only these four trigger kinds are searched for setters. Any other entry in the
        /// collection is skipped.
        /// </summary>
        private void CheckForResourceExtension(TriggerCollection triggers, int i,
                                               Dictionary<string, int> dynamicResourceKeys, Dictionary<string, int> staticResourceKeys)
        {
            foreach (var trigger in triggers.OfType<System.Windows.Trigger>())
            {
                CheckForResourceExtension(trigger.Setters, i, dynamicResourceKeys, staticResourceKeys);
            }

            foreach (var trigger in triggers.OfType<DataTrigger>())
            {
                CheckForResourceExtension(trigger.Setters, i, dynamicResourceKeys, staticResourceKeys);
            }

            foreach (var trigger in triggers.OfType<MultiTrigger>())
            {
                CheckForResourceExtension(trigger.Setters, i, dynamicResourceKeys, staticResourceKeys);
            }

            foreach (var trigger in triggers.OfType<MultiDataTrigger>())
            {
                CheckForResourceExtension(trigger.Setters, i, dynamicResourceKeys, staticResourceKeys);
            }
        }

        /// <summary>
        /// A setter value that is itself a template is scanned in full as well, so resources inside
        /// templates set by styles are counted.
        /// </summary>
        private void CheckForResourceExtension(IEnumerable<SetterBase> setters, int i,
                                               Dictionary<string, int> dynamicResourceKeys, Dictionary<string, int> staticResourceKeys)
        {
            foreach (var setter in setters.OfType<Setter>())
            {
                CheckForResourceExtension(setter.Value, i, dynamicResourceKeys, staticResourceKeys);

                var template = setter.Value as FrameworkTemplate;

                if (template != null)
                {
                    CheckForResources(template, i, dynamicResourceKeys, staticResourceKeys);
                }
            }
        }

        private void CheckForResourceExtension(object value, int i,
                                               Dictionary<string, int> dynamicResourceKeys, Dictionary<string, int> staticResourceKeys)
        {
            // Only string keys are recorded; other key types are skipped. Dynamic and static
            // references go to separate dictionaries under the same highest-weight rule.
            var dynamicResourceExtension = value as DynamicResourceExtension;

            if (dynamicResourceExtension != null)
            {
                var resourceKeyAsString = dynamicResourceExtension.ResourceKey as string;

                if (resourceKeyAsString != null)
                {
                    if (!dynamicResourceKeys.ContainsKey(resourceKeyAsString))
                    {
                        dynamicResourceKeys.Add(resourceKeyAsString, i);
                    }
                    else
                    {
                        dynamicResourceKeys[resourceKeyAsString] = Math.Max(dynamicResourceKeys[resourceKeyAsString], i);
                    }
                }
            }
            else
            {
                var staticResourceExtension = value as StaticResourceExtension;

                if (staticResourceExtension != null)
                {
                    var resourceKeyAsString = staticResourceExtension.ResourceKey as string;

                    if (resourceKeyAsString == null)
                    {
                        return;
                    }

                    if (!staticResourceKeys.ContainsKey(resourceKeyAsString))
                    {
                        staticResourceKeys.Add(resourceKeyAsString, i);
                    }
                    else
                    {
                        staticResourceKeys[resourceKeyAsString] = Math.Max(staticResourceKeys[resourceKeyAsString], i);
                    }
                }
            }
        }

        /// <summary>
        /// Undoes BeginFilter: unhooks the handlers, restores the cursor and cursor forcing, gives
        /// the editor back to the main window as owner and activates it. ClearFilterCommand is then
        /// passed to UpdateCommands, since a click may have just set a filter.
        /// </summary>
        private void EndFilter()
        {
            MainWindow.PreviewKeyDown -= OnMainWindowPreviewKeyDown;
            MainWindow.PreviewMouseLeftButtonDown -= OnMainWindowPreviewMouseLeftButtonDown;
            MainWindow.Cursor = _mainWindowCursor;
            MainWindow.ForceCursor = false;
            ThemeEditorWindow.Owner = MainWindow;
            ThemeEditorWindow.Activate();
            UpdateCommands(ClearFilterCommand);
        }

        public RelayCommand ClearFilterCommand { get; private set; }

        /// <summary>
        /// Removes the filter and goes back to the standard sort order.
        /// </summary>
        private void ClearFilter()
        {
            ResourcesEditor.SetFilterAndSort(null, PropertyEditorViewModel.SortOrderAndAlphabeticalSortComparison);
        }

        private bool ClearFilterCanExecute()
        {
            // Enabled only while the resource editor has a filter set.
            return ResourcesEditor.Filter != null;
        }

        /// <summary>
        /// A null selection also disables Save, Delete and Rename.
        /// </summary>
        private bool CanEdit()
        {
            // Note: enabled only when the selected theme is editable.
            return Themes.SelectedItem != null && Themes.SelectedItem.IsEditable;
        }

        private ThemeEditorViewModel()
        {
            ResourcesEditor = new PropertyEditorViewModel {IsPropertyLocalizationEnabled = false};
            // The resource list is filled from ThemeManager's current theme before the theme list
            // exists.
            UpdateResourcesEditor();
            Themes = new ThemeListViewModel
                {
                    Items = new UIObservableCollection<ThemeListItemViewModel>(
                        ThemeManager.Instance.EnumerateThemes().Select(x => new ThemeListItemViewModel(x)))
                };
            Themes.SelectedItem = Themes.Items.FirstOrDefault(x => x.Model == ThemeManager.Instance.CurrentTheme);
            // The handler is attached after the first selection is set, so that assignment does
            // not set the current theme again or rebuild the list a second time.
            Themes.SelectedItemChanged += OnThemesSelectedItemChanged;
            AddCopyCommand = new RelayCommand(AddCopy);
            ReloadCommand = new RelayCommand(Reload);
            SaveCommand = new RelayCommand(Save, CanEdit);
            DeleteCommand = new RelayCommand(Delete, CanEdit);
            RenameCommand = new RelayCommand(Rename, CanEdit);
            ImportCommand = new RelayCommand(Import);
            ExportCommand = new RelayCommand(Export);
            FilterCommand = new RelayCommand(Filter);
            ClearFilterCommand = new RelayCommand(ClearFilter, ClearFilterCanExecute);
        }

        /// <summary>
        /// Lists each key once. Entries arrive in descending priority, so the first value seen for
        /// a key is kept and later duplicates are ignored. For example, a key defined at two levels
        /// shows the higher-priority value.
        /// </summary>
        private void UpdateResourcesEditor()
        {
            var theme = CurrentTheme;
            var themeDictionary = theme.Dictionary;
            var areDuplicatesMerged = new Dictionary<object, object>();

            foreach (System.Collections.DictionaryEntry kvp in themeDictionary.EnumerateInDescendingPriority())
            {
                if (!areDuplicatesMerged.ContainsKey(kvp.Key))
                {
                    areDuplicatesMerged.Add(kvp.Key, kvp.Value);
                }
            }

            // Every wrapper writes back through theme.Dictionary under its key, whichever level
            // the value was read from.
            ResourcesEditor.Update(areDuplicatesMerged.Select(x => new ResourceWrappingProperty(theme, x.Key, x.Value)));
        }

        private void OnThemesSelectedItemChanged(object sender, EventArgs e)
        {
            // Changing the selection switches ThemeManager's current theme, not only what the
            // editor shows.
            CurrentTheme = Themes.SelectedItem.Model;
            UpdateResourcesEditor();
        }

        /// <summary>
        /// Reads and writes ThemeManager.Instance.CurrentTheme, so the editor and the rest of the
        /// program share one current theme.
        /// </summary>
        private static Theme CurrentTheme
        {
            get { return ThemeManager.Instance.CurrentTheme; }
            set { ThemeManager.Instance.CurrentTheme = value; }
        }

        /// <summary>
        /// Adapts one resource entry to the property editor's IProperty contract. Only Value has
        /// behaviour; the other members just store metadata.
        /// </summary>
        private class ResourceWrappingProperty : IProperty, System.ComponentModel.INotifyPropertyChanged
        {
            private object _value;
            private readonly Theme _theme;
            private readonly object _key;

            public object Value
            {
                get { return _value; }
                set
                {
                    // This compares object references, so a new boxed copy of an equal value, such
                    // as another boxed 1.0, still counts as a change and is written.
                    if (value == _value)
                    {
                        return;
                    }

                    _value = value;
                    OnPropertyChanged("Value");
                    // Change notification is raised first. Then the value is stored in the theme
                    // dictionary and the theme is told its values changed.
                    _theme.Dictionary[_key] = value;
                    _theme.NotifyValuesChanged();
                }
            }

            public bool IsOptional { get; set; }

            public object DefaultValue { get; set; }

            public string Name { get; set; }

            public Type Type { get; private set; }

            public string Category { get; set; }

            public string Description { get; set; }

            public string DisplayName { get; set; }

            public bool IsLocalized { get; set; }

            public bool IsReadOnly { get; set; }

            public bool IsVisible { get; set; }

            public double? MinValue { get; set; }

            public double? MaxValue { get; set; }

            public uint SortOrder { get; set; }

            public EditorType EditorType { get; set; }

            public object EditorHint { get; set; }

            public object[] AvailableValues { get; set; }

            public string[] FileExtensions { get; set; }

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            private void OnPropertyChanged(string propertyName)
            {
                var handler = PropertyChanged;

                if (handler != null)
                {
                    handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
                }
            }

            public ResourceWrappingProperty(Theme theme, object key, object value)
            {
                _theme = theme;
                _key = key;
                // Name and DisplayName hold the key's text. The key itself is kept for write-back,
                // so entries with non-string keys still update their own entry.
                Name = DisplayName = key.ToString();
                // Type is fixed from the initial value, which must not be null because GetType is
                // called on it.
                Type = value.GetType();
                _value = value;
                // Entries are shown, and IsReadOnly stays false, so every resource can be edited.
                IsVisible = true;
            }
        }
    }
}
