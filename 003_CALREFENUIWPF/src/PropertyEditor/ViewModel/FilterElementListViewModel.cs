/*
 * Element list owned by a filter panel or a wall element. Parent is that owner, and items call it
 * to delete themselves.
 */
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;
public class FilterElementListViewModel : ListViewModelBase<FilterElementListViewModel, FilterElementListItemViewModel>
{
    public FilterElementListViewModel(IFilterListConfigurationItemViewModel parent)
    {
        Items = new UIObservableCollection<FilterElementListItemViewModel>();
        Parent = parent;
    }

    public IFilterListConfigurationItemViewModel Parent { get; private set; }
}
