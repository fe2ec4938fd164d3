/*
 * Runs the reference measurement step of the workflow. Activation hands the task the controller's
 * spectrometer device, the reference measurement history path and a progress handler, then starts
 * the task evaluation. The handler shows the current action text and keeps a wait cursor during
 * the reference service phases. A failure shows and logs a localized error before the base failure
 * handling runs.
 */
using CALREFEN.Babel;
using CALREFEN.Driver;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.Workflow.Tasks;
using CALREFEN.UI.WPF;

namespace Tool.TestCenter.ViewModel.FieldService
{
    [TaskName("TC-GEN.03")]
    public class TcGen03ExternalReferenceViewModel : ContentViewModelBase
    {
        public TcGen03ExternalReferenceViewModel()
        {
        }

        protected override void InitializeNavigationViewModel()
        {
            AddOnNewDeviceNavigationButton();
            AddRepeatNavigationButton();
        }

        public override void OnActivate()
        {
            //initialize and start asynchron task execution
            TryMeasureExternalReference();
        }

        protected override void OnFailed()
        {
            AssignErrorMessage(new LocalizableText("ErrorExecuteExternalReference"));
            string msg = "ErrorExecuteExternalReference".Localize();
            LogError(msg);

            base.OnFailed();
        }

        protected override void OnResetData()
        {
        }

        public TcTaskReferenceMeasurement GetTask()
        {
            return base.GetTask() as TcTaskReferenceMeasurement;
        }

        #region Topic: decouple task to viewmodel

        private void TryMeasureExternalReference()
        {
            ActionRunning = true; //needed by automatic test

            SetCursorWait();
            var controller = GetWorkflowController();
            var task = GetTask();
            var historyPath = controller?.GetPath2ReferenceMeasurementHistory();
            
            // If the controller is null, both the device and the history path passed here are
            // null.
            task.Initialize(
                controller?.DataContext.SpectrometerDevice,
                historyPath, 
                CurrentActionHandler);

            //trigger async task execution
            StartTCTaskEvaluation();
        }
        #endregion

        #region Topic: Present task to UI

        private void CurrentActionHandler(TcTaskCurrentAction currentAction, bool isFinished)
        {
            CurrentActionDescription = GetTask().GetLazyLocalizedActionMsg(currentAction);
            // For the initializing and executing actions the cursor is set to wait while the step
            // runs and reset once it finishes; other actions only update the description.
            switch (currentAction)
            {
                case TcTaskCurrentAction.InitializingReferenceService:
                case TcTaskCurrentAction.ExecutingReferenceService:
                    {
                        if (isFinished)
                        {
                            ResetCursor();
                        }
                        else
                        {
                            SetCursorWait();
                        }
                        break;
                    }
            }
        }

        #endregion
    }
}
