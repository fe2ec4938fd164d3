/*
 * Holds the state behind a composable tree view: the root node, the selection, a modified flag and
 * the tree's context menu. Assigning RootComposable rebuilds the whole node tree, then expands and
 * selects its root. The SelectedItem setter then drives edit mode, selection notifications,
 * SelectedComposable and the context menu's target. Utilities and IsEditable are forwarded to the
 * context menu created in the constructor.
 */
using System;
using System.Linq;
using CALREFEN.Driver;
using CALREFEN.GalmeDor.Base;
using CALREFEN.UI.Base;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class ComposableTreeViewModel : ViewModelBase
    {
        private ComposableUtilities _utilities;
        private bool _isEditable = true;

        private ObservableComposable _rootComposable;
        private ComposableTreeItemViewModel _selectedItem;
        private bool _isModified;

        public ComposableUtilities Utilities
        {
            get => _utilities;
            set
            {
                if (value == _utilities) return;
                _utilities = value;
                OnPropertyChanged();
                if (ContextMenu != null) ContextMenu.Utilities = _utilities;
            }
        }

        public ObservableComposable RootComposable
        {
            get => _rootComposable;
            set
            {
                if (value == _rootComposable) return;
                _rootComposable = value;
                // A new root node is built on every change, so the expansion, selection and
                // modified flags of the old nodes are discarded.
                RootItem = value == null ? null : new ComposableTreeItemViewModel(this, null, value);
                if (RootItem != null) RootItem.IsExpanded = true;
                // Single-element array for bindings that need a collection of top-level items; it
                // is null when there is no root.
                RootItemInArray = RootItem == null ? null : new[] { RootItem };
                OnPropertyChanged();
                OnPropertyChanged(nameof(RootItem));
                OnPropertyChanged(nameof(RootItemInArray));
                SelectedItem = RootItem;
            }
        }

        public ComposableTreeItemViewModel RootItem { get; private set; }

        public ComposableTreeItemViewModel[] RootItemInArray { get; private set; }

        public ObservableComposable SelectedComposable { get; private set; }

        public ComposableTreeItemViewModel SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (value == _selectedItem) return;
                var perviouslySelectedItem = _selectedItem;
                _selectedItem = value;
                OnPropertyChanged();

                if (perviouslySelectedItem != null)
                {
                    // Leaving a node ends its edit mode. Both the old and new nodes raise
                    // IsSelected, since that property is computed from this field.
                    perviouslySelectedItem.IsInEditMode = false;
                    perviouslySelectedItem.NotifyIsSelectedChanged();
                }

                _selectedItem?.NotifyIsSelectedChanged();

                var selectedComposable = _selectedItem?.Composable;
                // If both nodes wrap the same composable, the setter returns here and leaves
                // SelectedComposable and the context menu's context unchanged.
                if (SelectedComposable == selectedComposable) return;
                SelectedComposable = selectedComposable;
                OnPropertyChanged(nameof(SelectedComposable));

                if (ContextMenu == null) return;
                if (SelectedItem != null)
                {
                    // The parent composable is null for the root node.
                    ContextMenu.SetContext(SelectedItem.Composable, SelectedItem.ParentItem?.Composable);
                }
                else
                {
                    ContextMenu.SetContext(null, null);
                }
            }
        }

        public ComposableContextMenuViewModel ContextMenu { get; private set; }

        public bool IsEditable
        {
            get => _isEditable;
            set
            {
                if (value == _isEditable) return;
                _isEditable = value;
                OnPropertyChanged();
                ContextMenu.IsEditable = _isEditable;
            }
        }

        public bool IsModified
        {
            get => _isModified;
            set
            {
                if (value == _isModified) return;
                _isModified = value;
                OnPropertyChanged();
                // Only clearing cascades: the root clears its descendants recursively, while
                // setting true leaves the nodes as they are.
                if (!IsModified && RootItem != null) RootItem.IsModified = false;
            }
        }

        public ComposableTreeViewModel()
        {
            ContextMenu = new ComposableTreeContextMenuViewModel(this);
        }

        internal ComposableTreeItemViewModel[] GetDevicesAsArray()
        {
            // Depth-first list of nodes whose composable implements IDevice. With no root the
            // result is an empty array, not null.
            return RootItem?.EnumerateChildrenDepthFirst().Where(x => x.Composable.Composable is IDevice).ToArray()
                   ?? Array.Empty<ComposableTreeItemViewModel>();
        }
    }
}
