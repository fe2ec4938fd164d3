/*
 * Base for the entries of the filter list (the filter panels and the preview), giving each a label
 * localized from a key.
 */
using CALREFEN.Babel;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

/// <summary>
/// Represent a filter list item view model
/// </summary>
public abstract class FilterListItemViewModel : ListItemViewModelBase<FilterListViewModel, FilterListItemViewModel>, ILocalizableViewModel
{
    #region Private Fields

    private string? _label;
    private string _labelKey;

    #endregion

    #region Initializing and Disposing

    protected FilterListItemViewModel(string labelKey)
    {
        // Going through the setter makes construction localize Label at once. A null key matches
        // the null field, so the setter returns early and Label stays null.
        LabelKey = labelKey;
    }

    #endregion

    #region Public Properties

    public string? Label
    {
        get => _label;
        set
        {
            if (value == _label)
            {
                return;
            }
            _label = value;
            OnPropertyChanged();
        }
    }
    
    public string LabelKey
    {
        get => _labelKey;
        set
        {
            if (value == _labelKey)
            {
                return;
            }
            _labelKey = value;
            OnPropertyChanged();
            Localize();
        }
    }

    #endregion

    #region Public Methods

    public void Localize()
    {
        // A null or empty key leaves Label unchanged. Calling Localize again refreshes Label from
        // the same key.
        if (!string.IsNullOrEmpty(LabelKey))
        {
            Label = LabelKey.Localize();
        }
    }

    #endregion
}
