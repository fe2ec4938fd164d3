/*
 * List entry for a help document: the file path as Model, a localizable header and a key. The
 * second constructor makes a header-only entry with an empty path and no key.
 */
using System.Windows.Input;
using CALREFEN.UI.Base;
using CALREFEN.Babel;

namespace CALREFEN.UI.WPF.ViewModels.Controls;

public class HelpDocListItemViewModel : ListItemViewModelBase<HelpDocListViewModel, HelpDocListItemViewModel>
{
	#region Display usage members

	public string? Model { get; private set; }

	public string? Key { get; private set; }

	private LocalizableText? _header;
	public LocalizableText? Header
	{
		get => _header;
		private set
		{
			if (value == _header)
				return;
			_header = value;
			OnPropertyChanged(nameof(Header));
		}
	}

	public ICommand? Command { get; private set; }

	#endregion

	#region ListItemViewModelBase implementation

	public HelpDocListItemViewModel(string fileName, LocalizableText title, string key)
	{
		Model = fileName;
		Header = title;
		Key = key;
	}

	/// <summary>
	/// Key stays null for entries built this way.
	/// </summary>
	public HelpDocListItemViewModel(LocalizableText title)
	{
		Model = "";
		Header = title;
	}

	#endregion
}
