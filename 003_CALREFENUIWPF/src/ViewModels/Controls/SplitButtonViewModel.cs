/*
 * View model for a split button whose main part runs Command and shows Header and SubHeader, and
 * whose other part opens Popup. The options constructor makes picking a list item the current
 * choice: its header becomes SubHeader, its double-click command becomes Command, and that command
 * runs right away with the item's value.
 */
using System.Collections.Generic;
using System.Windows.Input;
using CALREFEN.Babel;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;

namespace CALREFEN.UI.WPF.ViewModels.Controls;

public class SplitButtonViewModel : ViewModelBase
{
	#region Name

	private string _name;

	public string Name
	{
		get { return _name; }
		set
		{
			if (value == _name) return;
			_name = value;
			OnPropertyChanged();
			// Name derives both dependents, e.g. "Save" gives a header from "SaveHeader" and the
			// background key "SaveBackgroundBrush", replacing any values set earlier.
			Header = new LazyLocalizationString((Name + "Header").ToLocalizableText());
			BackgroundKey = Name + "BackgroundBrush";
		}
	}

	#endregion //Name

	#region Header

	private LazyLocalizationString _header;

	public LazyLocalizationString Header
	{
		get { return _header; }
		set
		{
			if (value == _header) return;
			_header = value;
			OnPropertyChanged();
		}
	}

	#endregion //Header

	#region SubHeader

	private LazyLocalizationString _subHeader;

	public LazyLocalizationString SubHeader
	{
		get { return _subHeader; }
		set
		{
			if (value == _subHeader) return;
			_subHeader = value;
			OnPropertyChanged();
		}
	}

	#endregion //SubHeader

	#region ShowPopupButton

	private bool _showPopupButton = true;

	public bool ShowPopupButton
	{
		get { return _showPopupButton; }
		set
		{
			if (value == _showPopupButton) return;
			_showPopupButton = value;
			OnPropertyChanged();
		}
	}

	#endregion //ShowPopupButton

	#region BackgroundKey

	private string _backgroundKey;

	public string BackgroundKey
	{
		get { return _backgroundKey; }
		set
		{
			if (value == _backgroundKey) return;
			_backgroundKey = value;
			OnPropertyChanged();
		}
	}

	#endregion //BackgroundKey

	#region Popup

	public PopupViewModelBase Popup { get; private set; }

	#endregion //Popup

	#region Command

	private ICommand _command;

	public ICommand Command
	{
		get { return _command; }
		set
		{
			if (value == _command) return;
			_command = value;
			OnPropertyChanged();
		}
	}

	#endregion //Command

	/// <summary>
	/// Uses the given popup as is; Name, Header and Command stay unset.
	/// </summary>
	public SplitButtonViewModel(PopupViewModelBase popup)
	{
		Popup = popup;
	}

	public SplitButtonViewModel(string name, IEnumerable<SimpleListBoxItemViewModel> options)
	{
		Name = name;

		void Action(SimpleListBoxItemViewModel item)
		{
			SubHeader = item.Header;
			Command = item.LeftDoubleClickCommand;

			// The new command runs only if present and only if it accepts item.Value.
			if (Command != null && Command.CanExecute(item.Value))
			{
				Command.Execute(item.Value);
			}
		}

		SimpleListBoxPopupViewModel popup = new(options, Action);

		// Starts from whatever item the new list already has selected; with none, SubHeader and
		// Command are null.
		SubHeader = popup.SelectedItem?.Header;
		Popup = popup;
		Command = popup.SelectedItem?.LeftDoubleClickCommand;
	}
}
