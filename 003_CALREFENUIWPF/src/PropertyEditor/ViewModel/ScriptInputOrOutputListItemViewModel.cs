/*
 * Row for one ScriptInputOrOutput showing its name and a localized description of its type. Index
 * records the row's position so the list can restore the selection after rebuilding. A double
 * click runs the command it was given, which the list sets to the parent's edit command.
 */
using System.Windows.Input;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Math.Calculation.Formula;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

public class ScriptInputOrOutputListItemViewModel : ListItemViewModelBase<ScriptInputOrOutputListViewModel, ScriptInputOrOutputListItemViewModel>
{
	private LazyLocalizationString _name;

	private LazyLocalizationString _info;

	public ScriptInputOrOutput Model { get;  private set; }

	public int Index { get;  private set; }

	public LazyLocalizationString Name
	{
		get
		{
			return _name;
		}
		set
		{
			if (value == _name)
			{
				return;
			}
			_name = value;
			OnPropertyChanged("Name");
		}
	}

	public LazyLocalizationString Info
	{
		get
		{
			return _info;
		}
		set
		{
			if (value == _info)
			{
				return;
			}
			_info = value;
			OnPropertyChanged("Info");
		}
	}

	public void Update(ScriptInputOrOutput model)
	{
		Model = model;
		Name = new LazyLocalizationString(Model.Name);
		// The type's enum description is turned into localizable text, so the shown info follows
		// the UI language.
		Info = EnumDescriptionReflector.GetDescription(Model.Type, true).ToLocalizableText();
	}

	public ScriptInputOrOutputListItemViewModel(ScriptInputOrOutput model, int index, ICommand doubleClickCommand)
	{
		Index = index;
		Update(model);
		LeftDoubleClickCommand = doubleClickCommand;
	}
}
