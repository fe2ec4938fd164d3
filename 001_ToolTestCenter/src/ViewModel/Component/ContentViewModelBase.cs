/*
 * Base class for wizard pages that each run one workflow task and turn its result into a
 * navigation request. OnBeforeActivate takes the execution lock, resets page and task data,
 * installs this page's buttons and error display on the central view model, and hands the workflow
 * data context to the task. OnAfterActivate calls OnActivate, releases the lock and starts a
 * background run. That run takes the lock again and blocks on the execution control until
 * StartTCTaskEvaluation or an abort releases it. It then executes the task and maps the result to
 * a page request in EvaluateTaskResult. Button commands all go through AbortViewModelExecution,
 * whose requested result overrides whatever the task returned.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CALREFEN.Babel;
using CALREFEN.Common.Extensions;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.Selectors;
using CALREFEN.UI.WPF.ViewModels;
using Tool.TestCenter.Core.Logging;
using Tool.TestCenter.Core.MouseControl;
using Tool.TestCenter.Workflow;
using Tool.TestCenter.Workflow.Navigation;
using Tool.TestCenter.Workflow.Tasks;
using Tool.TestCenter.ViewModel.Generic;
using Tool.TestCenter.Core;

namespace Tool.TestCenter.ViewModel.Component
{
    public abstract class ContentViewModelBase : PageViewModelBase
    {
        #region Fields

        /// <summary>
        /// Created in the constructor and installed on the central view model at each activation;
        /// its status changes refresh this page's buttons.
        /// </summary>
        private ErrorDisplayViewModel _errorDisplayViewModel;

        /// <summary>
        /// Gate the background run waits on: StartTCTaskEvaluation opens it, aborts open it with
        /// the cancel flag set, and OnInitialize closes it again for each activation.
        /// </summary>
        private IExecutionControl _executionControl = new ViewModelExecutionControl();
        /// <summary>
        /// Monitor held from OnBeforeActivate to OnAfterActivate and by the background run until
        /// its result is evaluated, so a new activation on another thread waits for the previous
        /// run to finish.
        /// </summary>
        private object _lockExec = new object();

        private LazyLocalizationString _currentActionDescription;
        private bool _actionRunning;
        private bool _isSuccess;
        private bool _triggerFocus;

        /// <summary>
        /// Result of the latest run; Unknown means no result yet, which AbortViewModelExecution
        /// reads as "still waiting or executing".
        /// </summary>
        private TcTaskResult _tcTaskResult;
        /// <summary>
        /// Result requested by a button command; when not Unknown it replaces the task's own result
        /// in EvaluateTaskResult.
        /// </summary>
        private TcTaskResult _tcTaskResultOnAbort;

        /// <summary>
        /// Shared navigation service from the central view model; every page request ends here.
        /// </summary>
        private readonly IWizardNavigation _wizardNavigation;
        /// <summary>
        /// This page's own button set, filled by overrides of InitializeNavigationViewModel and
        /// refreshed by UpdateWizardNavigation even while HandleException shows a different set.
        /// </summary>
        private WizardNavigationViewModel _wizardNavigationViewModel;

        private TestCenterCentralViewModel _tcCentralViewModel;

        private string _sapNumber, _deviceSerial, _currentProfileName, _currentProfileNameLocalized, _productionOrderIdInfo, _materialDescriptionCombinedText, _materialDescriptionShortText;
        #endregion

        /// <summary>
        /// Order matters: the central view model is read first because navigation and developer
        /// mode come from it, and the error display is created before InitializeNavigationViewModel
        /// because the default button callbacks read IsErrorOrWarning through it.
        /// InitializeNavigationViewModel is virtual and called here, so overrides run before the
        /// derived constructor body.
        /// </summary>
        public ContentViewModelBase()
        {
            // Get central view model
            _tcCentralViewModel = TcViewModelManager.Instance.TestCenterCentralViewModel;
            _wizardNavigation = _tcCentralViewModel.WizardNavigation;
            _wizardNavigationViewModel = new WizardNavigationViewModel();

            // Initialize commands
            ContinueCommand = new RelayCommand(OnNext);
            RepeatCommand = new RelayCommand(OnRepeat);
            PreviousPageCommand = new RelayCommand(OnPrevious);
            ClearInputCommand = new RelayCommand(OnClearInput);

            // Get db task identifier via task attribute
            DBIdentifier = GetType().GetCustomAttributes(true).Where(a => a.GetType() == typeof(TaskNameAttribute)).Select(a => a as TaskNameAttribute).FirstOrDefault()?.Name;
            // Developer mode changes update the flag and refresh the buttons; the current value is
            // read afterwards to start from the central state.
            _tcCentralViewModel.IsDeveloperModeEvent += (sender, isDeveloperMode) =>
            {
                IsDeveloperMode = isDeveloperMode;
                UpdateWizardNavigation(sender, null);
            };
            IsDeveloperMode = _tcCentralViewModel.IsDeveloperMode;

            // Initialize error view model
            InitializeErrorDisplayViewModel();

            // Initialize navigation
            InitializeNavigationViewModel();
        }

        /// <summary>
        /// Handler for activating
        /// </summary>
        public abstract void OnActivate();

        /// <summary>
        /// Handles reseting the view model for a new execution.
        /// </summary>
        protected abstract void OnResetData();

        /// <summary>
        /// Blocks until the lock is free; Monitor is reentrant, so the same thread can enter again
        /// but must exit as often.
        /// </summary>
        public void EnterLock()
        {
            System.Threading.Monitor.Enter(_lockExec);
        }

        /// <summary>
        /// Returns false at once instead of waiting when another thread holds the lock.
        /// </summary>
        public bool TryEnterLock()
        {
            return System.Threading.Monitor.TryEnter(_lockExec);
        }

        /// <summary>
        /// Must run on the thread that entered; Monitor throws SynchronizationLockException
        /// otherwise.
        /// </summary>
        public void ExitLock()
        {
            System.Threading.Monitor.Exit(_lockExec);
        }

        /// <summary>
        /// Starts the task execution in a background task.
        /// </summary>
        public void StartTCTaskEvaluation()
        {
            // The event stays signalled, so a call made after OnInitialize but before the run
            // reaches WaitOne still lets it pass; a call before OnBeforeActivate is cleared by
            // ResetBlocking.
            _executionControl.Set();

        }

        /// <summary>
        /// Setting false first makes the true assignment raise a change even when it was already
        /// true, so a bound focus behaviour fires again.
        /// </summary>
        public void SetFocusToConfiguredControl()
        {
            TriggerFocus = false;
            TriggerFocus = true;
        }

        protected void SetCursorWait()
        {
            MouseControl.SetCursorWait();
        }

        protected void ResetCursor()
        {
            MouseControl.ResetCursor();
        }

        protected TestCenterWorkflowControllerBase GetWorkflowController()
        {
            return TestCenterTestManager.Instance.GetWorkflowController();
        }

        #region TaskCommuncation

        private void InitializeViewModelInfos()
        {
            // Null when the data context has no production order.
            ProductionOrderIdInfo = GetWorkflowController().DataContext.ProductionOrder?.Value;

            // Initialize progress indicator and text
            _tcCentralViewModel.ProgressBarVM.InitializeViewModelInfos(GetWorkflowController());
        }

        #endregion

        #region Error Handling

        private void InitializeErrorDisplayViewModel()
        {
            _errorDisplayViewModel = new ErrorDisplayViewModel();
            // The event fires only when the error flag flips, so buttons whose enabled state
            // depends on IsErrorOrWarning refresh on entering and leaving the error state.
            _errorDisplayViewModel.StatusChangedEvent += UpdateWizardNavigation;
        }

        /// <summary>
        /// Assign a error or warning message to the control.
        /// </summary>
        /// <param name="message">The message to show.</param>
        /// <param name="IsError">Whether the assigned message is an error (otherwise a warning).</param>
        protected void AssignErrorMessage(LazyLocalizationString message, bool IsError = true)
        {
            _errorDisplayViewModel.AssignMessage(message, IsError ? ErrorDisplayType.Error : ErrorDisplayType.Warning);
        }

        /// <summary>
        /// Resets the controls error display.
        /// </summary>
        protected void ResetErrorDisplay()
        {
            _errorDisplayViewModel.Reset();
        }

        #endregion

        /// <summary>
        /// Aborts the task execution on the ViewModel.
        /// </summary>
        public void AbortViewModelExecution(TcTaskResult result)
        {
            // Example: Next is pressed while the run waits, so Continue is stored,
            // ForceCancelRequest releases WaitOne, ExecuteTask is skipped and the run's finally
            // evaluates Continue, giving OnApply. If the task had already returned Failed,
            // pressing Repeat skips the cancel branch and evaluates Retry right away on the
            // calling thread.
            _tcTaskResultOnAbort = result;
            if (_tcTaskResult == TcTaskResult.Unknown)
            {
                _executionControl.ForceCancelRequest();
                // Cancellation is passed to the task's own control only when the controller
                // reports at least one task identifier.
                if (GetWorkflowController().GetTaskIdentifiers().Count > 0)
                {
                    GetTask()?.TaskExecutionControl.ForceCancelRequest();
                }
                return;
            }
            // else normal finalize, TcTask execution ended normally (by e.q. exception or result)
            EvaluateTaskResult();
        }

        /// <summary>
        ///  Triggers the TCTask Execution for the corresponding ViewModel
        /// </summary>
        private void OnStartExecution()
        {
            // Runs on a thread-pool thread, so the page stays responsive while blocked in WaitOne
            // or ExecuteTask.
            Task.Run(() =>
            {
                try
                {
                    EnterLock(); // Monitor.Enter, not necessary Monitor.TryEnter because lockExec must not exit before Monitor.Exit() here;                    
                    ActionRunning = true;
                    // Captured before the wait so the log line below names the task that was set
                    // up for this run.
                    var task = GetTask();
                    _executionControl.WaitOne();
                    SetCursorWait();

                    // After a forced cancel the result stays Unknown, and evaluation relies on the
                    // stored abort result.
                    if (!_executionControl.IsForceCancelRequest())
                    {
                        _tcTaskResult = ExecuteTask();
                    }
                    LogInfo($"Task Result={_tcTaskResult}\n\t->[{task.GetType().FullName.TrimStart("Tool.TestCenter.")}]");
                }
                catch (Exception e)
                {
                    // caught error in task execution
                    HandleException(e);
                    // Becomes OnFailed in evaluation unless an abort result overrides it.
                    _tcTaskResult = TcTaskResult.UnhandledException;
                }
                finally
                {
                    ActionRunning = false;
                    ResetCursor();
                    // Evaluation, and with it any navigation request, runs while the lock is still
                    // held; the lock is released only afterwards.
                    EvaluateTaskResult();
                    ExitLock();
                }
            });
        }

        private void EvaluateTaskResult()
        {
            // An abort result always wins, even over a result the task already returned.
            if (_tcTaskResultOnAbort != TcTaskResult.Unknown)
            {
                _tcTaskResult = _tcTaskResultOnAbort;
            }
            // Unknown, reached when neither the run nor an abort produced a result, falls into the
            // default branch and is logged.
            switch (_tcTaskResult)
            {
                case TcTaskResult.Continue:
                    OnApply();
                    break;
                case TcTaskResult.Failed:
                case TcTaskResult.UnhandledException:
                    OnFailed();
                    break;
                case TcTaskResult.Retry:
                    OnRepeatPage();
                    break;
                case TcTaskResult.AbortAndNext:
                    OnNextPage();
                    break;
                case TcTaskResult.AbortAndPrevious:
                    OnPreviousPage();
                    break;
                case TcTaskResult.AbortAndRestart:
                    OnStartOverPage();
                    break;
                case TcTaskResult.AbortAndNewDevice:
                    OnNewDevicePage();
                    break;
                case TcTaskResult.AbortAndSummaryPage:
                    OnRequestSummaryPage();
                    break;
                case TcTaskResult.AbortAndBackToProfileSelection:
                    OnRequestProfileSelectionPage();
                    break;
                // Deliberately handled as a known result with no navigation here.
                case TcTaskResult.AbortAndShutdown:
                    break;
                default:
                    LogError($"Returned TaskResult is unexpected: {_tcTaskResult}");
                    break;
            }
        }

        /// <summary>
        /// Handles page navigation (to the first task page) for back, start over or repeat.
        /// </summary>
        protected void OnStartOverPage()
        {
            _wizardNavigation.RequestStartOver();
        }

        protected void OnPreviousPage()
        {
            _wizardNavigation.RequestPreviousStep();
        }

        protected void OnNextPage()
        {
            _wizardNavigation.RequestNextStep();
        }

        protected void OnRepeatPage()
        {
            LogInfo("OnRepeat.");
            _wizardNavigation.RequestRepeatStep();
        }

        protected void OnRequestStepByID(string id)
        {
            _wizardNavigation.RequestStepById(id);
        }

        protected void OnNewDevicePage()
        {
            // The test mode is cleared before the controller resets, then navigation jumps to the
            // task id it returns.
            GetWorkflowController().DataContext.TestMode = TestCenterTestMode.Unknown;
            var nextTaskId = GetWorkflowController().ResetAndRequestNewDeviceTaskId();
            OnRequestStepByID(nextTaskId);
        }

        protected virtual void OnRequestSummaryPage()
        {
            var workflowController = TestCenterTestManager.Instance.GetWorkflowController();
            // Only a last task named "TC-SUM.01" leads anywhere, and only when SetLastTask reports
            // success; otherwise the request has no effect.
            if (workflowController.GetLastTaskName() == "TC-SUM.01")
            {
                if (workflowController.SetLastTask())
                    _wizardNavigation.RequestNextStep();
            }
        }

        /// <summary>
        /// Method to restarts the test center (starts the task execution to show the profile selection page and to save the results of the executed profiles and the selected next profile).
        /// </summary>
        protected virtual void OnRequestProfileSelectionPage()
        {
            var workflowController = GetWorkflowController();
            // The controller is told about the extra profile run first, so the next test block id
            // it returns reflects that request.
            workflowController.RequestAdditionalProfileCalibration();

            OnRequestStepByID(workflowController.GetNextTestBlockTaskId());
        }

        protected void SetWizardNavigation(WizardNavigationViewModel wizardNavigation)
        {
            // Replaces only the central view model's button set; _wizardNavigationViewModel is
            // left untouched and is reinstalled at the next activation.
            _tcCentralViewModel.WizardNavigationVM = wizardNavigation;
        }

        protected WizardNavigationViewModel GetWizardNavigation()
        {
            return _wizardNavigationViewModel;
        }

        /// <summary>
        /// The parameterless overloads show the button with no visibility condition and enable it
        /// only while an error or warning is shown.
        /// </summary>
        protected void AddBackwardNavigationButton() => _wizardNavigationViewModel.AddBackwardNavigationButton(OnPrevious, null, () => IsErrorOrWarning);

        protected void AddBackwardNavigationButton(Func<bool> isVisibleFunc, Func<bool> isEnabledFunc) => _wizardNavigationViewModel.AddBackwardNavigationButton(OnPrevious, isVisibleFunc, isEnabledFunc);

        protected void AddForwardNavigationButton() => _wizardNavigationViewModel.AddForwardNavigationButton(OnNext, null, () => IsErrorOrWarning);
        
        /// <summary>
        /// A call with no arguments binds to the parameterless overload above, because C# prefers
        /// the candidate without optional parameters.
        /// </summary>
        protected void AddForwardNavigationButton(Func<bool> isVisibleFunc = null, Func<bool> isEnabledFunc = null) => _wizardNavigationViewModel.AddForwardNavigationButton(OnNext, isVisibleFunc, isEnabledFunc);
        
        protected void AddResetNavigationButton() => _wizardNavigationViewModel.AddResetNavigationButton(OnStartOver, null, () => IsErrorOrWarning);
        
        protected void AddResetNavigationButton(Func<bool> isVisibleFunc, Func<bool> isEnabledFunc) => _wizardNavigationViewModel.AddResetNavigationButton(OnStartOver, isVisibleFunc, isEnabledFunc);

        protected void AddRepeatNavigationButton() => _wizardNavigationViewModel.AddRepeatNavigationButton(OnRepeat, null, () => IsErrorOrWarning);

        protected void AddRepeatNavigationButton(Func<bool> isVisibleFunc, Func<bool> isEnabledFunc) => _wizardNavigationViewModel.AddRepeatNavigationButton(OnRepeat, isVisibleFunc, isEnabledFunc);

        /// <summary>
        /// New device and summary buttons get no conditions at all.
        /// </summary>
        protected void AddOnNewDeviceNavigationButton() => _wizardNavigationViewModel.AddOnNewDeviceNavigationButton(OnNewDevice, null, null);

        protected void AddOnNewDeviceNavigationButton(Func<bool> isVisibleFunc, Func<bool> isEnabledFunc) => _wizardNavigationViewModel.AddOnNewDeviceNavigationButton(OnNewDevice, isVisibleFunc, isEnabledFunc);

        protected void AddOnRequestSummaryPageNavigationButton() => _wizardNavigationViewModel.AddOnRequestSummaryPageNavigationButton(OnRequestSummary, null, null);

        protected void AddOnRequestSummaryPageNavigationButton(Func<bool> isVisibleFunc, Func<bool> isEnabledFunc) => _wizardNavigationViewModel.AddOnRequestSummaryPageNavigationButton(OnRequestSummary, isVisibleFunc, isEnabledFunc);

        protected void AddCustomButton(GenericButtonViewModel button) => _wizardNavigationViewModel.AddCustomButton(button);

        #region Navigation

        public bool IsErrorOrWarning => _errorDisplayViewModel.IsErrorOrWarning;

        /// <summary>
        /// Has the EventHandler signature so it can subscribe directly to StatusChangedEvent.
        /// </summary>
        protected void UpdateWizardNavigation(object sender = null, EventArgs e = null)
            => _wizardNavigationViewModel?.UpdateButtons();

        /// <summary>
        /// Initializes the navigational view-model. Gets called in the constructor. Implement for individual navigational candies.
        /// </summary>
        protected virtual void InitializeNavigationViewModel() { }

        #endregion

        #region Core bound commands
        /// <summary>
        /// All navigation commands route through AbortViewModelExecution, so they behave the same
        /// during a run and after it.
        /// </summary>
        public virtual ICommand ContinueCommand { get; }
        public virtual ICommand RepeatCommand { get; }
        public virtual ICommand PreviousPageCommand { get; }
        public ICommand ClearInputCommand { get; }

        /// <summary>
        /// Called when the user requested to clear the input.
        /// </summary>
        protected virtual void OnClearInput()
        {
            SetFocusToConfiguredControl();
        }

        /// <summary>
        /// Handler for failed task execution
        /// </summary>
        protected virtual void OnFailed()
        {
            // No navigation follows, so the page stays put; the IsSuccess change refreshes the
            // buttons.
            IsSuccess = false;
        }

        /// <summary>
        /// Handler for task execution success
        /// </summary>
        protected virtual void OnApply()
        {
            // Set before navigating so bindings and buttons see success while the next step is
            // requested.
            IsSuccess = true;

            OnNextPage();
        }

        /// <summary>
        /// Pre step the progress on repeat.
        /// </summary>
        protected virtual void OnRepeat()
        {
            AbortViewModelExecution(TcTaskResult.Retry);
        }

        /// <summary>
        /// Starts over the task execution sequence.
        /// </summary>
        protected void OnStartOver()
        {
            AbortViewModelExecution(TcTaskResult.AbortAndRestart);
        }

        /// <summary>
        /// Steps the workflow back.
        /// </summary>
        protected void OnPrevious()
        {
            AbortViewModelExecution(TcTaskResult.AbortAndPrevious);
        }

        /// <summary>
        /// Steps the workflow one step forwards.
        /// </summary>
        protected void OnNext()
        {
            AbortViewModelExecution(TcTaskResult.Continue);
        }

        /// <summary>
        /// Handles page navigation for testing a new device.
        /// </summary>
        protected void OnNewDevice()
        {
            AbortViewModelExecution(TcTaskResult.AbortAndNewDevice);
        }

        /// <summary>
        /// Handles page navigation (to the summary page) for the target value check.
        /// </summary>
        protected void OnRequestSummary()
        {
            AbortViewModelExecution(TcTaskResult.AbortAndSummaryPage);
        }
        #endregion

        #region Public commands bound properties

        /// <summary>
        /// Has a public setter; changing it changes which task GetTask, ExecuteTask and ResetData
        /// work on.
        /// </summary>
        public string DBIdentifier { get; set; }

        /// <summary>
        /// Gets the dialog host of the view model.
        /// </summary>
        public MessageDialogHostViewModel DialogHost => MainViewModel.Instance.DialogHost;
        #endregion

        #region Profile dependend strings

        public string SapNumber
        {
            get => _sapNumber;
            set
            {
                // A null current value always counts as a change, so assigning null twice raises
                // the notification twice.
                if (_sapNumber != null && _sapNumber.Equals(value)) { return; }
                _sapNumber = value;
                OnPropertyChanged(nameof(SapNumber));
            }
        }

        public string DeviceSerial
        {
            get => _deviceSerial;
            set
            {
                // An equal value is pushed to the info field unchanged, while a new value is
                // pushed with leading zeros removed, for example "000123" becomes "123".
                if (_deviceSerial != null && _deviceSerial.Equals(value))
                {
                    _tcCentralViewModel.InfoFieldVM.DeviceSerial = value;
                    return;
                }
                _deviceSerial = value;
                OnPropertyChanged(nameof(DeviceSerial));
                _tcCentralViewModel.InfoFieldVM.DeviceSerial = value.TrimStart('0');
            }
        }

        public string CurrentProfileName
        {
            get => _currentProfileName;
            set
            {
                if (_currentProfileName != null && _currentProfileName.Equals(value)) { return; }
                _currentProfileName = value;
                OnPropertyChanged(nameof(CurrentProfileName));
                // The raw name is handed on; localization happens in the getter of
                // CurrentProfileNameLocalized.
                CurrentProfileNameLocalized = value;
            }
        }

        public bool IsProfiledDevice { get; set; }

        public string CurrentProfileNameLocalized
        {
            // Localizes only when IsProfiledDevice is true and the text is an encoded localizable
            // string; otherwise returns the stored text as is, so IsProfiledDevice should be set
            // before the name.
            get => IsProfiledDevice && _currentProfileNameLocalized.IsEncodedLocalizableText() ? _currentProfileNameLocalized.Localize() : _currentProfileNameLocalized;
            set
            {
                if (_currentProfileNameLocalized != null && _currentProfileNameLocalized.Equals(value))
                {
                    // An equal value still refreshes the info field through the getter, so a later
                    // IsProfiledDevice change shows up on the next assignment.
                    _tcCentralViewModel.InfoFieldVM.CurrentTestBlock = CurrentProfileNameLocalized;
                    return;
                }
                _currentProfileNameLocalized = value;
                OnPropertyChanged(nameof(CurrentProfileNameLocalized));
                _tcCentralViewModel.InfoFieldVM.CurrentTestBlock = CurrentProfileNameLocalized;
            }
        }

        public string ProductionOrderIdInfo
        {
            get => _productionOrderIdInfo;
            set
            {
                // String equality with == also treats null equal to null, so no notification in
                // that case.
                if (_productionOrderIdInfo == value) { return; }
                _productionOrderIdInfo = value;
                OnPropertyChanged(nameof(ProductionOrderIdInfo));
                _tcCentralViewModel.InfoFieldVM.ProductionOrderId = value;
            }
        }

        public string MaterialDescriptionCombinedText
        {
            get => _materialDescriptionCombinedText;
            set
            {
                // The info field's MaterialNumber is refreshed on every assignment, changed or
                // not.
                if (_materialDescriptionCombinedText == value)
                {
                    _tcCentralViewModel.InfoFieldVM.MaterialNumber = value;
                    return;
                }
                _materialDescriptionCombinedText = value;
                OnPropertyChanged(nameof(MaterialDescriptionCombinedText));
                _tcCentralViewModel.InfoFieldVM.MaterialNumber = value;
            }
        }

        public string MaterialDescriptionShortText
        {
            get => _materialDescriptionShortText;
            set
            {
                if (_materialDescriptionShortText != null && _materialDescriptionShortText == value) { return; }
                _materialDescriptionShortText = value;
                OnPropertyChanged(nameof(MaterialDescriptionShortText));
            }
        }
        #endregion

        #region Workflow Task Dependend Properties

        /// <summary>
        /// Gets the current action description.
        /// </summary>
        public LazyLocalizationString CurrentActionDescription
        {
            get => _currentActionDescription;
            set
            {
                if (_currentActionDescription != null && _currentActionDescription.Equals(value)) { return; }
                _currentActionDescription = value;
                OnPropertyChanged(nameof(CurrentActionDescription));
            }
        }

        /// <summary>
        /// Check whether the developer mode is active or not.
        /// </summary>
        public bool IsDeveloperMode { get; private set; }

        /// <summary>
        /// Check whether the control is running a task execution.
        /// </summary>
        public bool ActionRunning
        {
            get => _actionRunning;
            set
            {
                if (_actionRunning == value) { return; }
                _actionRunning = value;
                OnPropertyChanged(nameof(ActionRunning));
            }
        }

        /// <summary>
        /// Check whether the control succeeded its action.
        /// </summary>
        public bool IsSuccess
        {
            get => _isSuccess;
            set
            {
                if (_isSuccess == value) { return; }
                _isSuccess = value;
                OnPropertyChanged(nameof(IsSuccess));
                // Button enable callbacks may depend on success, so they are re-evaluated here.
                UpdateWizardNavigation(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Check whether the control has focus on it. Can be used to trigger focus.
        /// </summary>
        public bool TriggerFocus
        {
            get => _triggerFocus;
            set
            {
                if (_triggerFocus == value) { return; }
                _triggerFocus = value;
                OnPropertyChanged(nameof(TriggerFocus));
            }
        }

        /// <summary>
        /// Method to initialize the ViewModel bound properties before the ViewModel gets activated.
        /// </summary>
        protected virtual void OnInitialize()
        {
            // Runs from OnBeforeActivate under the execution lock, before the background run
            // starts.
            IsSuccess = false;
            ActionRunning = false;
            CurrentActionDescription = null;
            // Both results go back to Unknown so AbortViewModelExecution treats the page as
            // running again.
            _tcTaskResult = TcTaskResult.Unknown;
            _tcTaskResultOnAbort = TcTaskResult.Unknown;
            ResetErrorDisplay();
            InitializeViewModelInfos();                     // progress indicator + production order id string
            // Closes both gates and clears old cancel flags, so the new run waits for
            // StartTCTaskEvaluation and is not skipped by a previous abort.
            _executionControl.ResetBlocking();
            GetTask().TaskExecutionControl.ResetBlocking();
        }
        #endregion

        #region Exception Handling

        /// <summary>
        /// Handles caught exceptions during task executions. Shows the error message in the app thread and offers a repeat navigation.
        /// </summary>
        protected virtual void HandleException(Exception e)
        {
            // Marshalled to the application thread because it is called from the background run.
            ThreadingOperations.ExecuteOrBeginInvokeInAppThread(() =>
            {
                AssignErrorMessage(e.GetLazyLocalizableMessage(), true);
                LogError(e.Message);
                LogError(e.StackTrace);

                // A fresh repeat-only set replaces the page's buttons; Repeat then evaluates Retry
                // at once because the result is already UnhandledException.
                var navigation = new WizardNavigationViewModel();
                navigation.AddRepeatNavigationButton(OnRepeat);
                SetWizardNavigation(navigation);

                ResetCursor();
            });
        }
        #endregion

        #region TaskAccess

        /// <summary>
        /// Executes the TCTask Operations for the corresponding ViewModel
        /// </summary>
        /// <returns></returns>
        protected virtual TcTaskResult ExecuteTask()
        {
            // Override point for pages that run extra steps around the task's operations.
            return GetTask().ExecuteOperations();
        }

        /// <summary>
        /// Looked up again on every call, so it follows the current controller and DBIdentifier.
        /// </summary>
        public virtual ITcTask GetTask() => GetWorkflowController().GetTaskByDatabaseIdentifier(DBIdentifier);
        #endregion

        #region ViewModel Navigation

        public override void OnDeactivate(FrameNavigationArgs args)
        {
            LogInfo($"Navigation initiated to {args?.TargetPage?.GetType().Name}");
            var datacontext = GetWorkflowController().DataContext;
        }

        public override void OnBeforeActivate(FrameNavigationArgs args)
        {
            // Blocks while a previous run of this instance still holds the lock; the matching
            // ExitLock is in OnAfterActivate.
            EnterLock();
            // Page data is reset before the task data and before OnInitialize.
            ResetData();    //it is better to have the data set visible as soon as possible:
            OnInitialize();
            // Installs this page's buttons and error display, undoing any set placed by
            // HandleException.
            _tcCentralViewModel.WizardNavigationVM = _wizardNavigationViewModel;
            _tcCentralViewModel.ErrorDisplayVM = _errorDisplayViewModel;
            LogInfo($"Navigation Request came from {args?.SourcePage?.GetType().Name}");
            var viewTypeAccess = ViewLocator.GetViewType(this, string.Empty);

            // The task receives the controller's data context at each activation.
            GetTask().InitializeDataContext(GetWorkflowController().DataContext);
        }

        public void ResetData()
        {
            // The page resets first, then the task.
            OnResetData();
            GetTask().OnResetData();
        }

        public override void OnAfterActivate(FrameNavigationArgs args)
        {
            /* we have also to reset OnAfterActivate because of the problem, that the Dataview of the may be called object
             * content is instatiated not until the page shows the dataview+contains the set ViewModel. Means, the View {Binding} * uses the data of the last call until this event.
             */
            OnActivate();
            // Released before starting the run so the background thread can take the lock;
            // OnActivate above still runs under it.
            ExitLock();
            OnStartExecution();
        }
        #endregion

        #region Logging

        /// <summary>
        /// Writes an information message to the Logger-Output.
        /// </summary>
        protected void LogInfo(string message, string context = null)
        {
            // Defaults to the runtime type name, so derived pages log under their own class name.
            context ??= DefaultLogContext;
            TcLog4NetWrapper.LogInfo(message, context);
        }

        protected void LogWarn(string message, string context = null)
        {
            context ??= DefaultLogContext;
            TcLog4NetWrapper.LogWarn(message, context);
        }

        protected void LogError(string message, string context = null)
        {
            context ??= DefaultLogContext;
            TcLog4NetWrapper.LogError(message, context);
        }

        protected void LogError(Exception e, string context = null)
        {
            context ??= DefaultLogContext;
            TcLog4NetWrapper.LogError(e, context);
        }

        protected string DefaultLogContext => GetType().Name;

        #endregion
    }
}
