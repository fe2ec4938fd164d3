/*
 * Represents one row of the reference history list, wrapping a quick-info summary. The icon flags,
 * rejection state and local timestamp are read live from the model. The age text is stored and
 * recomputed in Update, which both the constructor and later list refreshes call. Details is a
 * settable slot for a detail view model and notifies only when a different instance is assigned.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.Math.Calculation;
using CALREFEN.Referencing;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewModels.Pages.DeviceSettings;
using System;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ReferenceHistory
{
    public class ReferenceMeasurementListItemViewModel : ListItemViewModelBase<ReferenceMeasurementListViewModel, ReferenceMeasurementListItemViewModel>
    {
        private LazyLocalizationString _age;
        private ReferenceMeasurementDetailsViewModel _details;


        public ReferenceMeasurementListItemViewModel(ReferenceMeasurementQuickInfo model) => Update(model);


        #region Properties

        public ReferenceMeasurementQuickInfo Model { get; set; }

        /// <summary>
        /// The value is null while the item has no owning list, because of the null-conditional on
        /// List.
        /// </summary>
        public LocalizableText TypeName => List?.Parent.GetReferenceMeasurementTypeName(Model.ReferenceMeasurementType);

        public DateTime Timestamp => Model.Timestamp.ToLocalTime();
        
        /// <summary>
        /// Each icon flag compares the tolerance level to one constant, so the view shows the icon
        /// matching the current level.
        /// </summary>
        public bool ShowOkIcon      => Model.ToleranceLevel == ToleranceLevel.Ok;
        public bool ShowWarningIcon => Model.ToleranceLevel == ToleranceLevel.Warning;
        public bool ShowErrorIcon   => Model.ToleranceLevel == ToleranceLevel.Error;

        public bool Rejected => Model.Rejected;

        public LazyLocalizationString Age
        {
            get => _age;
            set
            {
                if (value == _age) return;
                _age = value;
                OnPropertyChanged();
            }
        }

        public ReferenceMeasurementDetailsViewModel Details
        {
            get => _details;
            set
            {
                if (ReferenceEquals(value, _details)) return;
                _details = value;
                OnPropertyChanged();
            }
        }

        #endregion

        /// <summary>
        /// Update reuses the row for a newer summary of the same entry. The age text is regenerated
        /// from the timestamp on each call, so a list refresh also refreshes the age shown.
        /// </summary>
        public void Update(ReferenceMeasurementQuickInfo model)
        {
            Model = model;
            Age   = DevicePropertiesViewModel.ReferenceTimestampToText(Model.Timestamp);
        }
    }
}
