/*
 * Base for lists that show their items followed by an "add" entry, both combined in
 * RegularAndCommandItems. Index 0 is a container wrapping Items, and index 1 holds AddItemModel,
 * present only while IsEditable is true. SelectedRegularOrCommandItem is the single selection over
 * both parts and is kept in step with the base SelectedItem and with the add entry's IsSelected in
 * both directions; the equality checks in the setters stop the round trips. Derived classes
 * implement AddItem and may cap the item count through MaxNumberOfItems.
 */
using System;
using System.Windows.Data;
using System.Windows.Input;
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Localization;
using CALREFEN.UI.WPF.LocalizationHelper;

namespace CALREFEN.UI.WPF.Base
{
	public abstract class EditableListViewModelBase<TList, TItem> : ListViewModelBase<TList, TItem>
		where TList : EditableListViewModelBase<TList, TItem>
		where TItem : ListItemViewModelBase<TList, TItem>
	{
		#region Add

		private bool _isEditable = true;
		public bool IsEditable
		{
			get => _isEditable;
			set
			{
				if (value == _isEditable)
					return;
				_isEditable = value;
				OnPropertyChanged();

				// Adds or removes the add entry at index 1 of the composite, the only position it
				// takes.
				if (IsEditable)
					RegularAndCommandItems.Add(AddItemModel);
				else
					RegularAndCommandItems.RemoveAt(1);
				UpdateCommands(AddItemCommand);
			}
		}

		private ViewModelBase _addItemDetails;
		public ViewModelBase AddItemDetails
		{
			get => _addItemDetails;
			set
			{
				if (value == _addItemDetails)
					return;

				_addItemDetails = value;
				OnPropertyChanged();
				AddItemModel.Details = _addItemDetails;
			}
		}
		public CompositeCollection RegularAndCommandItems { get; }
		public event EventHandler SelectedRegularOrCommandItemChanged;
		private ViewModelBase _selectedRegularOrCommandItem;
		/// <summary>
		/// When the add entry is chosen, the field is set first; setting IsSelected then fires
		/// AddItemIsSelectedChanged, and setting SelectedItem to null fires OnSelectedItemChanged.
		/// Both compute the add entry again, hit the equality check and return.
		/// </summary>
		public ViewModelBase SelectedRegularOrCommandItem
		{
			get => _selectedRegularOrCommandItem;
			set
			{
				var oldSelectedItem = _selectedRegularOrCommandItem;
				if (value == _selectedRegularOrCommandItem)
					return;

				_selectedRegularOrCommandItem = value;
				OnPropertyChanged();

				if (value is TItem item)
					SelectedItem = item;
				else if (value is EditableListAddCommandItemViewModel)
				{
					AddItemModel.IsSelected = true;
					SelectedItem = null;
				}
				else
				{
					AddItemModel.IsSelected = false;
					SelectedItem = null;
				}

				OnSelectedRegularOrCommandItemChanged(oldSelectedItem);
				InvokeSelectedRegularOrCommandItemChanged();
			}
		}

		protected virtual void OnSelectedRegularOrCommandItemChanged(ViewModelBase oldSelectedItem)
		{

		}

		private void InvokeSelectedRegularOrCommandItemChanged()
		{
			SelectedRegularOrCommandItemChanged?.Invoke(this, EventArgs.Empty);
		}

		public ICommand AddItemCommand { get; }
		public event EventHandler AddItemExecuted;
		public bool PlaceAddItemAtEnd { get; }
		protected virtual bool AddItemCanExecute()
		{
			if (!IsEditable)
				return false;

			// Missing Items counts as zero; with the default int.MaxValue limit adding is never
			// blocked, while a limit of 3 with 3 items disables it.
			var itemCount = Items?.Count ?? 0;
			return (itemCount < MaxNumberOfItems);
		}
		protected abstract void AddItem();
		/// <summary>
		/// Lets derived AddItem implementations announce a completed add.
		/// </summary>
		protected void InvokeAddItemExecuted()
		{
			AddItemExecuted?.Invoke(this, EventArgs.Empty);
		}

		private int _maxNumberOfItems = int.MaxValue;
		protected int MaxNumberOfItems
		{
			get => _maxNumberOfItems;
			set
			{
				if (value == _maxNumberOfItems)
					return;

				_maxNumberOfItems = value;
				UpdateCommands(AddItemCommand);
			}
		}

		private EditableListAddCommandItemViewModel _addItemModel;
		public EditableListAddCommandItemViewModel AddItemModel
		{
			get => _addItemModel;
			set
			{
				if (value == _addItemModel)
					return;

				// Removes the previous add entry from its slot at index 1 before the new one is
				// appended there.
				if ((_addItemModel != null) && RegularAndCommandItems.Contains(_addItemModel))
					RegularAndCommandItems.RemoveAt(1);
				_addItemModel = value;
				_addItemModel.IsSelectedChanged += AddItemIsSelectedChanged;
				if (IsEditable)
					RegularAndCommandItems.Add(AddItemModel);
				OnPropertyChanged();
			}
		}
		#endregion

		#region Constructor

		///
		/// Initializes a new instance of the <see cref="EditableListViewModelBase{TList,TItem}"/> class.
		///
		protected EditableListViewModelBase()
		{
			// Items is wrapped in a CollectionContainer so changes to the items show up in the
			// composite.
			var cc = new CompositeCollection {
				new CollectionContainer
				{
					Collection = Items
				}
			};
			RegularAndCommandItems = cc;
			AddItemCommand = new RelayCommand(AddItem, AddItemCanExecute);
			AddItemModel = new EditableListAddCommandItemViewModel(this, AddItemCommand);
		}

		protected override void OnSelectedItemChanged(TItem oldSelectedItem)
		{
			base.OnSelectedItemChanged(oldSelectedItem);
			// Non-editable lists have no add entry, so the combined selection is not updated here.
			if (!IsEditable)
				return;

			// Picking a regular item deselects the add entry, so at most one of the two is
			// selected.
			if (SelectedItem != null)
				AddItemModel.IsSelected = false;

			SelectedRegularOrCommandItem = SelectedItem ?? (AddItemModel.IsSelected ? AddItemModel : (ViewModelBase)null);
		}

		/// <summary>
		/// Rebinds the container at index 0 when Items is replaced, so the composite shows the new
		/// collection.
		/// </summary>
		protected override void OnItemsChanged()
		{
			((CollectionContainer)RegularAndCommandItems[0]).Collection = Items;
		}

		private void AddItemIsSelectedChanged(object sender, EventArgs e)
		{
			// Selecting the add entry makes it the combined selection unless a regular item is
			// selected; deselecting it leaves null.
			SelectedRegularOrCommandItem = SelectedItem ?? (AddItemModel.IsSelected ? AddItemModel : (ViewModelBase)null);
		}

		#endregion
	}
}
