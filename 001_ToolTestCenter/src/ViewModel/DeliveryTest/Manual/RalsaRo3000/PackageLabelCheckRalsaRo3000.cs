/*
 * Checks a scanned package label against the device under test. A new 1D barcode value is parsed,
 * and when it is valid, a runner compares the serial number taken from it with the one already
 * held in the workflow data context. A mismatch shows an error and leaves the page waiting for
 * another scan. A match marks success, updates the protocol and starts task evaluation. On
 * activation, a barcode already stored in the data context is fed through the same property, so it
 * is checked without a new scan.
 */
using CALREFEN.Babel;
using CALREFEN.UI.Base;
using System;
using Tool.TestCenter.Core.SerialNumber;

using Tool.TestCenter.Tests.PackLabelCheck;
using Tool.TestCenter.Workflow;
using Tool.TestCenter.Workflow.Tasks;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.Core.BarCode;

namespace Tool.TestCenter.ViewModel.DeliveryTest.Manual.RalsaRo3000
{
    [TaskName("PackLabelCheck_HL3000")]
    public class PackageLabelCheckRalsaRo3000 : ContentViewModelBase
    {
        private string _serialNumberPackageLabel;
        private string _barCode1D;

        public PackageLabelCheckRalsaRo3000() : base()
        {
            _barCode1D = string.Empty;
        }

        protected override void InitializeNavigationViewModel()
        {
            AddOnRequestSummaryPageNavigationButton();
        }

        private void ExecuteRunner()
        {
            TestCenterWorkflowControllerBase workflow = GetWorkflowController();
            TcTaskPackLabelCheckHl3000 task = GetTask();

            // The label serial is the value CheckIfApplyMustBeExecuteBarCode stored in
            // SerialNumberPackageLabel just before calling this method.
            SerialNumberModel serialNumberPackageLabel = new SerialNumberModel(SerialNumberPackageLabel);

            LogInfo($"Starting PackLabelCheckHarveltLab3000Runner snPackLabel={serialNumberPackageLabel.GetValue()}, dController.SerialNumber={workflow.DataContext.SerialNumber.GetValue()}");
            PackLabelCheckHarveltLab3000Runner test = new PackLabelCheckHarveltLab3000Runner(serialNumberPackageLabel, workflow.DataContext.SerialNumber);

            // On a mismatch, IsSuccess is left unchanged and evaluation is not started.
            if(!test.Execute())
            {
                LazyLocalizationString errorMessage = (LazyLocalizationString)"Seriennummern stimmen nicht überein. Falsche Verpackung oder falsches Gerät.".ToLocalizableText();
                AssignErrorMessage(errorMessage, true);
                return;
            }

            IsSuccess = true;
            // The protocol update and the task evaluation happen only on a match, in this order.
            task.TryUpdateProtocolForPdfAndIni(IsSuccess);
            StartTCTaskEvaluation();
        }

        public new TcTaskPackLabelCheckHl3000 GetTask()
        {
            return base.GetTask() as TcTaskPackLabelCheckHl3000;
        }

        public override void OnActivate()
        {
            // Only a non-empty stored barcode is assigned, and assigning it runs the setter and so
            // the whole check.
            string bc1d = GetWorkflowController().DataContext.BarCode1DPackageLabel;
            if (!string.IsNullOrEmpty(bc1d))
            {
                BarCode1D = bc1d;
            }
            LogInfo("OnActivate BarCode1D=" + BarCode1D);
        }

        protected override void OnResetData()
        {
            // Clearing BarCode1D goes through its setter, so the barcode check also runs with the
            // empty string.
            BarCode1D = string.Empty;
            SerialNumberPackageLabel = string.Empty;
            this.ActionRunning = false;
            IsSuccess = false;
            SetFocusToConfiguredControl();
        }

        private void CheckIfApplyMustBeExecuteBarCode(string barCode)
        {
            BarCodeJdPackageLabel bcPackageLabel = new BarCodeJdPackageLabel(barCode);
            // The previous error is cleared before validation, so even an invalid barcode removes
            // an old mismatch message.
            ResetErrorDisplay();
            if(!bcPackageLabel.IsValid())
                return;

            // The serial number comes from GetSerialNumberLength10 of the parsed label, not from
            // the raw barcode.
            SerialNumberPackageLabel = bcPackageLabel.GetSerialNumberLength10();
            ExecuteRunner();
        }

        protected override void OnClearInput()
        {
            BarCode1D = string.Empty;
            base.OnClearInput();
        }

        public string BarCode1D
        {
            get { return _barCode1D; }
            set
            {
                // An equal value returns early, so rescanning the same barcode does not repeat the
                // check. A null current value always counts as a change.
                if (_barCode1D?.Equals(value) ?? false)
                    return;

                _barCode1D = value;
                OnPropertyChanged("BarCode1D");

                CheckIfApplyMustBeExecuteBarCode(value);
            }
        }

        public string SerialNumberPackageLabel
        {
            get { return _serialNumberPackageLabel; }
            set
            {
                if (_serialNumberPackageLabel?.Equals(value) ?? false)
                    return;

                _serialNumberPackageLabel = value;
                OnPropertyChanged("SerialNumberPackageLabel");
            }
        }
    }
}
