/*
 * Property row whose value is a ScriptPartCollection, edited through a dialog. CollectionValue is
 * a typed view of Value, and OnValueChanged announces it so bindings on it refresh.
 */
using CALREFEN.Common;
using CALREFEN.Math.Calculation.Formula;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Dialogs;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

public class ScriptPartCollectionPropertyViewModel : PropertyListItemViewModel
{
	public virtual ScriptPartCollection CollectionValue
	{
		get
		{
			return (ScriptPartCollection)Value;
		}
		set
		{
			Value = value;
		}
	}

	public RelayCommand EditCommand { get; private set; }

	private void Edit()
	{
		base.List.Parent.DialogHost.ShowDialog(new ScriptPartCollectionEditDialogViewModel(this));
	}

	public ScriptPartCollectionPropertyViewModel(IProperty model)
		: base(model)
	{
		EditCommand = new RelayCommand(Edit);
	}

	protected override void OnValueChanged()
	{
		OnPropertyChanged("CollectionValue");
	}
}
