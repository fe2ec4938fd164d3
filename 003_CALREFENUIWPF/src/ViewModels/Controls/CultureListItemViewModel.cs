/*
 * Wraps one CultureInfo as a list entry: the header is the culture's IETF tag as localizable text,
 * and the command makes this culture the current culture of the selector that owns the list.
 */
using System.Globalization;
using System.Windows.Input;
using CALREFEN.UI;
using CALREFEN.UI.Base;
using CALREFEN.Babel;

namespace CALREFEN.UI.WPF.ViewModels.Controls;

public class CultureListItemViewModel : ListItemViewModelBase<CultureListViewModel, CultureListItemViewModel>
{
	#region Display usage members

	public CultureInfo Model { get; private set; }

	private LazyLocalizationString _header = default!;
	public LazyLocalizationString Header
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

	public ICommand Command { get; private set; }

	#endregion

	#region ListItemViewModelBase implementation

	public CultureListItemViewModel(CultureInfo model)
	{
		Model = model;
		Header = new LazyLocalizationString(Model.IetfLanguageTag.ToLocalizableText());
		// List must be set by the time the command runs, because it is dereferenced without a
		// check.
		Command = new RelayCommand(() => List!.Parent.CurrentCulture = Model);
	}

	#endregion
}
