/*
 * Manages the ordered list of product views: each ViewSetting in Model is projected into a
 * ViewListItemViewModel through an ElementTransformer whose collection becomes Items, so edits go
 * to Model and reach Items through the transformer. The remove, rename and move commands follow
 * the same pattern: change Model, mark the Step modified, notify every sibling product page step
 * of the change, then log it on the product definition. CanMove tracks whether there is more than
 * one item.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CALREFEN.Babel;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.Dialogs;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageViewStep {
	public class ViewListViewModel : EditableListViewModelBase<ViewListViewModel, ViewListItemViewModel>, IWeakEventListener {
		private System.Collections.ObjectModel.ObservableCollection<Toolkit.Product.ViewSetting>? _model;
		/// <summary>
		/// Rebuilt whenever Model is replaced; its Collection is what Items exposes.
		/// </summary>
		private ElementTransformer<Toolkit.Product.ViewSetting, ViewListItemViewModel>? _modelTransformer;
		public System.Collections.ObjectModel.ObservableCollection<Toolkit.Product.ViewSetting>? Model {
			get => _model;
			set {
				if (value == _model) return;
				_model = value;
				_modelTransformer = _model != null
					? new ElementTransformer<Toolkit.Product.ViewSetting, ViewListItemViewModel>(_model, vs => new ViewListItemViewModel(vs), null)
					: null;
				Items = _modelTransformer?.Collection;
				this.UpdateCommands();
			}
		}

		public void Update() {
			foreach (var item in Items!) 
				item.Update();
		}

		public ProductPageViewStepViewModel Step { get; private set; }
		
		private MessageDialogHostViewModel? _dialogHost;
		public MessageDialogHostViewModel? DialogHost {
			get => _dialogHost;
			set {
				if (value == _dialogHost) return;
				_dialogHost = value;
				// Only RenameCommand depends on the dialog host, so only its can-execute state is
				// refreshed.
				this.UpdateCommands(RenameCommand);
			}
		}

		public ICommand RemoveCommand { get; private set; }

		private void Remove() {
			var selectedIndex = Items!.IndexOf(SelectedItem!);
			// Computed against the count before removal, e.g. with 3 items, removing index 2 gives
			// 1 and removing index 0 gives 0, which then holds the former second item; removing
			// the only item gives -1.
			var nextIndex = Items!.Count > selectedIndex + 1 ? selectedIndex : selectedIndex - 1;
			var itemModel = SelectedItem!.Model;
			// Taken before Model.Remove while the setting is still in Model.
			var path = Step.GetChangePath(itemModel);
			Model!.Remove(itemModel);
			Step.SetIsModified();
			if (nextIndex > -1)
				SelectedItem = Items![nextIndex];
			else SelectedRegularOrCommandItem = AddItemModel;
			UpdateCanMove();
			FireAvailableProductViewsChangedEvent();
			Step.ProductDefinition.LogRemoveItem(path);
		}

		private bool RemoveCanExecute() => SelectedItem != null;


		public ICommand RenameCommand { get; private set; }

		private void Rename() {
			// Runs only when the dialog commits a name; the old name is read before assignment so
			// siblings can be told both names.
			Action<string> commitAction = name => {
				var path = Step.GetChangePath(SelectedItem!.Model);
				var oldName = SelectedItem!.Name;
				SelectedItem!.Name = name;
				Step.SetIsModified();
				FireAvailableProductViewsChangedEvent();
				FireProductViewRenamedEvent(oldName, name);
				Step.ProductDefinition.LogRenameItem(path, name);
			};
			DialogHost!.ShowRenameNameInputDialog(MessageDialogCommonSymbol.Edit,
				"Rename View".Localize(), 
				"Please enter a new name for the view".Localize(),
				commitAction,
				SelectedItem!.Name, Model!.Where(x => x != SelectedItem.Model).Select(x => x.Name));
		}

		private bool RenameCanExecute() => DialogHost != null && SelectedItem != null;


		public ICommand MoveUpCommand { get; private set; }

		private void MoveUp() {
			var selectedIndex = Model!.IndexOf(SelectedItem!.Model);
			Model.Move(selectedIndex, selectedIndex - 1);
			Step.SetIsModified();
			FireAvailableProductViewsChangedEvent();
			// Logs the index after the move, e.g. moving up from 2 logs 1.
			Step.ProductDefinition.LogMoveItem(Step.GetChangePath(SelectedItem.Model), Model.IndexOf(SelectedItem.Model));
			this.UpdateCommands();
		}

		/// <summary>
		/// Disabled for the first item so Move never receives index -1; CanMoveDown guards the end
		/// the same way.
		/// </summary>
		private bool CanMoveUp() => SelectedItem != null && Items!.First() != SelectedItem;
		

		public ICommand MoveDownCommand { get; private set; }

		private void MoveDown() {
			var selectedIndex = Model!.IndexOf(SelectedItem!.Model);
			Model.Move(selectedIndex, selectedIndex + 1);
			Step.SetIsModified();
			FireAvailableProductViewsChangedEvent();
			Step.ProductDefinition.LogMoveItem(Step.GetChangePath(SelectedItem.Model), Model.IndexOf(SelectedItem.Model));
			this.UpdateCommands();
		}

		private bool CanMoveDown() => SelectedItem != null && Items!.Last() != SelectedItem;
		
		private bool _canMove;

		public bool CanMove {
			get => _canMove;
			private set {
				if (value == _canMove) return;
				_canMove = value;
				OnPropertyChanged(nameof(CanMove));
			}
		}

		public void UpdateCanMove() {
			CanMove = Items != null && Items.Count > 1;
		}

		public ViewListViewModel(ProductPageViewStepViewModel step) {
			Step = step;
			// Caps the list at 100 views.
			MaxNumberOfItems = 100;
			RemoveCommand = new RelayCommand(Remove, RemoveCanExecute);
			RenameCommand = new RelayCommand(Rename, RenameCanExecute);
			MoveUpCommand = new RelayCommand(MoveUp, CanMoveUp);
			MoveDownCommand = new RelayCommand(MoveDown, CanMoveDown);
		}

		/// <summary>
		/// Intentionally empty; views are not added through this list.
		/// </summary>
		protected override void AddItem() { }

		protected override void OnItemsChanged() {
			base.OnItemsChanged();
			UpdateCanMove();
			FireAvailableProductViewsChangedEvent();
		}

		internal void FireAvailableProductViewsChangedEvent() {
			// Silently skips notification while the step is not yet attached to a step list.
			if (Step == null || Step.List == null || Step.List.Items == null) return;
			foreach (var step in Step.List.Items.OfType<ProductPageStepViewModelBase>())
				step.OnProductViewsItemsChanged();
		}

		internal void FireProductViewRenamedEvent(string oldName, string newName) {
			if (Step == null || Step.List == null || Step.List.Items == null) return;
			foreach (var step in Step.List.Items.OfType<ProductPageStepViewModelBase>())
				step.OnProductViewsItemRenamed(oldName, newName);
		}

		/// <summary>
		/// Only events from Items update CanMove; every event is reported as handled.
		/// </summary>
		public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e) {
			if (sender == Items)
				UpdateCanMove();
			return true;
		}
	}
}
