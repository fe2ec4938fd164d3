/*
 * Holds the property shown in a details popup and, when the popup hides, clears that property from
 * its list's selection.
 */
using System;
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
    public class PropertyDetailsPopupViewModel : PopupViewModelBase
    {
        private PropertyListItemViewModel _property;

        #region Properties

        public PropertyListItemViewModel Property
        {
            get => _property;
            set
            {
                if (value == _property)
                    return;

                _property = value;
                OnPropertyChanged(nameof(Property));
            }
        }

        #endregion

        #region Methods

        protected override void OnHide()
        {
            // Captured in locals so the queued action uses the property as it was when the popup
            // hid.
            var property = Property;
            var propertyList = property.List;
            if (propertyList != null)
            {
                // Deferred to the app thread and checked again there, so an item selected in the
                // meantime stays selected.
                ThreadingOperations.BeginInvokeInAppThread(new Action(() =>
                {
                    if (propertyList.SelectedItem == property)
                        propertyList.SelectedItem = null;
                }));
            }
        }

        #endregion
    }
}
