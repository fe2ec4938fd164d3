using CALREFEN.Common;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
    /// <summary>
    /// This view model represents a property item which can be expanded and collapsed in a list.
    /// </summary>
    public class PropertyListExpandableItemViewModel : PropertyListItemViewModel
    {
        private bool _isExpanded;

        /// <summary>
        /// Gets or sets a value whether the property item is expanded in a list.
        /// </summary>
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (value == _isExpanded) return;
                _isExpanded = value;
                OnPropertyChanged();
                // The enabled state of both commands depends on IsExpanded, so they are
                // reevaluated on every change.
                this.UpdateCommands(ExpandCommand, CollapseCommand);
            }
        }

        /// <summary>
        /// Gets a command to expand the property item in a list.
        /// </summary>
        public RelayCommand ExpandCommand { get; private set; }

        /// <summary>
        /// Expands the property item, i.e. sets <see cref="IsExpanded" />.
        /// </summary>
        public void Expand()
        {
            IsExpanded = true;
        }

        /// <summary>
        /// Gets a command to collapse the property item in a list.
        /// </summary>
        public RelayCommand CollapseCommand { get; private set; }

        /// <summary>
        /// Collapses the property item, i.e. resets <see cref="IsExpanded" />.
        /// </summary>
        public void Collapse()
        {
            IsExpanded = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyListExpandableItemViewModel"/> class.
        /// </summary>
        /// <param name="model">The editable model.</param>
        public PropertyListExpandableItemViewModel(IProperty model) : base(model, true)
        {
            // Each command can run only in the opposite state, so at any time exactly one of them
            // is enabled.
            ExpandCommand = new RelayCommand(Expand, () => !IsExpanded);
            CollapseCommand = new RelayCommand(Collapse, () => IsExpanded);
        }
    }
}
