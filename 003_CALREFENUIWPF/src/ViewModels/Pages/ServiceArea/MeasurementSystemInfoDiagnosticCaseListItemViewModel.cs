/*
 * A row for a measurement-system case that adds the current product name and a running flag to the
 * shared case fields; Update copies both from the model after the base fields.
 */
using CALREFEN.Interface;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ServiceArea
{
    public class MeasurementSystemInfoDiagnosticCaseListItemViewModel : DiagnosticCaseListItemViewModel
    {
        #region Properties

        private string _currentProduct;
        public string CurrentProduct
        {
            get => _currentProduct;
            set
            {
                if (value == _currentProduct) return;
                _currentProduct = value;
                OnPropertyChanged(nameof(CurrentProduct));
            }
        }

        private bool _isRunning;
        public bool IsRunning
        {
            get => _isRunning;
            set
            {
                if (value == _isRunning) return;
                _isRunning = value;
                OnPropertyChanged(nameof(IsRunning));
            }
        }

        #endregion

        #region constructor, Update()

        public MeasurementSystemInfoDiagnosticCaseListItemViewModel(MeasurementSystemInfoDiagnosticCase model) : base(model)
        {
        }

        public override void Update(DiagnosticCase model)
        {
            base.Update(model);
            // The cast requires a MeasurementSystemInfoDiagnosticCase and throws
            // InvalidCastException otherwise. Because the base constructor calls Update, this also
            // runs during construction.
            var measurementModel = (MeasurementSystemInfoDiagnosticCase)model;
            CurrentProduct = measurementModel.CurrentProduct;
            IsRunning = measurementModel.IsRunning;
        }

        #endregion

    }
}
