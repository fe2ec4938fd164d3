/*
 * Holds property rows; Parent gives them the editor's dialog host, localization settings and
 * filtering.
 */
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

public class PropertyListViewModel : ListViewModelBase<PropertyListViewModel, PropertyListItemViewModel>
{
	public PropertyEditorViewModel Parent { get; private set; }

	public PropertyListViewModel(PropertyEditorViewModel parent)
	{
		Parent = parent;
	}
}
