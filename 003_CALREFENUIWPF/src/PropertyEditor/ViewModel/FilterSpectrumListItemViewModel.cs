/*
 * List entry for a spectrum element. It only narrows Model to FilterSpectrumElement and inherits
 * expand and delete.
 */
using CALREFEN.Toolkit.Product.Filter;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;
public class FilterSpectrumListItemViewModel : FilterElementListItemViewModel
{
    public FilterSpectrumListItemViewModel(FilterSpectrumElement model) : base(model)
    {
        Model = model;
    }

    public FilterSpectrumElement Model { get; private set; }
}
