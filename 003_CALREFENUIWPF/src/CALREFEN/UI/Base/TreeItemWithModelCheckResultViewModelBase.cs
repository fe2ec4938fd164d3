/*
 * Holds a tree item's own error and warning flags, which are set from outside, and two derived
 * flags for the items below it. UpdateHasSubItemsWithErrorsOrWarnings recomputes the derived flags
 * bottom-up through the whole subtree, so it has to run after the own flags change; no setter here
 * calls it.
 */
using System.Linq;

namespace CALREFEN.UI.Base
{
    /// <summary>
    /// Tree item that shows whether its model check found errors or warnings, in itself or below it.
    /// </summary>
    public abstract class TreeItemWithModelCheckResultViewModelBase<TTree, TItem> : TreeItemViewModelBase<TTree, TItem>
        where TTree : TreeViewModelBase<TTree, TItem>
        where TItem : TreeItemWithModelCheckResultViewModelBase<TTree, TItem>
    {
        private bool _hasErrors;
        private bool _hasWarnings;
        private bool _hasSubItemsWithErrors;
        private bool _hasSubItemsWithWarnings;

        public bool HasErrors
        {
            get => _hasErrors;
            set
            {
                if (value == _hasErrors)
                    return;
                _hasErrors = value;
                OnPropertyChanged();
            }
        }

        public bool HasWarnings
        {
            get => _hasWarnings;
            set
            {
                if (value == _hasWarnings)
                    return;
                _hasWarnings = value;
                OnPropertyChanged();
            }
        }

        public bool HasSubItemsWithErrors
        {
            get => _hasSubItemsWithErrors;
            // Only the recursive update sets this, so it reflects the flags as they stood at the
            // last update.
            private set
            {
                if (value == _hasSubItemsWithErrors)
                    return;
                _hasSubItemsWithErrors = value;
                OnPropertyChanged();
            }
        }

        public bool HasSubItemsWithWarnings
        {
            get => _hasSubItemsWithWarnings;
            private set
            {
                if (value == _hasSubItemsWithWarnings)
                    return;
                _hasSubItemsWithWarnings = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Sets HasSubItemsWithErrors and HasSubItemsWithWarnings from the flags of all items below
        /// this one, updating those first.
        /// </summary>
        public void UpdateHasSubItemsWithErrorsOrWarnings()
        {
            // A null SubItems counts as no sub-items, which leaves both derived flags false.
            var subItems = SubItems?.ToList() ?? new System.Collections.Generic.List<TItem>();
            // Children are updated first so their derived flags are current when this level reads
            // them.
            foreach (var item in subItems)
                item.UpdateHasSubItemsWithErrorsOrWarnings();

            // Example: a child without errors whose own child has HasErrors gets
            // HasSubItemsWithErrors true, and through it so does this item.
            HasSubItemsWithErrors = subItems.Any(x => x.HasErrors || x.HasSubItemsWithErrors);
            HasSubItemsWithWarnings = subItems.Any(x => x.HasWarnings || x.HasSubItemsWithWarnings);
        }
    }
}
