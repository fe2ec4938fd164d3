/*
 * Context menu for the composable tree that adds Collapse All and Expand All entries for the
 * selected node's subtree, and marks the tree modified after each editing command the base menu
 * runs. Its commands act on the tree's current SelectedItem, so they assume a selection. After
 * add, add-existing and change-type it also moves the selection to the affected node.
 */
using System;
using System.Linq;
using System.Windows.Input;
using CALREFEN.Babel;
using CALREFEN.GalmeDor.Base;
using CALREFEN.UI.Base;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class ComposableTreeContextMenuViewModel : ComposableContextMenuViewModel
    {
        private readonly ComposableTreeViewModel _tree;

        public ComposableTreeContextMenuViewModel(ComposableTreeViewModel tree)
        {
            _tree = tree;
            CollapseAllCommand = new RelayCommand(CollapseAllExecuted);
            ExpandAllCommand = new RelayCommand(ExpandAllExecuted);
        }

        public ICommand CollapseAllCommand { get; set; }

        protected virtual void CollapseAllExecuted(object parameter)
        {
            _tree.SelectedItem.CollapseAll();
        }

        public ICommand ExpandAllCommand { get; set; }

        protected virtual void ExpandAllExecuted(object parameter)
        {
            _tree.SelectedItem.ExpandAll();
        }

        protected override void AddItems()
        {
            base.AddItems();

            // With no selection, or with a leaf selected, there is nothing to collapse or expand,
            // so only the base items remain.
            if (_tree.SelectedItem == null || _tree.SelectedItem.Children.Count == 0) return;

            // The separator is added only when the base menu produced items, so these entries are
            // not preceded by a separator when they come first.
            if (Items.Count > 0) Items.Add(new ComposableContextMenuItemViewModel {IsSeparator = true});

            // Both entries can appear together: for a selected node that is expanded with
            // collapsed children, IsAnyExpanded is true at the node and IsAnyCollapsed is true at
            // a child. Leaf nodes count too, so one leaf below that was never expanded makes
            // Expand All show.
            if (IsAnyExpanded(_tree.SelectedItem)) Items.Add(new ComposableContextMenuItemViewModel {Command = CollapseAllCommand, Header = "Collapse All".ToLocalizableText()});

            if (IsAnyCollapsed(_tree.SelectedItem)) Items.Add(new ComposableContextMenuItemViewModel {Command = ExpandAllCommand, Header = "Expand All".ToLocalizableText()});
        }

        private static bool IsAnyCollapsed(ComposableTreeItemViewModel item)
        {
            return !item.IsExpanded || item.Children.Any(IsAnyCollapsed);
        }

        private static bool IsAnyExpanded(ComposableTreeItemViewModel item)
        {
            return item.IsExpanded || item.Children.Any(IsAnyExpanded);
        }

        protected override void OnAfterAddNewCommandExecuted(ObservableComposable composable)
        {
            if (_tree.SelectedItem != null)
            {
                _tree.SelectedItem.IsExpanded = true;
                // Single needs exactly one child item wrapping the new composable, and it throws
                // if that child item does not exist yet.
                var newItem = _tree.SelectedItem.Children.Single(c => c.Composable == composable);
                _tree.SelectedItem = newItem;
                _tree.IsModified = true;
            }
        }

        protected override void AddExistingCommandExecuted(object parameter)
        {
            AddExistingCommandExecutedInternal(parameter);
            _tree.SelectedItem.IsExpanded = true;
            _tree.IsModified = true;
        }

        protected override void ChangeTypeCommandExecuted(object parameter)
        {
            // The parent is read before ChangeType so that the replacement composable can be
            // looked up among its children and selected.
            var parentItem = _tree.SelectedItem.ParentItem;
            var newComposable = Composable.ChangeType(parameter, Utilities);
            var newItem = parentItem.Children.Single(c => c.Composable == newComposable);
            _tree.SelectedItem = newItem;
            _tree.IsModified = true;
        }

        protected override void MoveDownCommandExecuted(object parameter)
        {
            base.MoveDownCommandExecuted(parameter);
            _tree.IsModified = true;
        }

        protected override void MoveUpCommandExecuted(object parameter)
        {
            base.MoveUpCommandExecuted(parameter);
            _tree.IsModified = true;
        }

        protected override void RecursiveRenameCommandExecuted(object parameter)
        {
            RecursiveRenameInternal(Composable,
                () =>
                {
                    _tree.IsModified = true;
                });
        }

        protected override void RemoveCommandExecuted(object parameter)
        {
            base.RemoveCommandExecuted(parameter);
            _tree.IsModified = true;
        }

        protected override void SetIsModified()
        {
            _tree.IsModified = true;
        }
    }
}
