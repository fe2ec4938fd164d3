/*
 * Handles scanning of a type-plate matrix code. Each change of MatrixCodeId starts a check that
 * waits briefly for further input. The check then runs on the application thread and validates the
 * code's length and format, its material number and its serial number. It also matches the
 * material number against the lead material number or the production order. Success stores the
 * serial number in the workflow data context and starts task evaluation, while any failure shows a
 * localized error. On activation, the lead material number is looked up from the test
 * specification and a disabled scan step is passed without scanning. A retained code is re-checked
 * when an additional profile calibration is requested.
 */
using CALREFEN.Babel;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tool.TestCenter.Core.MatrixCode;
using Tool.TestCenter.Core.SerialNumber;
using Tool.TestCenter.Core.MaterialNumber;
using Tool.TestCenter.Core.ConfigData;
using Tool.TestCenter.Tests;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.Core;
using Tool.TestCenter.Workflow;
using Tool.TestCenter.Workflow.Tasks;
using Tool.TestCenter.ViewModel.Component;

namespace Tool.TestCenter.ViewModel.DeliveryTest.Manual
{
    [TaskName("ScanTypePlateId")]
    public class ScanTypePlateIdViewModel : ContentViewModelBase
    {
        /// <summary>
        /// Signalled by every MatrixCodeId change. A pending check that sees the signal within its
        /// 200 ms wait gives up, so only the last value of a quick burst of input is validated.
        /// </summary>
        private readonly AutoResetEvent _keyboardCheckEvent = new AutoResetEvent(false);

        /// <summary>
        /// Set by TryGetAlternativeMaterialNumber when the test block defines a lead material
        /// number, and cleared by OnResetData. When it is null, only the workflow's material number
        /// check applies.
        /// </summary>
        public MaterialNumberModel LeadMatNo { get; set; }

        public ScanTypePlateIdViewModel() : base()
        { }

        protected override void InitializeNavigationViewModel()
        {
            AddOnNewDeviceNavigationButton();
            AddRepeatNavigationButton();
        }

        private void CheckIfMatrixCodeCanBeApplied(string matrixCodeId)
        {
            // SelectAll is reset on every attempt, so setting it to true again on an error is a
            // real change and raises PropertyChanged.
            SelectAll = false;
            if (string.IsNullOrEmpty(matrixCodeId)) return;
            Task.Run(() =>
            {
                try
                {
                    // For example, if "AB" arrives 50 ms after "A", the setter's Set wakes the
                    // task for "A", which returns. The new task then waits the full 200 ms and
                    // validates "AB".
                    _keyboardCheckEvent.Reset();
                    bool signalReceived = _keyboardCheckEvent.WaitOne(200);
                    if (signalReceived) return;

                    // Validation sets bound properties and workflow data, so it is marshalled to
                    // the application thread.
                    ThreadingOperations.ExecuteOrBeginInvokeInAppThread(() =>
                        {
                            // Codes longer than MatrixCodeModel.LengthOfMatrixCode are rejected
                            // before parsing, and the limit is inserted into the message.
                            if (matrixCodeId.Length > MatrixCodeModel.LengthOfMatrixCode)
                            {
                                LazyLocalizationString errorMessage = new LazyLocalizationString(string.Format("ViewScanType_MatrixCodeTooLong{0}".Localize(), MatrixCodeModel.LengthOfMatrixCode));
                                AssignErrorMessage(errorMessage, true);
                                SelectAll = true;
                                return;
                            }

                            MatrixCodeModel matrixCode = new MatrixCodeModel(matrixCodeId, null);
                            // Unlike the other errors, an invalid code does not set SelectAll.
                            if (!matrixCode.IsValid())
                            {
                                LazyLocalizationString errorMessage = new LazyLocalizationString(string.Format("ViewScanType_InvalidMatrixCode{0}".Localize(), matrixCodeId));
                                AssignErrorMessage(errorMessage, true);
                                return;
                            }
                            string materialNumberId = matrixCode.GetMaterialNumberId(false);
                            // DeviceSerial is assigned before it is validated, so a rejected
                            // serial still remains in the property.
                            this.DeviceSerial = matrixCode.GetSerialNumberId(false);
                            
                            LogInfo($"CheckIfMatrixCodeCanBeApplied MatrixCodeId={this._matrixCodeId}, MaterialNumberTypePlateId={materialNumberId}, SerialNumberId={this.DeviceSerial}");
                            MaterialNumberModel materialNumberModel = new MaterialNumberModel(materialNumberId);
                            if (!materialNumberModel.IsValidSapNumber())
                            {
                                LazyLocalizationString errorMessage = new LazyLocalizationString(string.Format("ViewScanType_InvalidSapNumber{0}".Localize(), materialNumberModel.NumberSap));
                                AssignErrorMessage(errorMessage, true);
                                SelectAll = true;
                                return;
                            }

                            SerialNumberModel serialNumberModel = new SerialNumberModel(this.DeviceSerial);
                            if (!serialNumberModel.IsValid())
                            {
                                LazyLocalizationString errorMessage = new LazyLocalizationString(string.Format("ViewScanType_InvalidSerialNumber{0}".Localize(), serialNumberModel.GetTrimmedValue()));
                                AssignErrorMessage(errorMessage, true);
                                SelectAll = true;
                                return;
                            }

                            var workflow = GetWorkflowController();
                            // When a lead material number exists and the scanned number matches
                            // it, it becomes the workflow's lead material number and the workflow
                            // check is skipped. Otherwise the scanned number must pass the
                            // workflow's own check.
                            if (LeadMatNo != null && materialNumberModel.ValidateScannedMaterialNumber(LeadMatNo.NumberSap))
                                workflow.SetLeadMatNo(LeadMatNo);
                            else if (!workflow.ValidateScannedMaterialNumber(materialNumberId)) //Setting the lead matno to null will confuse the production order check, so only do when the correct lead matno is scanned
                            {
                                // Each number falls back to ToString when its formatted form is
                                // empty.
                                string scannedMatNoFormatted = materialNumberModel.GetNumberFormatted();
                                if (string.IsNullOrEmpty(scannedMatNoFormatted))
                                    scannedMatNoFormatted = materialNumberModel.ToString();

                                string orderMatNoFormated = workflow.DataContext.MaterialNumberByProductionOrderFromSap.GetNumberFormatted();
                                if(string.IsNullOrEmpty(orderMatNoFormated))
                                    orderMatNoFormated = workflow.DataContext.MaterialNumberByProductionOrderFromSap.ToString();

                                LazyLocalizationString errorMessage = new LazyLocalizationString(string.Format("ViewScanType_ScannedMaterialNumberDoesNotMatch".Localize(), scannedMatNoFormatted, orderMatNoFormated));
                                AssignErrorMessage(errorMessage, true);
                                SelectAll = true;
                                return;
                            }

                            // Reached only after every check has passed. The package label check
                            // later compares against this serial number in the data context.
                            workflow.DataContext.SerialNumber = serialNumberModel;
                            this.IsSuccess = true;
                            this.StartTCTaskEvaluation();
                        }
                        );
                }
                catch (Exception ex)
                {
                    // Reports an exception raised in the task body as the error text.
                    LazyLocalizationString errorMessage = new LazyLocalizationString(ex.Message);
                    AssignErrorMessage(errorMessage, true);
                }
            });
        }

        /// <summary>
        /// Clears the lead material number and serial state. The matrix code is kept when an
        /// additional profile calibration is requested, so OnActivate can re-check the same code.
        /// </summary>
        protected override void OnResetData()
        {
            LeadMatNoDisplayTxt = string.Empty;
            this.DeviceSerial = string.Empty;
            LeadMatNo = null;
            GetWorkflowController().DataContext.SerialNumber = null;
            if (GetWorkflowController().IsAdditionalProfileCalibrationRequested)
                return;
            // Assigning through the setter cancels any check still waiting. It also starts a new
            // check, which returns at once for the empty string.
            this.MatrixCodeId = string.Empty;
        }

        protected override void OnClearInput()
        {
            OnResetData();
            base.OnClearInput();
        }

        private string _matrixCodeId;
        public string MatrixCodeId
        {
            get { return _matrixCodeId; }
            set
            {
                if (_matrixCodeId?.Equals(value) ?? false)
                    return;

                _matrixCodeId = value?.Trim();
                _keyboardCheckEvent.Set();
                OnPropertyChanged("MatrixCodeId");

                CheckIfMatrixCodeCanBeApplied(_matrixCodeId);
            }
        }

        private string _leadMatNoDisplayTxt;
        public string LeadMatNoDisplayTxt
        {
            get { return _leadMatNoDisplayTxt; }
            set
            {
                if (_leadMatNoDisplayTxt == value)
                    return;

                _leadMatNoDisplayTxt = value;
                OnPropertyChanged("LeadMatNoDisplayTxt");
            }
        }

        private bool _selectAll;
        public bool SelectAll
        {
            get
            {
                return this._selectAll;
            }
            set
            {
                if (this._selectAll == value)
                    return;
                this._selectAll = value;
                this.OnPropertyChanged("SelectAll");
            }
        }

        public override void OnActivate()
        {
            var workflow = GetWorkflowController();
            // Runs first so that LeadMatNo is known before any check started from this method uses
            // it.
            TryGetAlternativeMaterialNumber();
            LogInfo("OnActivate MatrixCodeId=" + MatrixCodeId);

            //Skip this page if it is disabled via TestSpec
            if (workflow.GetCurrentTestBlock()?.IsDisabled_ScanTypePlate == true)
            {
                // A disabled scan step is marked successful with an empty serial number, without
                // any scan.
                workflow.DataContext.SerialNumber = new SerialNumberModel("");
                IsSuccess = true;
                StartTCTaskEvaluation();
            }

            // Without a device connection configured for the test block, the code is cleared and
            // no re-check happens.
            if (!HasDeviceConnectionConfigured())
            {
                MatrixCodeId = string.Empty;
                return;
            }

            // Calls the check directly, because assigning the unchanged value would be stopped by
            // the setter's equality guard.
            if (GetWorkflowController().IsAdditionalProfileCalibrationRequested)
                CheckIfMatrixCodeCanBeApplied(MatrixCodeId);
        }

        /// <summary>
        /// A test block not listed in the Configuration column has none; otherwise the value at
        /// the same row of the ConfigXML column decides.
        /// </summary>
        private bool HasDeviceConnectionConfigured()
        {
            ITestSpecDataProvider dataProvider = TestCenterTestManager.Instance.GetTestSpecDataProvider();
            // This is null when there is no current test block, and IndexOf then looks for a null
            // entry.
            string testBlockId = GetWorkflowController().GetCurrentTestBlock()?.TestBlockIdFull;

            // The dictionary indexers below throw KeyNotFoundException if either column is
            // missing. Both lists are read at the same index, so they must be row-aligned.
            Dictionary<string, List<string>> columns = dataProvider.GetSetupSpecColumns(new[] { "Configuration", "ConfigXML" });
            int index = columns["Configuration"].IndexOf(testBlockId);
            if (index < 0)
                return false;
            return !String.IsNullOrEmpty(columns["ConfigXML"][index]);
        }

        private void TryGetAlternativeMaterialNumber()
        {
            ITestSpecDataProvider testSpec = TestCenterTestManager.Instance.GetTestSpecDataProvider();
            TestCenterWorkflowControllerBase workflow = GetWorkflowController();
            TestBlockInfo currentTestBlock = workflow.GetCurrentTestBlock();
            if (currentTestBlock != null)
            {
                IEnumerable<TestBlockInfo> testBlocks = testSpec.GetTestBlockInfosByMaterialNo(workflow.DataContext.MaterialNumberByProductionOrderFromSap);
                // Looks for the current block, by full id, among the blocks listed for the
                // production order's material number. If none matches, or the match has no lead
                // number, LeadMatNo and its display text keep their previous values.
                TestBlockInfo testBlockInfo = testBlocks.FirstOrDefault(x => x.TestBlockIdFull.Equals(currentTestBlock.TestBlockIdFull));

                if (testBlockInfo != null && !String.IsNullOrEmpty(testBlockInfo.LeadMatNo))
                {
                    // The lead number is padded by FillZeros before the model and its formatted
                    // display text are built.
                    LeadMatNo = new MaterialNumberModel(MaterialNumberModel.FillZeros(testBlockInfo.LeadMatNo));
                    LocalizableText text = new LocalizableText("ViewScanType_LeadMatNo {0}", LeadMatNo.GetNumberFormatted());
                    LeadMatNoDisplayTxt = text.Localize();
                }
            }
        }
    }
}
