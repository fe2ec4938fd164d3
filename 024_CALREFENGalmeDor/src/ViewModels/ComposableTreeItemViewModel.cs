/*
 * Tree node view model wrapping one ObservableComposable. Child nodes mirror the composable's
 * ChildComponents through a transformer that builds a node for each child, with this node as
 * parent and the same tree. Enabled state flows downward as parent-enabled AND composable-enabled.
 * A modified flag set to true flows up to the tree, while clearing it flows down. Selection is
 * read from the tree, which calls NotifyIsSelectedChanged when it changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using CALREFEN.Driver;
using CALREFEN.Driver.Constants;
using CALREFEN.GalmeDor.Base;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class ComposableTreeItemViewModel : ViewModelBase, IWeakEventListener
    {
        private readonly ObservableComposableTransformer<ComposableTreeItemViewModel> _childrenTransformer;
        private bool _isExpanded;
        private bool _isInEditMode;
        private bool _isEnabled;
        private bool _isModified;
        private DeviceAvailableState _isAvailable;

        public ComposableTreeViewModel Tree { get; private set; }
        public ComposableTreeItemViewModel ParentItem { get; private set; }

        public ObservableComposable Composable { get; private set; }

        public ObservableCollection<ComposableTreeItemViewModel> Children => _childrenTransformer.Collection;
        
        /// <summary>
        /// Pre-order walk: this node first, then each child's subtree. It descends only when
        /// Children is a UIObservableCollection, and it iterates a locked snapshot so the
        /// collection can change while a walk on another thread is in progress.
        /// </summary>
        public IEnumerable<ComposableTreeItemViewModel> EnumerateChildrenDepthFirst()
        {
            yield return this;
            if (Children is UIObservableCollection<ComposableTreeItemViewModel> observable)
            {
                foreach (var childItem in observable.ToArrayLocked().SelectMany(i => i.EnumerateChildrenDepthFirst()))
                {
                    yield return childItem;
                }
            }
        }

        public bool IsSelected => Tree.SelectedItem == this;

        internal void NotifyIsSelectedChanged()
        {
            OnPropertyChanged(nameof(IsSelected));
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (value == _isExpanded) return;
                _isExpanded = value;
                OnPropertyChanged();
            }
        }

        public void CollapseAll()
        {
            IsExpanded = false;
            foreach (var child in Children)
            {
                child.CollapseAll();
            }
        }

        public void ExpandAll()
        {
            IsExpanded = true;
            foreach (var child in Children)
            {
                child.ExpandAll();
            }
        }

        public bool IsInEditMode
        {
            get => _isInEditMode;
            set
            {
                if (value == _isInEditMode) return;
                _isInEditMode = value;
                OnPropertyChanged();
            }
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (value == _isEnabled) return;
                _isEnabled = value;
                OnPropertyChanged();
                // Children recompute only when this value actually changes, because a child whose
                // value stays the same returns early and does not cascade further.
                foreach (var child in Children) child.UpdateIsEnabled();
            }
        }

        void UpdateIsEnabled()
        {
            // Example: a disabled parent and an enabled composable give false. The root has no
            // parent and uses only its composable's flag.
            IsEnabled = (ParentItem?.IsEnabled ?? true) && Composable.IsEnabled;
        }

        public bool IsModified
        {
            get => _isModified;
            set
            {
                if (value == _isModified) return;
                _isModified = value;
                OnPropertyChanged();

                // Setting true reports the change to the tree. Setting false clears every
                // descendant, which is how the tree's reset reaches all nodes through RootItem.
                if (IsModified)
                {
                    Tree.IsModified = true;
                }
                else
                {
                    foreach (var child in Children) child.IsModified = false;
                }
            }
        }

        public DeviceAvailableState IsAvailable
        {
            get => _isAvailable;
            internal set
            {
                if (value == _isAvailable) return;
                _isAvailable = value;
                OnPropertyChanged();
            }
        }
        
        public ComposableTreeItemViewModel(ComposableTreeViewModel tree,
            ComposableTreeItemViewModel parentItem,
            ObservableComposable composable)
        {
            Tree = tree;
            ParentItem = parentItem;
            Composable = composable;
            // The transformer is created before UpdateIsEnabled below, so any children built now
            // read this node's IsEnabled while it is still false. The cascade in the IsEnabled
            // setter corrects them once this node becomes enabled.
            _childrenTransformer = new ObservableComposableTransformer<ComposableTreeItemViewModel>(
                Composable.ChildComponents,
                c => new ComposableTreeItemViewModel(tree, this, c), null);
            // Weak listening means the composable's event does not keep this node alive, and only
            // IsEnabled changes are delivered.
            PropertyChangedEventManager.AddListener(composable, this, nameof(Base.ObservableComposable.IsEnabled));
            UpdateIsEnabled();
        }

        public override string ToString()
        {
            return Composable.Composable.ToString();
        }

        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // Any other manager or property is accepted but ignored.
            if (managerType != typeof(PropertyChangedEventManager)) return true;
            if (((PropertyChangedEventArgs)e).PropertyName == nameof(Base.ObservableComposable.IsEnabled))
            {
                UpdateIsEnabled();
            }
            return true;
        }
    }
}
