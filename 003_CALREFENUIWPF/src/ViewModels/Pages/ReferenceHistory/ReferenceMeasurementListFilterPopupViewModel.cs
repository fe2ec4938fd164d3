/*
 * Keeps the three reference history filters (type, validity, acceptance) edited in a property
 * editor popup and reports every change through a callback. The chosen values live in static
 * fields, so a newly created popup starts from the last selection. The constructor seeds the
 * editor from those statics and binds the three editor rows by property name. Each edit copies all
 * three editor values back into the statics, recomputes AnyFilterActive and then invokes the
 * callback.
 */
using CALREFEN.Toolkit.Model;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.PropertyEditor.ViewModel;
using System;
using System.ComponentModel;
using System.Linq;


namespace CALREFEN.UI.WPF.ViewModels.Pages.ReferenceHistory
{
    public class ReferenceMeasurementListFilterPopupViewModel : PopupViewModelBase
    {
        #region Properties

        // These must be static to persist between dialog instances
        private static ReferenceHistoryTypeFilter       _typeFilter;
        private static ReferenceHistoryValidityFilter   _validityFilter;
        private static ReferenceHistoryAcceptanceFilter _acceptanceFilter;

        private readonly Action _onFilterChanged;

        /// <summary>
        /// Backing value for AnyFilterActive; it is only changed through the setter, which raises a
        /// notification only when the value actually flips.
        /// </summary>
        private bool _anyFilterActive;
        
        public PropertyListItemViewModel TypeFilter       { get; }
        public PropertyListItemViewModel ValidityFilter   { get; }
        public PropertyListItemViewModel AcceptanceFilter { get; }
        
        public PropertyEditorViewModel PropertyEditor { get; }

        public bool AnyFilterActive
        {
            get => _anyFilterActive;
            private set
            {
                if (value == _anyFilterActive) return;
                _anyFilterActive = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A filter counts as active when its value differs from its enum's default (zero) value.
        /// The flag is therefore true as soon as any one of the three is non-default.
        /// </summary>
        private void UpdateAnyFilterActive()
        {
            AnyFilterActive = 
                _typeFilter       != default ||
                _validityFilter   != default ||
                _acceptanceFilter != default;
        }

        #endregion


        /// <summary>
        /// The callback is stored without a null check and invoked after every property edit.
        /// </summary>
        public ReferenceMeasurementListFilterPopupViewModel(Action onFilterChanged)
        {
            _onFilterChanged = onFilterChanged;

            // Create property editing control

            PropertyEditor = new PropertyEditorViewModel();

            PropertyEditor.Update(new CALREFEN.Common.IProperty[] { new SimpleProperty("ReferenceHistoryTypeFilter",       _typeFilter),
                                  new SimpleProperty("ReferenceHistoryValidityFilter",   _validityFilter),
                                  new SimpleProperty("ReferenceHistoryAcceptanceFilter", _acceptanceFilter) });

            PropertyEditor.PropertyModified += OnPropertyEditorPropertyModified;

            // First throws if a name does not match one passed to Update above, so these strings
            // must stay in sync.
            TypeFilter       = PropertyEditor.Properties.First(x => x.Model.Name == "ReferenceHistoryTypeFilter");
            ValidityFilter   = PropertyEditor.Properties.First(x => x.Model.Name == "ReferenceHistoryValidityFilter");
            AcceptanceFilter = PropertyEditor.Properties.First(x => x.Model.Name == "ReferenceHistoryAcceptanceFilter");

            UpdateAnyFilterActive();
        }

        
        /// <summary>
        /// All three values are read back whatever property changed; the casts assume the editor
        /// keeps the enum types it was seeded with. The static state and the flag are updated
        /// before the callback, so the callback already sees the new filters.
        /// </summary>
        private void OnPropertyEditorPropertyModified(object sender, PropertyChangedEventArgs e)
        {
            _typeFilter       = (ReferenceHistoryTypeFilter)      TypeFilter      .Value;
            _validityFilter   = (ReferenceHistoryValidityFilter)  ValidityFilter  .Value;
            _acceptanceFilter = (ReferenceHistoryAcceptanceFilter)AcceptanceFilter.Value;

            UpdateAnyFilterActive();

            _onFilterChanged();
        }
    }
}
