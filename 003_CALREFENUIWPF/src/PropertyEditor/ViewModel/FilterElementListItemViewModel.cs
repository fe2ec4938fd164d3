/*
 * Base for one entry in a filter's element list. It holds the wrapped filter element, an
 * expand/collapse flag for the view, and the commands the view binds to. The item does not delete
 * itself: it hands itself to the owner reached through its list, and that owner removes it from
 * both the model and the list.
 */
using System.Windows.Input;
using CALREFEN.Toolkit.Product.Filter;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

public abstract class FilterElementListItemViewModel : ListItemViewModelBase<FilterElementListViewModel, FilterElementListItemViewModel>
{
    protected FilterElementListItemViewModel(FilterElement model)
    {
        ToggleIsExpandedCommand = new RelayCommand(ToggleIsExpanded);
        DeleteCommand = new RelayCommand(OnDelete);
        Model = model;
    }

    public FilterElement Model { get; private set; }

    private void OnDelete()
    {
        // The item must sit in a FilterElementListViewModel whose Parent is set, because List and
        // List.Parent are dereferenced directly.
        this.List.Parent.DeleteElement(this);
    }

    #region Public Properties

    private bool _isExpanded;
    public bool IsExpanded
    {
        get => _isExpanded;
        set
        {
            if (value == _isExpanded)
            {
                return;
            }
            _isExpanded = value;
            OnPropertyChanged();
        }
    }

    #endregion

    #region Commands

    public ICommand ToggleIsExpandedCommand { get; private set; }

    public ICommand DeleteCommand { get; private set; }

    #endregion

    #region Private Methods

    private void ToggleIsExpanded()
    {
        IsExpanded = !IsExpanded;
    }
    #endregion
}
