/*
 * Runs the material selection dialog. It loads a zipped refractive index database embedded in the
 * entry assembly, parses the archive's library index into entries, and lets the user narrow them
 * by category, subcategory and search text before picking one. Loading runs on a background task
 * under a static lock; categories, subcategories and the filtered list are then rebuilt on the
 * application thread in that order, since each step reads the selection the step before settled.
 * OK extracts the chosen entry's file from the archive bytes and passes it to the callback, while
 * File... loads a file from disk instead. Search text, selections and parsed entries are static,
 * so they carry over to later dialog instances.
 */
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;

using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.UI;
using CALREFEN.Common.Utility;
using CALREFEN.Toolkit;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

#region FilmLayerDefinitionSelectMaterialDialog class implementation

public class FilmLayerDefinitionSelectMaterialDialogViewModel : MessageDialogViewModel
{
    #region Internal and private methods

    /// <summary>
    /// Closes first, then extracts the selected entry's file; if the archive has no match, the
    /// callback is not called. The null-forgiving operators rely on CanOk, which allows OK only
    /// with a selected row, and rows are built only once database bytes are present.
    /// </summary>
    private void Ok()
    {
        Close();

        NamedByteData? namedByteData = GetRefractiveIndexFile(this.FilteredMaterials.SelectedItem!.Model.Location, _refractiveIndexDatabaseBytes!);

        if (namedByteData == null)
            return;

        _onMaterialSelected(namedByteData);
    }

    private bool CanOk()
    {
        return this.FilteredMaterials?.SelectedItem != null;
    }

    private void SelectInputMaterialFile()
    {
        // The starting folder is set once, to a Materials folder beside the executing assembly
        // when running in process. After that it holds the folder of the last file that loaded
        // successfully, shared by all instances because the field is static.
        if (_initialDirectory == null)
        {
            if (UserInterface.IsInProcess)
                _initialDirectory = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty, "Materials");
        }

        _dialogHost.ShowOpenFileDialog("Select Input Material File".Localize(), "SelectInputMaterialFileDialogFilter".Localize(), filename =>
        {
            // If the file fails to load, a warning shows the exception's localizable message and
            // the callback is not invoked.
            try
            {
                NamedByteData namedByteData = NamedByteData.Load(filename);
                _initialDirectory = Path.GetDirectoryName(filename);
                _onMaterialSelected(namedByteData);
            }
            catch (Exception ex)
            {
                _dialogHost.ShowDialog(MessageDialogStyle.CancellableWarningConfirmation,
                                       "Open Input Material File Failed".Localize(),
                                       ex.GetLocalizableMessage().ToString(),
                                       new MessageDialogButtonViewModel("OK".Localize(), true));
            }
        }, null, _initialDirectory, null);
    }

    #endregion
    #region Public properties

    public RelayCommand OkCommand { get; }

    private static string? _initialDirectory;
    private byte[]? _refractiveIndexDatabaseBytes;
    /// <summary>
    /// Each change rebuilds the filtered list, and setting the same value does nothing. The backing
    /// field is static, so the last search is restored when the dialog opens again.
    /// </summary>
    public string? SearchText
    {
        get => _searchText;
        set
        {
            if (value == _searchText)
                return;

            _searchText = value;
            OnPropertyChanged();

            UpdateFilteredMaterials();
        }
    }

    public FilmLayerDefinitionSelectMaterialDialogRefractiveIndexDatabaseIndexListViewModel FilteredMaterials { get; }

    public SimpleListBoxViewModel Categories { get; }

    public SimpleListBoxViewModel Subcategories { get; private set; }

    #endregion

    #region Private fields

    private static string? _searchText;
    /// <summary>
    /// Null means the matching all item is selected, which removes that filter and puts that level
    /// back into the combined names.
    /// </summary>
    private static string? _selectedCategory;
    private static string? _selectedSubCategory;

    private readonly Action<NamedByteData> _onMaterialSelected;
    private readonly MessageDialogHostViewModel _dialogHost;

    #endregion
    #region Private methods

    /// <summary>
    /// Refreshes every entry's combined name, then keeps entries that match the selected category,
    /// the selected subcategory and, when search text is present, a case-insensitive substring of
    /// the plain-text name. With category A selected and all subcategories shown, names read
    /// "subcategory / name (location)". Each row gets the search text for highlighting and runs
    /// OkCommand on double-click.
    /// </summary>
    private  void UpdateFilteredMaterials()
    {
        string searchText = _searchText!;
        FilmLayerDefinitionSelectMaterialDialogRefractiveIndexDatabaseIndexEntry? oldSelectedModel = this.FilteredMaterials.SelectedItem?.Model;

        foreach (FilmLayerDefinitionSelectMaterialDialogRefractiveIndexDatabaseIndexEntry refractiveIndexDatabaseIndexEntry in _refractiveIndexDatabaseIndexEntries)
            refractiveIndexDatabaseIndexEntry.UpdateCombinedName(_selectedCategory == null, _selectedSubCategory == null);

        var filteredItems = new UIObservableCollection<FilmLayerDefinitionSelectMaterialDialogRefractiveIndexDatabaseIndexListItemViewModel>
                            (
                                _refractiveIndexDatabaseIndexEntries.Where(x => (_selectedCategory == null || x.Category == _selectedCategory) &&
                                                                                (_selectedSubCategory == null || x.Subcategory == _selectedSubCategory) &&
                                                                                (string.IsNullOrEmpty(searchText) || x.CombinedNameAsPlainText.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) != -1))
                                                                    .ToList()
                                                                    .Select(x => new FilmLayerDefinitionSelectMaterialDialogRefractiveIndexDatabaseIndexListItemViewModel(x, searchText)
                                                                    {
                                                                        LeftDoubleClickCommand = OkCommand
                                                                    })
                            );

        this.FilteredMaterials.Items = filteredItems;

        // Keeps the previous selection if its entry survived the filter; otherwise it selects the
        // first row, or null when the list is empty, which leaves OK disabled through CanOk.
        this.FilteredMaterials.SelectedItem = filteredItems.FirstOrDefault(x => x.Model == oldSelectedModel) ?? filteredItems.FirstOrDefault();
    }

    /// <summary>
    /// Re-evaluates OK, whose CanOk depends on having a selected row.
    /// </summary>
    private void OnFilteredMaterialsSelectedItemChanged(object? sender, EventArgs e)
    {
        UpdateCommands(OkCommand);
    }

    private void UpdateCategories()
    {
        // Detached during the rebuild so that replacing the items and selection does not run
        // OnCategoriesSelectedItemChanged partway through; it is reattached at the end.
        this.Categories.SelectedItemChanged -= OnCategoriesSelectedItemChanged;

        // Categories keep the order in which they first appear in the index and follow the
        // all-categories item, whose Value is null.
        IEnumerable<string> categories = _refractiveIndexDatabaseIndexEntries.Select(x => x.Category).Distinct();

        this.Categories.Items = new UIObservableCollection<SimpleListBoxItemViewModel>(CreateAllCategoriesItem().Concat(categories.Select(x => new SimpleListBoxItemViewModel { Header = new LazyLocalizationString(x), Value = x })));
        // Restores the remembered category if it still exists, otherwise falls back to the
        // all-categories item. The field is then read back from the selection, so a category that
        // no longer exists turns into null.
        this.Categories.SelectedItem = this.Categories.Items.FirstOrDefault(x => (string?)x.Value == _selectedCategory) ?? this.Categories.Items.First();

        _selectedCategory = (string?)this.Categories.SelectedItem?.Value;

        this.Categories.SelectedItemChanged += OnCategoriesSelectedItemChanged;
    }

    /// <summary>
    /// Subcategories are rebuilt before filtering, because UpdateSubcategories may reset a
    /// remembered subcategory that does not belong to the new category.
    /// </summary>
    private void OnCategoriesSelectedItemChanged(object? sender, EventArgs e)
    {
        _selectedCategory = (string?)this.Categories.SelectedItem?.Value;

        UpdateSubcategories();
        UpdateFilteredMaterials();
    }

    private static IEnumerable<SimpleListBoxItemViewModel> CreateAllCategoriesItem()
    {
        yield return new SimpleListBoxItemViewModel { Header = (LazyLocalizationString)"FilmLayerDefinitionSelectMaterialDialog_AllCategories".ToLocalizableText() };
    }

    private void UpdateSubcategories()
    {
        this.Subcategories.SelectedItemChanged -= OnSubcategoriesSelectedItemChanged;

        // Only subcategories of the selected category are offered, sorted, and their headers go
        // through YmlTextToFragments so that subscript markup displays as subscript.
        IEnumerable<string> categories = _refractiveIndexDatabaseIndexEntries.Where(x => _selectedCategory == null || x.Category == _selectedCategory)
                                                                             .Select(x => x.Subcategory!).Distinct();

        this.Subcategories.Items = new UIObservableCollection<SimpleListBoxItemViewModel>(CreateAllSubcategoriesItem().Concat(categories.OrderBy(x => x)
                                                                                                                                        .Select(x => new SimpleListBoxItemViewModel
                                                                                                                                        {
                                                                                                                                            Header = new LazyLocalizationString(FilmLayerDefinitionSelectMaterialDialogRefractiveIndexDatabaseIndexListItemViewModel.YmlTextToFragments(x).ToXaml()),
                                                                                                                                            Value = x
                                                                                                                                        })));
        this.Subcategories.SelectedItem = this.Subcategories.Items.FirstOrDefault(x => (string?)x.Value == _selectedSubCategory) ?? this.Subcategories.Items.First();

        // The all-subcategories item has a null Value, which gives a null selection and removes
        // the subcategory filter.
        _selectedSubCategory = this.Subcategories.SelectedItem != null ? (string)this.Subcategories.SelectedItem.Value! : null;

        this.Subcategories.SelectedItemChanged += OnSubcategoriesSelectedItemChanged;
    }

    private void OnSubcategoriesSelectedItemChanged(object? sender, EventArgs e)
    {
        _selectedSubCategory = this.Subcategories.SelectedItem != null ? (string)this.Subcategories.SelectedItem.Value! : null;

        UpdateFilteredMaterials();
    }

    private static IEnumerable<SimpleListBoxItemViewModel> CreateAllSubcategoriesItem()
    {
        yield return new SimpleListBoxItemViewModel { Header = (LazyLocalizationString)"FilmLayerDefinitionSelectMaterialDialog_AllSubcategories".ToLocalizableText() };
    }

    #endregion
    #region Constructor

    /// <summary>
    /// Wires the three buttons, the OK command and the selection handlers. Each list starts with
    /// only its all item, selected, until the index is available.
    /// </summary>
    public FilmLayerDefinitionSelectMaterialDialogViewModel(Action<NamedByteData> onMaterialSelected, MessageDialogHostViewModel dialogHost)
    {
        _onMaterialSelected = onMaterialSelected;
        _dialogHost = dialogHost;

        Caption = (LazyLocalizationString)"FilmLayerDefinitionSelectMaterialDialogCaption".ToLocalizableText();
        OkCommand = new RelayCommand(Ok, CanOk);

        Buttons.Add(new MessageDialogButtonViewModel("OK".Localize(), OkCommand, true) { Dialog = this });
        Buttons.Add(new MessageDialogButtonViewModel("File...".Localize(), SelectInputMaterialFile, false, false, true) { Dialog = this });
        Buttons.Add(new MessageDialogButtonViewModel("Cancel".Localize(), false, true) { Dialog = this });

        this.FilteredMaterials = new FilmLayerDefinitionSelectMaterialDialogRefractiveIndexDatabaseIndexListViewModel();
        this.FilteredMaterials.SelectedItemChanged += OnFilteredMaterialsSelectedItemChanged;

        this.Categories = new SimpleListBoxViewModel { Items = new UIObservableCollection<SimpleListBoxItemViewModel>(CreateAllCategoriesItem()) };
        this.Categories.SelectedItem = this.Categories.Items.First();
        this.Categories.SelectedItemChanged += OnCategoriesSelectedItemChanged;

        this.Subcategories = new SimpleListBoxViewModel { Items = new UIObservableCollection<SimpleListBoxItemViewModel>(CreateAllSubcategoriesItem()) };
        this.Subcategories.SelectedItem = this.Subcategories.Items.First();
        this.Subcategories.SelectedItemChanged += OnSubcategoriesSelectedItemChanged;

        // Without database bytes, the archive is read on a background task that then rebuilds the
        // lists on the application thread; otherwise the lists are rebuilt at once.
        if (_refractiveIndexDatabaseBytes == null)
        {
            Task.Factory.StartNew(ReadRefractiveIndexDatabaseIndex);
        }
        else
        {
            UpdateCategories();
            UpdateSubcategories();
            UpdateFilteredMaterials();
        }
    }

    /// <summary>
    /// Serializes database reads from the background tasks of different dialog instances; the
    /// parsed entries are static and shared.
    /// </summary>
    private static readonly object Lock = new object();
    private static List<FilmLayerDefinitionSelectMaterialDialogRefractiveIndexDatabaseIndexEntry> _refractiveIndexDatabaseIndexEntries = new List<FilmLayerDefinitionSelectMaterialDialogRefractiveIndexDatabaseIndexEntry>();

    /// <summary>
    /// Finds the first manifest resource whose name contains the archive name and reads it through
    /// a WPF pack URI into a byte array. It then extracts library.yml from that archive and parses
    /// it into entries. If the resource or its stream is missing, both outputs stay null.
    /// </summary>
    public static void ReadRefractiveIndexDatabase(Assembly assembly, out byte[]? dbBytes, out List<FilmLayerDefinitionSelectMaterialDialogRefractiveIndexDatabaseIndexEntry>? index)
    {
        dbBytes = null;
        index = null;

        string? resourceName = assembly?.GetResourceNames()?.FirstOrDefault(x => x.Contains("refractiveindexdatabase.zip"));

        if (resourceName == null) 
            return;

        string assemblyName = assembly!.GetName().Name!;

        using (Stream? resourceStream = Application.GetResourceStream(new Uri($"pack://application:,,,/{assemblyName};component/{resourceName}"))?.Stream)
        {
            if (resourceStream == null)
                return;

            using (var memoryStream = new MemoryStream())
            {
                resourceStream.CopyTo(memoryStream);
                dbBytes = memoryStream.ToArray();
            }
        }

        string refractiveIndexDatabaseIndexString;

        using (var reader = new StreamReader(new MemoryStream(ZipUtility.ExtractFirstMatchAsBytes(dbBytes!, @"library.yml")!)))
        {
            refractiveIndexDatabaseIndexString = reader.ReadToEnd();
        }

        index = ParseRefractiveIndexDatabaseIndex(refractiveIndexDatabaseIndexString);
    }

    /// <summary>
    /// Returns the first archive entry that matches the location, named by that location, or null
    /// when nothing matches.
    /// </summary>
    public static NamedByteData? GetRefractiveIndexFile(string location, byte[] dbBytes)
    {
        byte[]? matchBytes = ZipUtility.ExtractFirstMatchAsBytes(dbBytes, location);

        if (matchBytes == null)
            return null;

        return new NamedByteData(location, matchBytes);
    }

    /// <summary>
    /// Reads under the lock only while this instance has no bytes. A null index is replaced by an
    /// empty list so that the filters and LINQ queries can still run over it.
    /// </summary>
    private void ReadRefractiveIndexDatabaseIndex()
    {
        lock (Lock)
        {
            if (_refractiveIndexDatabaseBytes == null)
            {
                ReadRefractiveIndexDatabase(Assembly.GetEntryAssembly()!, out _refractiveIndexDatabaseBytes, out _refractiveIndexDatabaseIndexEntries);
                _refractiveIndexDatabaseIndexEntries ??= new List<FilmLayerDefinitionSelectMaterialDialogRefractiveIndexDatabaseIndexEntry>();
            }
        }

        // Runs even when loading found nothing, so the lists still get their all items and an
        // empty material list.
        ThreadingOperations.BeginInvokeInAppThread(() =>
        {
            UpdateCategories();
            UpdateSubcategories();
            UpdateFilteredMaterials();
        });
    }

    /// <summary>
    /// Reads the index line by line instead of as YAML. A "- SHELF" line takes its category from
    /// the quoted text on the next line and skips one more line, and "- BOOK" does the same for the
    /// subcategory. A "- PAGE" line takes the name and location from the quoted text on the next
    /// two lines. Category and subcategory carry over to later pages, and a new shelf keeps the
    /// previous subcategory until a book line follows.
    /// </summary>
    private static List<FilmLayerDefinitionSelectMaterialDialogRefractiveIndexDatabaseIndexEntry> ParseRefractiveIndexDatabaseIndex(string indexFileContent)
    {
        var refractiveIndexDatabaseIndex = new List<FilmLayerDefinitionSelectMaterialDialogRefractiveIndexDatabaseIndexEntry>();

        try
        {
            string[] lines = indexFileContent.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            // Captures the first double-quoted text on a line, so key: "abc" yields abc; a line
            // without quotes yields an empty string.
            var r = new Regex(@"[^""]*""([^""]*)""");

            var category = string.Empty;

            var subcategory = string.Empty;

            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();

                if (line.StartsWith("- SHELF"))
                {
                    category = r.Match(lines[++i]).Groups[1].Value;
                    ++i;
                }
                else if (line.StartsWith("- BOOK"))
                {
                    subcategory = r.Match(lines[++i]).Groups[1].Value;
                    ++i;
                }
                else if (line.StartsWith("- PAGE"))
                {
                    // Arguments are evaluated left to right, so the name comes from the first
                    // following line and the location from the second.
                    refractiveIndexDatabaseIndex.Add(new FilmLayerDefinitionSelectMaterialDialogRefractiveIndexDatabaseIndexEntry(category, subcategory, r.Match(lines[++i]).Groups[1].Value, r.Match(lines[++i]).Groups[1].Value));
                }
            }
        }
        catch (Exception ex)
        {
            // Errors, such as a marker near the end with too few lines after it, are logged, and
            // the entries parsed so far are returned.
            Logger.Error(ex);
        }

        return refractiveIndexDatabaseIndex;
    }

    #endregion
}

#endregion
