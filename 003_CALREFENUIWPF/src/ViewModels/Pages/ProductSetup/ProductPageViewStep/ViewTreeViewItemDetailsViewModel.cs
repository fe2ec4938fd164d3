/*
 * Detail model behind a view entry in the view tree. It owns the result view editor for that view
 * and the commands that reorder, rename or remove the view, or move it to another window. All
 * ordering works on the subset of the tree's views in the same window and of the same live or
 * historical mode, recomputed on each access. Changes are applied to the tree's full Views list.
 * Editor changes and each command are reported back through the tree's InvokeModified.
 */
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common.UI;
using CALREFEN.Common.Utility;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.Base;
using CALREFEN.UI.ResultView;
using CALREFEN.UI.WPF.ViewModels.ResultView;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageViewStep
{
	public class ViewTreeViewItemDetailsViewModel : ViewModelBase
	{
		// Properties
		public ViewTreeViewItemViewModel Item { get; }
		public ResultViewEditorViewModel Editor { get; }
		public bool CanMove => ViewsOfSameTypeInSameWindow.Count > 1;
		public RelayCommand MoveUpCommand { get; }
		public RelayCommand MoveDownCommand { get; }
		public RelayCommand RenameCommand { get; }
		public RelayCommand RemoveCommand { get; }
		public bool CanMoveToWindow => Item.Tree.Windows.Count > 1;
		public ContextCommandsPopupViewModel MoveToWindowPopup { get; }

		// Constructors
		public ViewTreeViewItemDetailsViewModel(ViewTreeViewItemViewModel item, ViewTreeViewModel tree)
		{
			Item = item;
			_tree = tree;
			// The editor gets the historical or live view types and template selector to match the
			// view, plus the tree's shared undo, output, title, dialog and snapshot services.
			Editor = new ResultViewEditorViewModel(tree.UndoManagerProvider, Item.View.IsHistorical ? UserInterface.SupportedHistoricalViewTypes : UserInterface.SupportedLiveViewTypes, Item.View.IsHistorical, tree.OutputsCache, tree.ViewItemTitleGenerator, tree.DialogHost, Item.View.IsHistorical ? tree.HistoricalViewTemplateSelector : tree.LiveViewTemplateSelector, tree.SnapshotSupport)
						{
							IsInEditMode = tree.IsInEditMode,
							Model = Item.View,
							SupportsEditStartViaContextMenu = tree.SupportsEditStartViaContextMenu
						};
			// Editor events are forwarded to the tree, so its owner sees edits and edit requests.
			Editor.ConfigurationModified += OnEditorConfigurationModified;
			Editor.EditItemRequested += OnEditorEditItemRequested;
			MoveDownCommand = new RelayCommand(MoveDown, CanMoveDown);
			MoveUpCommand = new RelayCommand(MoveUp, CanMoveUp);
			RenameCommand = new RelayCommand(Rename);
			RemoveCommand = new RelayCommand(Remove);
			MoveToWindowPopup = new ContextCommandsPopupViewModel(OnMoveToWindowPopupBeforeOpen);
		}

		void OnEditorConfigurationModified(object sender, System.EventArgs e)
		{
			_tree.InvokeModified();
		}

		void OnEditorEditItemRequested(object sender, System.EventArgs e)
		{
			_tree.InvokeEditItemRequested();
		}

		void MoveUp()
		{
			var curIndex = ViewsOfSameTypeInSameWindow.IndexOf(Item.View);
			var curViewIndex = _tree.Views.IndexOf(Item.View);
			// Example: with Views [L1, H1, L2] in one window, moving live L2 up finds L1 before it
			// in the subset [L1, L2] and moves index 2 to 0, giving [L2, L1, H1].
			var otherViewIndex = _tree.Views.IndexOf(ViewsOfSameTypeInSameWindow[curIndex - 1]);
			_tree.Views.Move(curViewIndex, otherViewIndex);

			_tree.InvokeModified();
			UpdateCommands();
		}

		bool CanMoveUp()
		{
			return ViewsOfSameTypeInSameWindow.IndexOf(Item.View) > 0;
		}

		void MoveDown()
		{
			var curIndex = ViewsOfSameTypeInSameWindow.IndexOf(Item.View);
			var curViewIndex = _tree.Views.IndexOf(Item.View);
			// Mirrors MoveUp with the next view of the subset; CanMoveDown keeps curIndex + 1
			// within range.
			var otherViewIndex = _tree.Views.IndexOf(ViewsOfSameTypeInSameWindow[curIndex + 1]);
			_tree.Views.Move(curViewIndex, otherViewIndex);

			_tree.InvokeModified();
			UpdateCommands();
		}

		bool CanMoveDown()
		{
			return ViewsOfSameTypeInSameWindow.IndexOf(Item.View) < ViewsOfSameTypeInSameWindow.Count - 1;
		}

		void Rename()
		{
			System.Action<string> action = name =>
			{
				var windowViewState = Item.Tree.GetOrCreateWindowViewState(Item.View.Window);
				// If the renamed view is the one the window remembers as selected, the stored name
				// follows so the selection still matches.
				if(windowViewState.SelectedView == Item.View.Name)
				{
					windowViewState.SelectedView = name;
				}

				Item.View.Name = name;
				_tree.InvokeModified();
			};

			// Offers the names of the other views in the tree's selected window.
			_tree.DialogHost.ShowRenameNameInputDialog(MessageDialogCommonSymbol.Edit,
				"Rename View".Localize(),
				"Please enter a new name for the view".Localize(),
				action, Item.View.Name,
				_tree.GetViewsInSelectedWindow().Where(x => x != Item.View).Select(x => x.Name));
		}

		void Remove()
		{
			// Save information from before the removal occurs
			var curIndex = ViewsOfSameTypeInSameWindow.IndexOf(Item.View);
			// Example: removing B from [A, B, C] gives nextIndex 1, which after removal points at
			// C; removing C gives 1, now B; removing the only view gives -1.
			var nextIndex = ViewsOfSameTypeInSameWindow.Count > curIndex + 1 ? curIndex : curIndex - 1;
			// Siblings are captured before the view is removed, so the add-view entry can still be
			// found among them afterwards.
			var siblings = Item.Siblings.ToList();

			// Remove the view
			var index = _tree.Views.IndexOf(Item.View);
			_tree.Views.RemoveAt(index);

			// Select a new item
			ViewSetting afterView = nextIndex > -1 ? ViewsOfSameTypeInSameWindow[nextIndex] : null;
			if(afterView != null)
			{
				_tree.SelectAndExpandTo(_tree.ViewItems.First(x => x.View == afterView));
			}
			else
			{
				// With no view of this mode left in the window, the add-view entry of the same
				// mode is selected instead.
				_tree.SelectAndExpandTo(siblings.OfType<ViewTreeAddViewItemViewModel>().First(x => x.TemplateSelector.IsHistorical == Item.View.IsHistorical));
			}

			_tree.InvokeModified();
		}

		List<ViewSetting> ViewsOfSameTypeInSameWindow
		{
			// Builds a new list on every read, so callers always see the tree's current state.
			get { return _tree.Views.Where(x => x.Window == Item.View.Window && x.IsHistorical == Item.View.IsHistorical).ToList(); }
		}

		void OnMoveToWindowPopupBeforeOpen()
		{
			// The popup is rebuilt each time it opens, with a check on the window the view is in
			// now.
			MoveToWindowPopup.Clear();
			foreach (var window in Item.Tree.Windows)
			{
				MoveToWindowPopup.AddItem(
					new ContextCommandModel(
						new LazyLocalizationString(window.Name),
						new RelayCommand(() => MoveToWindow(window)),
						isChecked: Item.View.Window == window.Name));
			}
		}

		void MoveToWindow(WindowSetting window)
		{
			var view = Item.View;
			if(window.Name == view.Window)
			{
				return;
			}

			var tree = Item.Tree;
			var newViews = tree.Views;
			// Remove takes the view out of the tree and selects a neighbour before the view's
			// window and name are changed.
			Remove();

			// Store move information
			view.Window = window.Name; // Move the view to the window
			view.Name = NamingUtility.EnsureUniqueName(view.Name, tree.Views.Where(x => x.Window == window.Name).Select(x => x.Name)); // Ensure no ambiguous view names

			// Add to other window
			newViews.Add(view);
			// If the target window has a view tree, the moved view is selected there.
			var otherTree = tree.WindowManager.GetViewTreeForAdditionalWindowSetting(window);
			if (otherTree != null)
			{
				var otherItem = otherTree.ViewItems.First(x => x.View == view);
				otherTree.SelectAndExpandTo(otherItem);
			}
		}

		// Fields
		readonly ViewTreeViewModel _tree;
	}
}
