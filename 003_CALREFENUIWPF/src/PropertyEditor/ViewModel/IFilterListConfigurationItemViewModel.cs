/*
 * Contract exposing a FilterListViewModel and deleting a FilterElementListItemViewModel.
 */
namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

public interface IFilterListConfigurationItemViewModel
{
    void DeleteElement(FilterElementListItemViewModel item);
    FilterListViewModel List { get; }
}
