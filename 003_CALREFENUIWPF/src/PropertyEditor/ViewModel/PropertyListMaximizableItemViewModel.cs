/*
 * Adds maximize and minimize commands to a property row by setting or clearing the editor's
 * MaximizedProperty. ShowDefaultHeaderIfMaximized starts true, and subclasses can change it
 * through its protected setter.
 */
using CALREFEN.Common;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

public class PropertyListMaximizableItemViewModel : PropertyListItemViewModel
{
	public RelayCommand MaximizeCommand { get; private set; }

	public void Maximize()
	{
		base.List.Parent.MaximizedProperty = this;
	}

	public RelayCommand MinimizeCommand { get; private set; }

	public void Minimize()
	{
		base.List.Parent.MaximizedProperty = null;
	}

	public bool ShowDefaultHeaderIfMaximized { get; protected set; }

	public PropertyListMaximizableItemViewModel(IProperty model)
		: base(model)
	{
		ShowDefaultHeaderIfMaximized = true;
		MaximizeCommand = new RelayCommand(Maximize);
		MinimizeCommand = new RelayCommand(Minimize);
	}
}
