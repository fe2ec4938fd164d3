/*
 * A row for an event-history case that adds the total and unacknowledged entry counts to the
 * shared case fields; Update refreshes both after the base fields.
 */
using CALREFEN.Interface;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ServiceArea
{
    public class EventHistoryInfoDiagnosticCaseListItemViewModel : DiagnosticCaseListItemViewModel
    {
        #region Properties

        private int _numberOfEntries;
        public int NumberOfEntries
        {
            get => _numberOfEntries;
            set
            {
                if (value == _numberOfEntries) return;
                _numberOfEntries = value;
                OnPropertyChanged(nameof(NumberOfEntries));
            }
        }

        private int _numberOfUnacknowledgedEntries;
        public int NumberOfUnacknowledgedEntries
        {
            get => _numberOfUnacknowledgedEntries;
            set
            {
                if (value == _numberOfUnacknowledgedEntries) return;
                _numberOfUnacknowledgedEntries = value;
                OnPropertyChanged(nameof(NumberOfUnacknowledgedEntries));
            }
        }

        #endregion

        #region constructor, Update()

        public EventHistoryInfoDiagnosticCaseListItemViewModel(EventHistoryInfoDiagnosticCase model) : base(model)
        {
        }

        public override void Update(DiagnosticCase model)
        {
            base.Update(model);
            // The cast throws InvalidCastException if the model is another case type, and it
            // succeeds while the provider returns an EventHistoryInfoDiagnosticCase for this row's
            // Id. This override also runs from the base constructor, before this class's
            // constructor body.
            var eventModel = (EventHistoryInfoDiagnosticCase)model;
            NumberOfEntries = eventModel.NumberOfEntries;
            NumberOfUnacknowledgedEntries = eventModel.NumberOfUnacknowledgedEntries;
        }

        #endregion
    }
}
