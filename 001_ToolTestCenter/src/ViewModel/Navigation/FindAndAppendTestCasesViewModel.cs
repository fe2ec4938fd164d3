/*
 * Runs the workflow step that finds test cases for the current test block, shows them as a list
 * and creates the initial test protocol before moving on. OnActivate creates an empty list and
 * initializes the task with the workflow controller, the material number from the data context and
 * the current block ID. It then starts the task evaluation; a failure there is handled and also
 * shown in a message dialog on a background task. OnApply copies the task's test case names into
 * the list and calls base.OnApply only when the initial protocol is created. The forward button is
 * enabled only while IsSuccess is true.
 */
using Tool.TestCenter.ViewModel.Generic;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.Workflow.Tasks;
using Tool.TestCenter.ViewModel.TestCaseList;
using Tool.TestCenter.Workflow;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.TestCases;
using Tool.TestCenter.Core;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CALREFEN.Babel;

namespace Tool.TestCenter.ViewModel.Navigation
{
    [TaskName("FindAndAppendTestCases")]
    public class FindAndAppendTestCasesViewModel : ContentViewModelBase
    {
        /// <summary>
        /// Reassigned each time ShowErrorBanner runs and again inside the task it starts; its token
        /// is only handed to the TaskFactory.
        /// </summary>
        private CancellationTokenSource CurrentCancellationTokenSource;

        /// <summary />
        public FindAndAppendTestCasesViewModel()
        {
        }

        protected override void InitializeNavigationViewModel()
        {
            AddForwardNavigationButton(
                isVisibleFunc: null,
                isEnabledFunc: () => IsSuccess);
        }

        protected override void OnResetData()
        {
            // Reset replaces the list with a new, empty TestCaseListViewModel rather than clearing
            // the existing items.
            RefreshTestCaseList(new List<string>());
        }

        public override void OnActivate()
        {
            TestCenterWorkflowControllerBase workflowController = GetWorkflowController();
            TestCaseList = new TestCaseListViewModel(this, new TestCaseCollection());
            // With no controller or no current block, the block ID passed on is null; a null
            // controller makes the DataContext access below throw, which lands in the catch block.
            TestBlockInfo taskBlockInfo = workflowController?.GetCurrentTestBlock();
            try
            {
                GetTask().Initialize(workflowController, workflowController.DataContext.MaterialNumberByProductionOrderFromSap, taskBlockInfo?.TestBlockIdShort, CurrentAction);
                StartTCTaskEvaluation(); // Sollte erst gestartet werden, wenn die View allein Kontrolle hat
            }
            catch (Exception ex)
            {
                // The exception is passed to the base handler and also shown to the user in a
                // dialog.
                HandleException(ex);
                ShowErrorBanner(ex);
            }
        }

        protected override void OnApply()
        {
            try
            {
                ActionRunning = true;
                SetCursorWait();

                TcTaskFindAndAppendTestCases taskFindAndAppendTestCases = GetTask();
                // The list is rebuilt from the task's names at apply time, so it shows what the
                // task found after evaluation.
                RefreshTestCaseList(taskFindAndAppendTestCases.TestCaseNames);

                // The controller's task identifiers are handed to the protocol creation as the
                // variant directories.
                var variantDirs = GetWorkflowController().GetTaskIdentifiers();
                // A failed protocol creation is logged and shown, and navigation stops before
                // base.OnApply.
                if (!taskFindAndAppendTestCases.CreateProtocolInitial(variantDirs, false))
                {
                    LogError("Initial protocol creation failed.");
                    AssignErrorMessage(taskFindAndAppendTestCases.GetLocalizableErrorMsg(TcTaskErrorNumber.CreateProtocolInitialFailed), true);
                    return;
                }

                base.OnApply();
            }
            catch (TcTaskOperationException ex)
            {
                AssignErrorMessage(ex.LocalizedMessage, true);
                LogError(ex.GetLocalizableMessageString());
            }
            finally
            {
                // Runs on every exit path, including the early return and exceptions that are not
                // caught here, so the cursor and ActionRunning are always restored.
                ResetCursor();
                ActionRunning = false;
            }
        }

        /// <summary>
        /// Displays an error banner with the corresponding message
        /// </summary>
        /// <param name="e">Exception</param>
        private void ShowErrorBanner(Exception e)
        {
            CurrentCancellationTokenSource = new CancellationTokenSource();
            var taskFactory = new TaskFactory(CurrentCancellationTokenSource.Token);
            // The dialog runs on a thread-pool task, so OnActivate returns without waiting;
            // OnNewDevice follows ShowUserMessage on that task whatever the user chose, since the
            // dialog result is not read.
            taskFactory.StartNew(() =>
            {
                CurrentCancellationTokenSource = new CancellationTokenSource();
                UILink.ShowUserMessage("ErrorNoConfigurationFoundInTestSpec_Title".Localize(), $"{e.GetLazyLocalizableMessage().LocalizedValue}", CALREFEN.Common.UI.MessageDialogStyle.OKCancel, UserMessageType.UnKnown, new[] { "ViewPrepareTestProtocol_ErrorDialog_Button_RepeatScan".Localize() });
                OnNewDevice();
            });
        }

        /// <summary>
        /// Action of current task -> reacts to message queue
        /// </summary>
        /// <param name="action">current action</param>
        /// <param name="finished">indicator if action finished</param>
        private void CurrentAction(TcTaskCurrentAction action, bool finished)
        {
        }

        /// <summary />
        public new TcTaskFindAndAppendTestCases GetTask()
        {
            // Returns null if the base task is not a TcTaskFindAndAppendTestCases.
            return base.GetTask() as TcTaskFindAndAppendTestCases;
        }

        /// <summary />
        /// <param name="tcList"></param>
        private void RefreshTestCaseList(List<string> tcList)
        {
            var tcc = new TestCaseCollection();
            foreach (string tc in tcList)
            {
                // Each name becomes one DeliveryTestCase headed by that name and tagged with the
                // current application mode, e.g. three names yield three entries that share one
                // category.
                tcc.Add(new DeliveryTestCase()
                {
                    Header = tc, // Den sprechenden Namen zuweisen!
                    Category = $"{TestCenterTestManager.Instance.ApplicationMode}"
                });
            }

            TestCaseList = new TestCaseListViewModel(this, tcc);
            OnPropertyChanged(nameof(TestCaseList));
        }

        /// <summary />
        public TestCaseListViewModel TestCaseList { get; set; }
    }
}
