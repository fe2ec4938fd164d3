/*
 * Runs the protocol check for the current test block on a background task and then finishes the
 * step on the UI thread. It collects the result ini files for the device and serial number and
 * passes them to ProtocolCheckRunner, together with the ordered test blocks, the material number,
 * the age limits and the order id. On the UI thread it records the outcome and updates the
 * protocol files. It then either continues evaluation or aborts with Failed or
 * AbortAndSummaryPage. The check is skipped as successful when the test block disables saving to
 * the quality data store, and exceptions end in HandeProductionDbException without evaluation.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CALREFEN.Babel;
using CALREFEN.Common.Extensions;
using CALREFEN.UI.WPF;
using Tool.TestCenter.Core.MouseControl;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.Workflow;
using Tool.TestCenter.Workflow.Tasks;

namespace Tool.TestCenter.ViewModel.DeliveryTest.TestRunner;

[TaskName("ProtocolCheck")]
public class ProtocolCheckViewModel : ContentViewModelBase
{
    #region Constructor

    public ProtocolCheckViewModel()
    {
    }

    protected override void InitializeNavigationViewModel()
    {
        // The summary-page button is available only after an error or warning.
        AddOnRequestSummaryPageNavigationButton(null, () => IsErrorOrWarning);
    }

    #endregion

    /// <summary>
    /// The cast yields null when the current task is not a TcTaskProtocolCheck.
    /// </summary>
    public TcTaskProtocolCheck GetTask() => base.GetTask() as TcTaskProtocolCheck;

    #region Overridden Base Methods

    public override void OnActivate()
    {
        LogInfo(nameof(OnActivate));

        // case for production code.. ignore if configuration has disabled this test.
        var testBlockInfo = GetWorkflowController().GetCurrentTestBlock();
        // A disabled block counts as passed, and evaluation starts without running the runner.
        if (testBlockInfo.IsDisabled_SaveToQualityDataStore)
        {
            IsSuccess = true;
            StartTCTaskEvaluation();
            return;
        }
        OnStartProtocolCheck();
    }

    protected override void OnResetData()
    {
    }

    private void OnStartProtocolCheck()
    {
        CurrentActionDescription = new LazyLocalizationString(new LocalizableText(nameof(Localization.TcTaskProtocolCheck_ProtoclCheckInProgress)));
        MouseControl.SetCursorWait();
        var wfc = GetWorkflowController();

        // The warning and error age limits and the suppress flag are read on the calling thread
        // before the background task starts.
        var notOlderThanDaysWarning = wfc.GetDeliveryTestNotOlderInDays(false);
        var notOlderThanDaysError = wfc.GetDeliveryTestNotOlderInDays(true);
        var suppressCheckNotOlderInDays = wfc.GetDeliveryTestSuppressCheckNotInDays();

        try
        {
            Task.Run(() =>
                {
                    try
                    {
                        var currentTestBlock = wfc.DataContext.GetCurrentTestBlock();
                        var testBlocks = wfc.GetTestBlockInfosByDeliveryTestModesOrderedByTestOrder(wfc.DataContext.MaterialNumberByProductionOrderFromSap);

                        string hwDeviceResultDirectory = TcTaskRegistrar.GetHwDeviceDependentResultDir();

                        // Drops every file whose path contains "_DeliveryTest.ini".
                        var dataIniFiles = new ProtocolCheckDataPathHelper(hwDeviceResultDirectory, currentTestBlock, wfc.DataContext.SerialNumber).GetDataIniFiles().Where(s => !s.Contains("_DeliveryTest.ini")).ToArray();

                        // An empty file list is only logged; the runner still executes with it.
                        if (dataIniFiles.Length == 0)
                        {
                            LogWarn($"No files '*_DeliveryTest.ini' found in path={hwDeviceResultDirectory}");
                        }

                        var runner = new ProtocolCheckRunner(dataIniFiles,
                            testBlocks,
                            wfc.DataContext.MaterialNumberByProductionOrderFromSap,
                            wfc.DataContext.SerialNumber,
                            currentTestBlock,
                            notOlderThanDaysWarning,
                            notOlderThanDaysError,
                            suppressCheckNotOlderInDays,
                            ProductionOrderIdInfo);

                        var executionResult = runner.Execute();
                        CurrentActionDescription = new LazyLocalizationString(new LocalizableText(nameof(Localization.TcTaskProtocolCheck_ProtoclCheckFinished)));
                        ThreadingOperations.ExecuteOrBeginInvokeInAppThread(() =>
                            {
                                IsSuccess = executionResult;

                                var task = GetTask();
                                try
                                {
                                    // If updating the PDF and ini protocol throws, the result is
                                    // forced to false, navigation is replaced by a single repeat
                                    // button, and evaluation is not started.
                                    task.TryUpdateProtocolForPdfAndIni(IsSuccess);
                                }
                                catch (Exception exception)
                                {
                                    HandleException(exception);
                                    var wizzardView = new WizardNavigationViewModel();
                                    wizzardView.AddRepeatNavigationButton(OnRepeat, null, () => IsErrorOrWarning);
                                    SetWizardNavigation(wizzardView);
                                    IsSuccess = false;
                                    return;
                                }

                                if (IsSuccess)
                                {
                                    this.LogInfo("Protocol check success.");
                                    StartTCTaskEvaluation();
                                    ResetCursor();
                                    return;
                                }

                                this.LogWarn("Protocol check failed.");
                                var (message, messageArgs) = runner.GetLastErrorMsg();
                                // A failure with an error message aborts as Failed; a failure
                                // without one aborts to the summary page. Both paths still start
                                // evaluation.
                                if (!string.IsNullOrEmpty(message))
                                {
                                    AssignErrorMessage(new LazyLocalizationString(new LocalizableText(message, messageArgs)), true);
                                    AbortViewModelExecution(TcTaskResult.Failed);
                                    StartTCTaskEvaluation();
                                    ResetCursor();
                                    return;
                                }

                                AbortViewModelExecution(TcTaskResult.AbortAndSummaryPage);
                                StartTCTaskEvaluation();
                                ResetCursor();
                            }
                        );
                    }
                    catch (Exception ex)
                    {
                        HandeProductionDbException(ex);
                    }
                }
            );
        }
        catch (Exception ex)
        {
            HandeProductionDbException(ex);
        }
    }


    /// <summary>
    /// Shows the error and clears ActionRunning, but does not start evaluation, so the workflow
    /// stays on this step.
    /// </summary>
    private void HandeProductionDbException(Exception e)
    {
        ThreadingOperations.ExecuteOrBeginInvokeInAppThread(() =>
            {
                ResetCursor();
                ActionRunning = false;


                Console.WriteLine(e);
                LogError(e);

                AssignErrorMessage(new LazyLocalizationString(new LocalizableText("ProtocolCheck Error.\n" + e.Message)), true);
                ActionRunning = false;
            }
        );
    }

    #endregion
}
