/*
 * Runs a photometric verification step in the field-service workflow. Activation clears the result
 * table and starts a worker task that collects three reference standards, initializes and runs the
 * TcTaskPhotometricVerification task, and turns its result rows into a test case list. The task
 * reports progress through a callback that sets the action text and the wait cursor and stops the
 * run once cancellation is requested. It asks the user about standards through an OK/Cancel
 * dialog. Success needs a passing QC result unless the controller disables result verification;
 * errors and cancellation end with a message and ActionRunning cleared.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Tool.TestCenter.Core;
using Tool.TestCenter.TestCases;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.ViewModel.Generic;
using Tool.TestCenter.ViewModel.TestCaseList;
using Tool.TestCenter.Workflow;
using Tool.TestCenter.Workflow.FieldService;
using Tool.TestCenter.Workflow.Tasks;
using CALREFEN.Babel;
using CALREFEN.Common.UI;
using CALREFEN.Driver.TestEquipment;
using CALREFEN.UI.WPF;

namespace Tool.TestCenter.ViewModel.FieldService
{
    [TaskName("TC-QV.08_OLD")]
    public class TcQv08PhotometricVerificationViewModel : ContentViewModelBase
    {
        /// <summary>
        /// Created fresh for each run; both the worker and the progress callback check its token.
        /// </summary>
        private CancellationTokenSource CurrentCancellationTokenSource;
        private string _czIdentNo;
        private string _referenceStandard;

        public LocalizableText ToolTipRepeatCommand { get; set; } =
            new LocalizableText("WizardNavigationViewModel_TooltipRepeat");

        public LocalizableText ToolTipContinueCommand { get; set; } =
            new LocalizableText("WizardNavigationViewModel_TooltipNext");

        public LocalizableText ToolTipPreviousCommand { get; set; } =
            new LocalizableText("TC-QV.08_BackButtonToolTip");

        public TcQv08PhotometricVerificationViewModel() : base()
        {

        }

        /// <summary>
        /// Clears the progress text shown for the current action.
        /// </summary>
        protected override void OnResetData()
        {
            this.CurrentActionDescription = null;
        }

        public override void OnActivate()
        {
            this.ResetViewData();
            this.TryPhotoMetricVerification();
        }

        /// <summary>
        /// Returns Continue at once; the measurement work is started from OnActivate instead.
        /// </summary>
        protected override TcTaskResult ExecuteTask()
        {
            return TcTaskResult.Continue;
        }

        /// <summary>
        /// Starts the verification on a worker task. Failures inside the task are caught there. The
        /// outer catch sees only failures that happen while the task is being created.
        /// </summary>
        private void TryPhotoMetricVerification()
        {
            this.CurrentCancellationTokenSource = new CancellationTokenSource();
            CancellationToken cancellationToken = this.CurrentCancellationTokenSource.Token;

            this.ResetViewData();

            this.ActionRunning = true;
            try
            {
                // The token is given both to the factory and to StartNew, so a token that is
                // already cancelled keeps the body from starting.
                TaskFactory tf = new TaskFactory(cancellationToken);

                tf.StartNew(() =>
                {
                    try
                    {
                        TestCenterWorkflowControllerBase controller = GetWorkflowController();
                        var dc = controller.DataContext;
                        // Black standard first, then the verification standard, then the white
                        // standard. The last two use a certificate looked up by identifier and
                        // fall back to a file name from the data context when the lookup returns
                        // null.
                        string[] referenceStandards = new string[]
                            {
                                TestCenterTestManager.Instance.GetReferenceStandardBlack(),
                                dc.GetCertificateByIdentifier("qv8_id") ?? dc.FileNamePhotometricVerificationStandard,
                                dc.GetCertificateByIdentifier("ID_MaxRef") ?? dc.FileNameWhiteCertificate
                            };

                        string pathMeasurementHistory = controller.GetPath2ReferenceMeasurementHistory();
                        
                        string specName = dc.GetCurrentTestBlock().SpecName;
                        var task = this.GetTask();
                        // Passes RequestInputForStandards for user prompts and
                        // CurrentActionHandler for progress; both are called while
                        // ExecuteOperations runs.
                        task.Initialize(dc.SpectrometerDevice, pathMeasurementHistory, referenceStandards, RequestInputForStandards, this.CurrentActionHandler, specName);
                        task.ExecuteOperations();
                        // Checked after the operations, so a cancellation requested near the end
                        // skips publishing the result.
                        CurrentCancellationTokenSource.Token.ThrowIfCancellationRequested();

                        PhotometricVerificationResult result = task.PhotometricVerificationResult;

                        RefreshTestCaseList(result);

                        this.ActionRunning = false;

                        // Passes when Qc is exactly true, and always passes when the controller's
                        // PhotoDisableResultVerification is true.
                        this.IsSuccess = (result.Qc == true || controller.PhotoDisableResultVerification == true);
                    }
                    catch (TcTaskOperationException ex)
                    {
                        // Operation errors show their localized message, while cancellation and
                        // other exceptions replace the action text with ActionStopped.
                        this.AssignErrorMessage(ex.GetLazyLocalizableMessage(), true);
                        this.LogError(ex.Message);
                        this.ActionRunning = false;
                    }
                    catch (OperationCanceledException)
                    {
                        this.CurrentActionDescription = new LazyLocalizationString(new LocalizableText("ActionStopped"));
                        this.ActionRunning = false;
                    }
                    catch (Exception e1)
                    {
                        HandleException(e1);

                        this.CurrentActionDescription = new LazyLocalizationString(new LocalizableText("ActionStopped"));
                        this.ActionRunning = false;
                    }
                }, cancellationToken);
            }
            catch (Exception e0)
            {
                // Reached only if creating or starting the worker task throws.
                HandleException(e0);

                this.CurrentActionDescription = new LazyLocalizationString(new LocalizableText("ActionStopped"));
                this.ActionRunning = false;
            }
        }

        public new TcTaskPhotometricVerification GetTask()
        {
            return base.GetTask() as TcTaskPhotometricVerification;
        }

        private void CurrentActionHandler(TcTaskCurrentAction currentAction, string actionDescription,
            string[] actionDescriptionParameter, bool isFinished)
        {
            // Throws OperationCanceledException once cancellation is requested, so a cancel
            // request takes effect at the next progress report.
            CurrentCancellationTokenSource.Token.ThrowIfCancellationRequested();

            this.CurrentActionDescription = new LazyLocalizationString(new LocalizableText(actionDescription,
                actionDescriptionParameter));
            // For hardware initialization and for the calculation, an unfinished report sets the
            // wait cursor and a finished one resets it. The calculation-finished action always
            // resets it. Other actions only update the text.
            switch (currentAction)
            {
                case TcTaskCurrentAction.InitializingHwDevice:
                    if (isFinished)
                    {
                        this.ResetCursor();
                    }
                    else
                    {
                        this.SetCursorWait();
                    }

                    break;

                case TcTaskCurrentAction.ExecutePhotometricCalculation:
                    if (isFinished)
                    {
                        this.ResetCursor();
                    }
                    else
                    {
                        this.SetCursorWait();
                    }

                    break;

                case TcTaskCurrentAction.ExecutePhotometricCalculationFinished:
                    this.ResetCursor();
                    break;
            }
        }

        /// <summary>
        /// Any dialog result other than OK counts as an abort: the action text says so and false
        /// goes back to the task.
        /// </summary>
        private bool RequestInputForStandards(string message)
        {
            if (UILink.ShowUserMessage(
                "PhotometricVerificationMessages_Title".Localize(),
                message,
                default(MessageDialogStyle),
                UserMessageType.OkCancel,
                null) != MessageDialogResult.OK)
            {
                this.CurrentActionDescription = new LazyLocalizationString(new LocalizableText("ActionUserAbort"));
                return false;
            }
            else
            {
                return true;
            }
        }

        private void ResetViewData()
        {
            // Publishing an empty result clears the table and the standard fields before a new
            // run.
            PhotometricVerificationResult result = new();
            RefreshTestCaseList(result);

            this.IsSuccess = false;
        }

        /// <summary>
        /// Replaces the whole TestCaseList with one row per result row and raises the change by
        /// hand, since the auto-property does not notify.
        /// </summary>
        private void RefreshTestCaseList(PhotometricVerificationResult pResult)
        {
            TestCaseCollection testCaseCollection = new TestCaseCollection();

            this.ReferenceStandard = pResult.ReferenceStandardName;
            this.CzIdentNo = pResult.CzIdentNoStandard;
            foreach (PhotometricVerificationResultRow row in pResult.Rows)
            {
                TestCase testCase = new TestCase()
                {
                    Header = row.ReferenceStandardDescription,
                    Category = GetTask().GetFormattedProtocolResultParameterString(false),
                    Nominal = row.Nominal,
                    FormattedNominal = row.FormattedNominal,
                    FormattedActual = row.FormattedActual,
                    ComparisonOperator = row.ComparisonOperator,
                    Actual = row.Actual,
                    SuccessfullyChecked = row.Qc == true,
                };
                testCaseCollection.Add(testCase);
            }

            this.TestCaseList = new TestCaseListViewModel(this, testCaseCollection);
            OnPropertyChanged(nameof(TestCaseList));
        }

        public TestCaseListViewModel TestCaseList { get; set; }

        public string CzIdentNo
        {
            get => _czIdentNo;
            set
            {
                // Skips only when the stored value is non-null and equal, so setting null over
                // null still raises a change.
                if (_czIdentNo is not null && _czIdentNo.Equals(value))
                {
                    return;
                }

                _czIdentNo = value;
                OnPropertyChanged(nameof(CzIdentNo));
            }
        }

        public string ReferenceStandard
        {
            get => _referenceStandard;
            set
            {
                // Same guard as CzIdentNo: a null stored value always leads to a notification.
                if (_referenceStandard is not null && _referenceStandard.Equals(value))
                {
                    return;
                }

                _referenceStandard = value;
                OnPropertyChanged(nameof(ReferenceStandard));
            }
        }
    }
}
