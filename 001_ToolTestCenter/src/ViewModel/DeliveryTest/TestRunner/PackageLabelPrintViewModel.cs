/*
 * Drives the package-label print step of a delivery test. On activation it checks, in order,
 * earlier results, the production-order material number, the serial number and the test block's
 * clear name and system type, and starts task evaluation at the first problem. Printing runs
 * PackageLabelPrint on a worker task, then returns to the app thread to record success or to turn
 * the error into repeat and cancel navigation. IsNotPrinting gates the print button: it is cleared
 * when a print starts and set again by the error path and by OnResetData. A second class finds
 * DB_*.ini data files under a root path, and searches subfolders by serial number when the system
 * type starts with "M".
 */
namespace Tool.TestCenter.ViewModel.DeliveryTest.TestRunner
{
    using System;
    using System.Threading.Tasks;
    using CALREFEN.Babel;
    using CALREFEN.UI.Base;
    using CALREFEN.UI.WPF.Resources.Icons;
    using Tool.TestCenter.Core.MaterialNumber;
    using Tool.TestCenter.Core.PackageLabel;
    using Tool.TestCenter.Core.SerialNumber;
    using Tool.TestCenter.Tests;
    using Tool.TestCenter.Tests.ProtocolCheck;
    using Tool.TestCenter.ViewModel.Component;
    using Tool.TestCenter.ViewModel.Generic;
    using Tool.TestCenter.Workflow;
    using Tool.TestCenter.Workflow.Tasks;
    using CALREFEN.Driver.TestEquipment;
    using System.Printing;
    using CALREFEN.UI.WPF;
    using static System.Net.Mime.MediaTypeNames;

    [TaskName("PackLabelPrint")]
    public class PackageLabelPrintViewModel : ContentViewModelBase
    {
        /// <summary>
        /// Starts false, so the print button stays disabled until OnResetData or an error path sets
        /// it true.
        /// </summary>
        private bool _isNotPrinting;
        private int _packageLabelNumber;
        private string _labelPrintStatus;

        /// <summary>
        ///     Gereral indicator for all label printing related action currently running
        /// </summary>
        public bool IsNotPrinting
        {
            get => this._isNotPrinting;
            private set
            {
                if (this._isNotPrinting == value)
                {
                    return;
                }

                this._isNotPrinting = value;
                this.OnPropertyChanged(nameof(this.IsNotPrinting));
                // Refreshes the wizard navigation, because the print button's IsEnabledFunc reads
                // this flag and would otherwise show a stale state.
                this.UpdateWizardNavigation(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Set from the test block in OnActivate and passed to the label printer when a print
        /// starts.
        /// </summary>
        public string ClearName { get; set; }

        /// <summary>
        /// Stays "Default" unless the test block supplies a non-empty system type.
        /// </summary>
        public string SystemType { get; set;}

        /// <summary>
        /// Copied from the current test block on activation; the value 1 makes printing start by
        /// itself.
        /// </summary>
        public int PackageLabelNumber
        {
            get => _packageLabelNumber;
            set
            {
                if (_packageLabelNumber == value)
                {
                    return;
                }

                _packageLabelNumber = value;
                OnPropertyChanged(nameof(PackageLabelNumber));
            }
        }

        public string LabelPrintStatus
        {
            get => _labelPrintStatus;
            set
            {
                if (_labelPrintStatus == value)
                {
                    return;
                }

                _labelPrintStatus = value;
                OnPropertyChanged(nameof(LabelPrintStatus));
            }
        }

        public PackageLabelPrintViewModel() : base()
        {
            this.SystemType = "Default";
        }

        protected override void InitializeNavigationViewModel()
        {
            // The only custom button: it starts a print by hand and is enabled only while no print
            // is running.
            GenericButtonViewModel generateButton = new GenericButtonViewModel()
            {
                Icon = KnownGlyphIcon.Print,
                Command = new RelayCommand(this.OnStartPackageLabelPrint),
                IsEnabledFunc = () => this.IsNotPrinting,
                Tooltip = new LazyLocalizationString(new LocalizableText("ViewPackLabelPrint_PrintButtonToolTip"))
            };
            AddCustomButton(generateButton);
        }

        /// <summary>
        /// Each failed check logs, shows an error, starts task evaluation and returns, so a print
        /// is reached only when every check passes.
        /// </summary>
        public override void OnActivate()
        {
            LogInfo("OnActivate PackageLabelPrintViewModel");

            TestCenterWorkflowControllerBase workflowController = this.GetWorkflowController();
            // Any failed earlier result in the quality data store skips the label entirely.
            if (TcCenterTaskBase.HasFailedResult(workflowController.TcQualityDataStore))
            {
                this.LogWarn("Label print skipped due to one or more incorrect results.");
                this.StartTCTaskEvaluation();
                return;
            }

            TestBlockInfo tbi = workflowController.GetCurrentTestBlock();

            this.PackageLabelNumber = tbi.PackageLabelNumber;
            MaterialNumberModel materialNumber = workflowController.DataContext.MaterialNumberByProductionOrderFromSap;
            if (materialNumber == null)
            {
                var error = "ViewPackLabelPrint_NoMaterialNumberFound".ToLocalizableText();
                this.AssignErrorMessage(error, true);
                this.LogError(error.LocalizeInvariant());
                this.StartTCTaskEvaluation();
                return;
            }
            // A material number that exists but is not a valid SAP number is reported with its raw
            // SAP value.
            if (!materialNumber.IsValidSapNumber())
            {
                LocalizableText error = new LocalizableText("ViewPackLabelPrint_InvalidMaterialNumber", materialNumber.NumberSap);
                this.AssignErrorMessage(error, true);
                this.LogError(error.LocalizeInvariant());
                this.StartTCTaskEvaluation();
                return;
            }

            SerialNumberModel serialNumber = workflowController.DataContext.SerialNumber;
            if (serialNumber == null)
            {
                LocalizableText error = "ViewPackLabelPrint_SerialNumberUnavailable".ToLocalizableText();
                this.AssignErrorMessage(error, true);
                this.LogError(error.LocalizeInvariant());
                this.StartTCTaskEvaluation();
                return;
            }
            else if (!tbi.IsDisabled_SaveToQualityDataStore)
            {
                if (!serialNumber.IsValid())
                {
                    LocalizableText error = new LocalizableText("ViewPackLabelPrint_InvalidSerialNumber", serialNumber.GetValue());
                    this.AssignErrorMessage(error, true);
                    this.LogError(error);
                    this.StartTCTaskEvaluation();
                    return;
                }
            }
            // On failure the helper has already shown its own error message, so only a log entry
            // is added here.
            if (!GetClearNameAndSystemTypeFromTestSpec(out string tempClearName, out string tempSystemType))
            {
                LogError($"GetClearNameAndSystemTypeFromTestSpec failed. tempClearName={tempClearName} tempSystemType={tempSystemType}");
                this.StartTCTaskEvaluation();
                return;
            }
            else
            {
                this.ClearName = tempClearName;
                this.SystemType = tempSystemType;
            }

            // Only label number 1 prints automatically; for any other number the user must press
            // the print button.
            if (PackageLabelNumber == 1)
            {
                this.OnStartPackageLabelPrint();
            }
        }

        /// <summary>
        /// Writes the protocol with the current outcome first, then moves on to the next task on
        /// success or to the summary page on failure.
        /// </summary>
        protected override void OnApply()
        {
            this.GetTask().TryUpdateProtocolForPdfAndIni(this.IsSuccess);

            if (this.IsSuccess)
            {
                this.AbortViewModelExecution(TcTaskResult.AbortAndNext);
            }
            else
            {
                this.AbortViewModelExecution(TcTaskResult.AbortAndSummaryPage);
            }
        }

        /// <summary>
        /// Clears the status text and re-enables printing, which also refreshes the navigation
        /// through the IsNotPrinting setter.
        /// </summary>
        protected override void OnResetData()
        {
            this.LabelPrintStatus = "";
            this.IsNotPrinting = true;
        }

        protected override void OnFailed()
        {
            // Used by the cancel button that HandlePrintException installs after a print error.
            this.AbortViewModelExecution(TcTaskResult.AbortAndSummaryPage);
            base.OnFailed();
        }

        protected override void OnRepeat()
        {
            // Used by the repeat button that HandlePrintException installs after a print error.
            this.AbortViewModelExecution(TcTaskResult.Retry);
        }

        /// <summary>
        /// Sets the busy state on the calling thread and resolves the printer from the test block's
        /// label template. It then hands the print itself to a worker task so the UI thread is not
        /// blocked, and the outcome comes back through the app thread.
        /// </summary>
        private void OnStartPackageLabelPrint()
        {
            TestCenterWorkflowControllerBase controller = this.GetWorkflowController();
            TestBlockInfo tbi = controller.GetCurrentTestBlock();

            this.SetCursorWait();
            IsNotPrinting = false;
            LabelPrintStatus = "ViewPackLabelPrint_Message_PrintJobStarted".Localize();

            MaterialNumberModel materialNumber = controller.DataContext.MaterialNumberByProductionOrderFromSap;
            SerialNumberModel serialNumber = controller.DataContext.SerialNumber;
            string printTemplate = tbi.PackageLabel;
            // The printer name depends on the template; an empty name stops here, and the error
            // names the template.
            string printerName = TestEquipmentLabelPrinter.GetPackagelLabelDependendPrinterName(printTemplate, out string printerBrand);
            if (string.IsNullOrEmpty(printerName))
            {
                HandlePrintException("ViewPackLabelPrint_NoPrinter", new[] { printTemplate });
                return;
            }

            this.LogInfo($"OnStartPackageLabelPrint - materialNumber={materialNumber.GetNumberFormatted()}, serialNumber={serialNumber.GetValue()}");

            // Task.Run is not awaited, so this catch sees only failures that happen while the task
            // is being started; print errors are caught inside the task.
            try
            {
                Task.Run(async () =>
                {
                    bool executionResult;
                    // ClearName and PackageLabelNumber are read here, on the worker thread, at the
                    // moment the runner is built.
                    PackageLabelPrint runner = new PackageLabelPrint(materialNumber, serialNumber, this.ClearName, printerName, printTemplate, PackageLabelNumber, tbi.PrintSerialPattern);

                    try
                    {
                        executionResult = runner.Execute();

                        //User can follow the process within that time
                        await Task.Delay(200);
                        // IsSuccess, the status text and task evaluation are changed on the app
                        // thread, since they raise property changes for the bound view.
                        ThreadingOperations.ExecuteOrBeginInvokeInAppThread(() =>
                        {
                            if (executionResult)
                            {
                                LogInfo($"Package Label Print finished.");
                                this.IsSuccess = true;
                                LabelPrintStatus = "ViewPackLabelPrint_Message_PrintJobSuccess".Localize();
                                this.StartTCTaskEvaluation();
                            }
                            else
                            {
                                (string message, string[] args) = runner.GetLastErrorMsg();
                                // A false result takes its error key and arguments from the
                                // runner; HandlePrintException decides whether to format them.
                                this.HandlePrintException(message, args);
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        // Catches exceptions from Execute and from the delay.
                        this.HandlePrintException(ex);
                    }
                });
            }
            catch (Exception ex)
            {
                this.HandlePrintException(ex);
            }
        }

        /// <summary>
        /// Uses the inner exception's message when there is one, and the exception's own message
        /// otherwise.
        /// </summary>
        private void HandlePrintException(Exception e)
        {
            var message = e.InnerException?.Message ?? e.Message;
            HandlePrintException(message);
        }

        /// <summary>
        /// With arguments, message is treated as a localization key and formatted with them. With
        /// null arguments, it is passed on as finished text. Example: the no-printer case passes
        /// its key and the template name, which produces the localized no-printer text.
        /// </summary>
        private void HandlePrintException(string message, string[] messageParams)
        {

            if (messageParams == null)
            {
                HandlePrintException(message);
            }
            else
            {
                HandlePrintException(new LazyLocalizationString(new LocalizableText(message, messageParams)).ToString());
            }
        }

        /// <summary>
        /// Common end of every print failure. It marks the task failed, re-enables printing and
        /// restores the cursor. It wraps the detail in the package-label error text for both the
        /// log and the display, then replaces the navigation with repeat and cancel buttons.
        /// </summary>
        private void HandlePrintException(string message)
        {
            this.IsSuccess = false;
            IsNotPrinting = true;
            this.ResetCursor();
            var endMessage = new LazyLocalizationString(new LocalizableText("ViewPackLabelPrint_PackageLabelPrintError", message));
            LogError(endMessage.ToString());
            this.AssignErrorMessage(endMessage, true);
            WizardNavigationViewModel newWizardNavigation = new WizardNavigationViewModel();
            newWizardNavigation.AddRepeatNavigationButton(this.OnRepeat);
            newWizardNavigation.AddCancelNavigationButton(this.OnFailed);
            this.SetWizardNavigation(newWizardNavigation);
        }

        /// <summary>
        /// Returns false, after showing an error, when there is no current test block or its clear
        /// name is empty. The system type falls back to "Default" when the block has none; for
        /// example, an empty SystemType yields "Default".
        /// </summary>
        private bool GetClearNameAndSystemTypeFromTestSpec(out string clearName, out string systemType)
        {
            clearName = string.Empty; systemType = "Default";
            TestBlockInfo testBlockInfoDelivery = this.GetWorkflowController().DataContext.GetCurrentTestBlock();
            if (testBlockInfoDelivery == null)
            {
                AssignErrorMessage("TestBlock Delivery (DEL) not found in data input.".ToLocalizableText(), true);
                return false;
            }

            clearName = testBlockInfoDelivery.ClearName;
            if (string.IsNullOrEmpty(clearName))
            {
                AssignErrorMessage(new LocalizableText("ClearName not found in data input. TestBlock: {0}", testBlockInfoDelivery.TestBlockIdFull), true);
                return false;
            }

            if (!string.IsNullOrEmpty(testBlockInfoDelivery.SystemType))
            {
                systemType = testBlockInfoDelivery.SystemType;
            }
            return true;
        }

        /// <summary>
        /// Hides the base GetTask; the as-cast yields null if the current task is of another type.
        /// </summary>
        public new TcTaskPackLabelPrint GetTask()
        {
            return base.GetTask() as TcTaskPackLabelPrint;
        }
    }

    /// <summary>
    /// Finds the DB_*.ini data files that belong to a delivery test block, under a given root data
    /// path.
    /// </summary>
    public class ProtocolCheckDataPathHelper
    {
        private SerialNumberModel _serialNumber;

        private const string FilterPatternIniFilesDefault = "DB_*.ini";


        private readonly TestBlockInfo _testBlockInfoDelivery;
        private readonly string _rootDataPath;

        public ProtocolCheckDataPathHelper(string rootDataPath, TestBlockInfo testBlockInfoDelivery, SerialNumberModel serialNumber)
        {
            this._rootDataPath = rootDataPath;
            this._testBlockInfoDelivery = testBlockInfoDelivery;
            this._serialNumber = serialNumber;
        }

        /// <summary>
        /// If the system type does not start with "M", it returns every DB_*.ini file directly in
        /// the root. For "M" types it searches all subfolders with the pattern DB_ + serial +
        /// *.ini, where the serial comes from GetValueMinLength6.
        /// </summary>
        public string[] GetDataIniFiles()
        {
            // An empty clear name throws through HandleError before any search is made.
            if (string.IsNullOrEmpty(this._testBlockInfoDelivery.ClearName))
            {
                this.HandleError("ClearName not found in data input. TestBlock: " + this._testBlockInfoDelivery?.TestBlockIdFull);
            }

            string[] retVal;
            if (!this._testBlockInfoDelivery.SystemType.StartsWith("M"))
            {
                retVal = System.IO.Directory.GetFiles(this._rootDataPath, FilterPatternIniFilesDefault, System.IO.SearchOption.TopDirectoryOnly);
            }
            else
            {
                string specialInitCondition = "DB_" + _serialNumber.GetValueMinLength6() + "*.ini";
                retVal = System.IO.Directory.GetFiles(this._rootDataPath, specialInitCondition, System.IO.SearchOption.AllDirectories);
            }
            return retVal;
        }

        /// <summary>
        /// Writes the message to the console and then always throws, so a caller never continues
        /// past it.
        /// </summary>
        private void HandleError(string msg)
        {
            Console.WriteLine(msg);
            throw new TestRunnerException(msg);
        }
    }
}
