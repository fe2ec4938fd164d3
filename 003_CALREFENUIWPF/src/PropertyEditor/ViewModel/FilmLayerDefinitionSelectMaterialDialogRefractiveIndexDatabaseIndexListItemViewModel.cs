/*
 * Presents one index entry as a list row whose header is XAML built from per-character text
 * fragments. Subscripts come from sub tags, and each case-insensitive occurrence of the search
 * text is highlighted. YmlTextToFragments turns the combined name into fragments, one per visible
 * character. Header maps match positions in the plain-text name onto those fragments, then
 * converts them to XAML once and caches the result. The search text is fixed at construction, so
 * the dialog creates new rows whenever the filter changes.
 */
using System.Text.RegularExpressions;

using CALREFEN.Babel;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

#region FilmLayerDefinitionSelectMaterialDialogRefractiveIndexDatabaseIndexListItemViewModel class implementation

public partial class FilmLayerDefinitionSelectMaterialDialogRefractiveIndexDatabaseIndexListItemViewModel : ListItemViewModelBase
                                                                                                <
                                                                                                    FilmLayerDefinitionSelectMaterialDialogRefractiveIndexDatabaseIndexListViewModel,
                                                                                                    FilmLayerDefinitionSelectMaterialDialogRefractiveIndexDatabaseIndexListItemViewModel
                                                                                                >
{
    #region Public properties

    public FilmLayerDefinitionSelectMaterialDialogRefractiveIndexDatabaseIndexEntry Model { get; private set; }
    public string Header
    {
        get
        {
            // Built on first read and cached; it depends only on the model's combined name and the
            // search text given at construction.
            if (_header == null)
            {
                List<WPF.Base.TextFragment> textFragmentCollection = YmlTextToFragments(this.Model.CombinedName);

                if (!string.IsNullOrEmpty(_searchText))
                {
                    // Positions in the plain-text name equal fragment indices, because each
                    // visible character, subscript or not, produced one fragment. For plain text
                    // "A12B" and search "12", the match at 1 marks fragments 1 and 2; the next
                    // search starts at 3 and returns -1.
                    int startIndex = this.Model.CombinedNameAsPlainText.IndexOf(_searchText, StringComparison.OrdinalIgnoreCase);

                    while (startIndex != -1)
                    {
                        for (int i = 0; i < _searchText.Length; i++)
                            textFragmentCollection[startIndex + i].IsSearchHighlighted = true;

                        startIndex = this.Model.CombinedNameAsPlainText.IndexOf(_searchText, startIndex + _searchText.Length, StringComparison.OrdinalIgnoreCase);
                    }
                }

                _header = textFragmentCollection.ToXaml();
            }

            return _header;
        }
    }
    public bool IsVisible
    {
        get => _isVisible;
        set
        {
            if (value == _isVisible)
                return;

            _isVisible = value;
            OnPropertyChanged();
        }
    }

    public RelayCommand SelectCommand { get; private set; }

    #endregion
    #region Public methods

    /// <summary>
    /// Produces one fragment per character, dropping the sub tags and flagging the characters
    /// inside them as subscript: "A&lt;sub&gt;12&lt;/sub&gt;B" gives A, then 1 and 2 as subscripts,
    /// then B. The list is sized to the input length, which the fragment count never exceeds.
    /// </summary>
    public static List<WPF.Base.TextFragment> YmlTextToFragments(string ymlText)
    {
        List<WPF.Base.TextFragment> textFragments = new List<WPF.Base.TextFragment>(ymlText.Length);

        int index = 0;

        foreach (Match match in SubRegex.Matches(ymlText))
        {
            // Copies the characters between the previous match and this one as ordinary fragments.
            while (index < match.Index)
            {
                textFragments.Add(new WPF.Base.TextFragment { Text = ymlText.Substring(index++, 1) });
            }

            string matchedText = match.Groups[1].Value;

            for (int i = 0; i < matchedText.Length; i++)
            {
                var c = matchedText[i];

                textFragments.Add(new WPF.Base.TextFragment{ Text = c.ToString(), IsSubscript = true });
            }

            // Moves past the closing tag so the next gap starts after it.
            index = match.Index + match.Length;
        }

        while (index < ymlText.Length)
        {
            textFragments.Add(new WPF.Base.TextFragment { Text = ymlText.Substring(index++, 1) });
        }

        return textFragments;
    }

    #endregion
    #region Private fields

    /// <summary>
    /// Group 1 captures the text between the tags; tag content that contains '&lt;' does not match
    /// and stays as literal text.
    /// </summary>
    private static readonly    Regex SubRegex   = new Regex("[<]sub[>]([^<]*)[<]/sub[>]");
    private                    bool _isVisible  = true;
    private                    string? _header;
    private readonly           string _searchText;

    #endregion
    #region Constructor

    public FilmLayerDefinitionSelectMaterialDialogRefractiveIndexDatabaseIndexListItemViewModel(FilmLayerDefinitionSelectMaterialDialogRefractiveIndexDatabaseIndexEntry model, string searchText)
    {
        this.Model = model;
        _searchText = searchText;
        SelectCommand = new RelayCommand(Select);
    }

    #endregion
}

#endregion
