/*
 * Keeps the category choices for the event list filter: one catch-all entry with a null value,
 * plus one entry per category seen, each counting the events registered under it. The owning list
 * calls RegisterEvent and UnregisterEvent as rows come and go, and UnregisterAllEvents when it
 * empties. An entry whose count reaches zero stays in the list until the selection moves away from
 * it, and only then is it removed.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using CALREFEN.Toolkit;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages.EventHistory;

public class CategoryChoiceListViewModel : ViewModelBase
{
	private readonly CollectionViewSource _viewSource;
	private CategoryChoiceListItemViewModel? _selectedItem;

	public UIObservableCollection<CategoryChoiceListItemViewModel> Items { get; private set; }

	public ICollectionView ItemsView => _viewSource.View;

	public CategoryChoiceListItemViewModel? SelectedItem
	{
		get => _selectedItem;
		set
		{
			if (ReferenceEquals(value, _selectedItem))
				return;

			var oldSelectedItem = _selectedItem;
			_selectedItem = value;
			OnPropertyChanged();

			// A category entry left with no events is removed only when the selection leaves it,
			// so it is not pulled out while selected. The catch-all entry, with its null Value, is
			// never removed here.
			if (oldSelectedItem != null &&
				oldSelectedItem.Value != null &&
				oldSelectedItem.ItemCount == 0)
				Items.Remove(oldSelectedItem);
		}
	}

	public CategoryChoiceListViewModel()
	{
		Items = new UIObservableCollection<CategoryChoiceListItemViewModel>
		{
			new(null, true, this)
		};

		_viewSource = new CollectionViewSource { Source = Items };
		// Ascending sort on Value puts the null-valued catch-all entry first.
		_viewSource.SortDescriptions.Add(new SortDescription(nameof(CategoryChoiceListItemViewModel.Value), ListSortDirection.Ascending));

		SelectedItem = Items[0];
	}

	internal void RegisterEvent(SystemEvent systemEvent)
	{
		var category = systemEvent.Category;

		if (category == null)
			return;

		// Categories match by string equality. A known category has its count raised by one, and a
		// new one is added with a count of 1.
		var cfi = Items.FirstOrDefault(cfi => cfi.Value == category);

		if (cfi != null)
			cfi.ItemCount++;
		else
		{
			Items.Add(new CategoryChoiceListItemViewModel(category, systemEvent.CategoryNeedsLocalization, this)
			{
				ItemCount = 1
			});
		}
	}

	internal void UnregisterEvent(SystemEvent systemEvent)
	{
		var category = systemEvent.Category;

		if (category != null)
		{
			// First throws unless a matching entry exists, so an event must have been registered
			// before it is unregistered. The entry stays in Items even when its count drops to
			// zero.
			var cfi = Items.First(cfi => cfi.Value == category);

			cfi.ItemCount--;
		}
	}

	internal void UnregisterAllEvents()
	{
		foreach (var cfi in Items)
			cfi.ItemCount = 0;
	}
}
