/*
 * A popup listing the given options; each change of the list's selection closes the popup and
 * hands the newly selected item to the callback.
 */
using System;
using System.Collections.Generic;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;

namespace CALREFEN.UI.WPF.ViewModels.Controls;

public class SimpleListBoxPopupViewModel : PopupViewModelBase
{
	private readonly Action<SimpleListBoxItemViewModel> _action;

	public SimpleListBoxViewModel ListBox { get; private set; }

	public SimpleListBoxItemViewModel SelectedItem => ListBox.SelectedItem;

	public SimpleListBoxPopupViewModel(IEnumerable<SimpleListBoxItemViewModel> options, Action<SimpleListBoxItemViewModel> action)
	{
		_action = action;

		ListBox = new SimpleListBoxViewModel
		          {
				Items = new UIObservableCollection<SimpleListBoxItemViewModel>(options)
		          };

		ListBox.SelectedItemChanged += OnListBoxSelectedItemChanged;
	}

	private void OnListBoxSelectedItemChanged(object sender, EventArgs e)
	{
		// Closing comes before the callback, so the callback runs with the popup already closed; a
		// null callback is skipped.
		Close();
		_action?.Invoke(ListBox.SelectedItem);
	}
}
