/*
 * Moves the workflow controller's current task forward, back, to a given identifier or to the
 * first task, then looks up the view model registered under that task's database identifier and
 * asks the target frame to navigate to it. Every page change goes through
 * RequestNavigateTcTaskPage, which logs instead of throwing. Start-over and jump-by-id first clear
 * the data of a range of task view models and rerun the supplied initialization function before
 * picking the task. Next-step and start-over run on pool threads and return at once; next-step
 * waits a controller-given delay first, and an interlocked flag drops requests made while one is
 * still pending.
 */
using Tool.TestCenter.Core.Logging;
using CALREFEN.UI.WPF.Base;
using System;
using System.Configuration;
using System.Threading;
using System.Threading.Tasks;
using CALREFEN.UI.Base;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.Core.MouseControl;
using Tool.TestCenter.Workflow.Tasks;

namespace Tool.TestCenter.Workflow.Navigation
{
    public class WizardNavigation : IWizardNavigation
    { 
        /// <summary>
        /// All page changes go to this frame, only through RequestNavigateTcTaskPage.
        /// </summary>
        private readonly FrameViewModel _navigationTargetFrame;

        private readonly TestCenterWorkflowControllerBase _workflowController;
        private readonly TcViewModelManager _viewModelManager;
        private readonly Func<bool> _initializationFunc;
        /// <summary>
        /// Holds 0 when idle and 1 while a delayed next step is in flight; it is only read and
        /// written through Interlocked, so calls from several threads see one consistent value.
        /// </summary>
        private int _nextStepPending;
        
        public WizardNavigation(
            FrameViewModel navigationTargetFrame, 
            TcViewModelManager viewModelManager,
            TestCenterWorkflowControllerBase workflowController,
            Func<bool> initializationFunc = null)
        {
            _navigationTargetFrame = navigationTargetFrame;
            _workflowController = workflowController;
            _viewModelManager = viewModelManager;
            _initializationFunc = initializationFunc;
        }

        /// <summary>
        /// Asks the controller for the identifiers from startId up to the current task's identifier
        /// and calls ResetData on each matching view model; identifiers with no view model are
        /// skipped by the null-conditional call. Nothing is reset when there is no controller or no
        /// current task.
        /// </summary>
        private void ResetTasksRange(string startId = null)
        {
            if (_workflowController?.CurrentTask == null) return;

            var taskIdentifiers = _workflowController.GetTaskIdentifiers(startId, _workflowController.CurrentTask?.DatabaseIdentifier);

            foreach (var taskId in taskIdentifiers)
            {
                _viewModelManager.GetViewModelById(taskId)?.ResetData();
            }
        }

        /// <summary>
        /// Errors are logged and not rethrown, so callers running on pool threads do not fault
        /// here; a null view model only produces a warning.
        /// </summary>
        private void RequestNavigateTcTaskPage(ContentViewModelBase vm)
        {
            try
            {
                if (vm != null)
                {
                    _navigationTargetFrame.RequestNavigate(vm);
                }
                else
                {
                    LogWarn("RequestNavigateTcTaskPage - ViewModel is null.");
                }
            }
            catch (Exception ex)
            {
                LogError(ex);
            }
        }

        public void RequestNextStep()
        {
            if (!_workflowController.HasNextTask) return;
            // CompareExchange stores 1 only if the flag was 0 and returns the old value, so a
            // nonzero result means another step is already pending.
            if (Interlocked.CompareExchange(ref _nextStepPending, 1, 0) != 0) return;
#pragma warning disable 4014
            // This is fire-and-forget: the method returns at once, and the delay, the advance and
            // the navigation happen later on a pool thread. HasNextTask is checked before the
            // delay, and a call made while a step is still pending is ignored.
            Task.Run(async () =>
#pragma warning restore 4014
            {
                string id;
                try
                {
                    await Task.Delay(_workflowController.GetDelayTimeNextStep());
                    id = _workflowController.SetCurrentToNextTask().DatabaseIdentifier;
                }
                finally
                {
                    // Clearing in finally keeps a failed delay or advance from blocking next-step
                    // requests for good; the flag is cleared before navigation, so a new request
                    // may begin while this page is still being shown.
                    Interlocked.Exchange(ref _nextStepPending, 0);
                }
                var viewModel = _viewModelManager.GetViewModelById(id);
                RequestNavigateTcTaskPage(viewModel);
            });
        }

        /// <summary>
        /// Runs on the caller's thread with no delay and does not look at the pending next-step
        /// flag.
        /// </summary>
        public void RequestPreviousStep()
        {
            if (!_workflowController.HasPreviousTask) return;
            var id = _workflowController.SetCurrentToPreviousTask().DatabaseIdentifier;
            var viewModel = _viewModelManager.GetViewModelById(id);
            RequestNavigateTcTaskPage(viewModel);
        }

        public void RequestStartOver()
        {
#pragma warning disable 4014
            Task.Run(() =>
#pragma warning restore 4014
            {
                try
                {
                    // Makes the next ConfigurationManager.AppSettings read reload values from the
                    // configuration file.
                    ConfigurationManager.RefreshSection("appSettings");
                    MouseControl.ResetCursor();
                    ResetTasksRange();

                    // The initialization function is invoked without a null check, so start-over
                    // needs one supplied to the constructor; a failure here is logged by the catch
                    // below.
                    if (!_initializationFunc.Invoke())
                    {
                        throw new Exception("Error while initializing task list");
                    }

                    // Navigation happens only when SetFirstTask reports success.
                    if (_workflowController.SetFirstTask(true))
                    {
                        var task = _workflowController.CurrentTask;
                        var viewModel = _viewModelManager.GetViewModelById(task.DatabaseIdentifier);
                        RequestNavigateTcTaskPage(viewModel);
                    }
                }
                catch (Exception ex)
                {
                    LogError(ex);
                }
            });
        }

        /// <summary>
        /// Unlike start-over this runs synchronously, and a failed initialization throws to the
        /// caller. It returns false when the controller finds no task for the identifier, after the
        /// reset and initialization have already run.
        /// </summary>
        public bool RequestStepById(string id)
        {
            MouseControl.ResetCursor();

            ResetTasksRange(id);
            if (!_initializationFunc.Invoke())
            {
                throw new Exception("Error while initializing task list");
            }

            var task = _workflowController.SetCurrentTaskByDatabaseIdentifier(id);
            if (task == null) return false;
            var viewModel = _viewModelManager.GetViewModelById(task.DatabaseIdentifier);
            RequestNavigateTcTaskPage(viewModel);
            return true;
        }

        public void RequestRepeatStep()
        {
            // Shows the current task's page again without changing controller state; CurrentTask
            // must not be null.
            var id = _workflowController.CurrentTask.DatabaseIdentifier;
            var viewModel = _viewModelManager.GetViewModelById(id);
            RequestNavigateTcTaskPage(viewModel);
        }

        #region Logging Helper Methods

        private void LogInfo(string message, string context = null)
        {
            // The default context is the runtime type name, so a derived class logs under its own
            // name.
            context ??= DefaultLogContext;
            TcLog4NetWrapper.LogInfo(message, context);
        }

        private void LogWarn(string message, string context = null)
        {
            context ??= DefaultLogContext;
            TcLog4NetWrapper.LogWarn(message, context);
        }

        private void LogError(string message, string context = null)
        {
            context ??= DefaultLogContext;
            TcLog4NetWrapper.LogError(message, context);
        }

        private void LogError(Exception e, string context = null)
        {
            context ??= DefaultLogContext;
            TcLog4NetWrapper.LogError(e, context);
        }

        private string DefaultLogContext => GetType().Name;

        #endregion
    }
}
