/*
 * Wraps a property whose value is a filter list in a maximizable property-list item, exposing a
 * FilterListViewModel built over that list.
 */
using CALREFEN.Common;
using CALREFEN.Toolkit.Product.Filter;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

public class FilterListPropertyViewModel : PropertyListMaximizableItemViewModel
{
    public FilterListViewModel FilterList { get; private set; }

    public FilterListPropertyViewModel(IProperty property) : base(property)
    {
        FilterList = new FilterListViewModel(this, (property.Value as FilterList)!);
    }
}
