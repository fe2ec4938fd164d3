namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
    /// <summary>
    /// This view model represents a property editor with a popup overlay to show details of the current selected
    /// property.
    /// </summary>
    public class PropertyEditorWithDetailsPopupViewModel : CALREFEN.UI.Base.ViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyEditorWithDetailsPopupViewModel"/> class.
        /// </summary>
        public PropertyEditorWithDetailsPopupViewModel()
        {
            // default sorting for calculator
            Properties = new PropertyEditorViewModel() { SortComparism = PropertyEditorViewModel.NaturalSortComparison };
            // The popup follows the list selection; it is shown or hidden on every change of
            // selection.
            Properties.PropertyList.SelectedItemChanged += OnPropertyListSelectedItemChanged;
            PropertyDetailsPopup = new PropertyDetailsPopupViewModel();
        }

        /// <summary>
        /// Gets the properties.
        /// </summary>
        public PropertyEditorViewModel Properties { get; }

        /// <summary>
        /// Gets the property details popup interface.
        /// </summary>
        public PropertyDetailsPopupViewModel PropertyDetailsPopup { get; }

        private void OnPropertyListSelectedItemChanged(object sender, System.EventArgs e)
        {
            var item = Properties.PropertyList.SelectedItem;
            if (item is null || SuppressDetailsPopup(item))
            {
                PropertyDetailsPopup.IsVisible = false;
                return;
            }

            PropertyDetailsPopup.Property = item;
            PropertyDetailsPopup.IsVisible = true;
        }

        /// <summary>
        /// Gets a value whether the popup is not shown for <paramref name="item"/>, i.e. for boolean properties without description.
        /// </summary>
        private static bool SuppressDetailsPopup(PropertyListItemViewModel item)
        {
            // Only a null description suppresses the popup; an empty description still shows it.
            return item is BooleanPropertyViewModel && item.Description == null;
        }
    }
}
