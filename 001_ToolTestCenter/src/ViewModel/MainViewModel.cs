/*
 * Hosts the main window of the test center: a lazily created singleton whose constructor builds
 * the dialog hosts, registers an InputManager, configures the slot logger and then prepares the
 * configuration on a background task while a config page is shown as Content. When preparation
 * succeeds, StartUp runs on the UI thread, fetches the static workflow controller, swaps Content
 * to the central view model, builds the wizard navigation commands and, in RetailCalibration mode
 * only, polls the spectrometer state once per second. The workflow controller is shared by
 * export-to-zip, the polling loop and the navigation commands. Closing takes two passes:
 * NotifyClosing cancels the first close and asks the user, and a Yes runs MainWindowOnClosing,
 * which aborts the current task, cancels the hardware, sets a flag and closes the window again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using log4net;
using MathNet.Numerics;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.UI;
using CALREFEN.Common.Utility;
using CALREFEN.Driver;
using CALREFEN.Driver.Constants;
using CALREFEN.Toolkit;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF;
using CALREFEN.UI.WPF.ViewModels;
using CALREFEN.UI.WPF.ViewModels.Controls;
using CALREFEN.UI.WPF.ViewModels.Measurement;
using CALREFEN.UI.WPF.ViewModels.Pages.EventHistory;
using CALREFEN.UI.WPF.Selectors;
using InputManager = CALREFEN.Toolkit.InputManager;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.HardwareDevice;
using Tool.TestCenter.Core.Logging;
using Tool.TestCenter.Core.MouseControl;
using Tool.TestCenter.Properties;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.ViewModel.StartUp;
using Tool.TestCenter.Workflow;
using Tool.TestCenter.Workflow.Tasks;

namespace Tool.TestCenter.ViewModel
{
	internal class MainViewModel : ViewModelBase
	{
        /// <summary>
        /// Backing field of Instance; the first read of Instance runs the private constructor and
        /// stores the result here.
        /// </summary>
        private static MainViewModel _instance;
        /// <summary>
        /// Static and null until StartUp succeeds; the export callback checks for null, while the
        /// polling loop and navigation commands only run after it is set.
        /// </summary>
        private static TestCenterWorkflowControllerBase _workflowController;
        private PrepareConfigDataViewModel _configDataViewModel;

        #region FORM_ACTIVITY_COLORS

        /// <summary>
        /// Frame thickness and title and frame colors that ChangeActivityColors copies into the
        /// bound MultiInstance properties; the active title color is opaque yellow (alpha 255, red
        /// 255, green 255, blue 0).
        /// </summary>
        public int FrameThicknessActive         = 3;
        public int FrameThicknessInActive       = 0;
        public Color ColorActive                = Color.FromArgb(255, 255, 255, 0);
        public Color ColorInActive              = Color.FromRgb(255, 255, 255);
        public Color ColorFrameActive           = Color.FromRgb(255, 255, 0);
        public Color ColorFrameInActive         = Color.FromRgb(255, 255, 255);

        /// <summary>
        /// False until MainWindowOnClosing's finally block sets it; while false, NotifyClosing
        /// cancels every close attempt and asks the user first.
        /// </summary>
        private bool _canCloseWithoutPrompt;

        #endregion

        private string _applicationMode;
        private string _slotName;
        private string _slotAddress;
        private bool _multiInstanceFrame;
        private Color _multiInstanceFrameColor;
        private Color _multiInstanceTitleColor;
        private int _multiInstanceFrameThickness;
        /// <summary>
        /// Passed as the state object of the polling task, whose loop ends once cancellation is
        /// requested on it.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSpectrometerInitializationStateBackgroundWatcher;
        private DeviceAvailableState _hwDeviceInitializationState;
        private RelayCommand _exportToZipCommand;
        private bool _toggleDeveloperSupport;
        private bool _isExportDataVisible;
        private bool _isDeveloperMode;
        /// <summary>
        /// Derived value, recomputed by both the IsExportDataVisible and IsDeveloperMode setters.
        /// </summary>
        private bool _isExportDataVisibleAndDeveloperMode;
        /// <summary>
        /// Public field behind the Content property; assigning it directly raises no
        /// PropertyChanged.
        /// </summary>
        public ViewModelBase _content;
        private RelayCommand _requestNextPageCommand;
        private RelayCommand _requestPreviousPageCommand;
        private RelayCommand _startOverCommand;
        private RelayCommand _repeatPageCommand;
        /// <summary>
        /// The three window lifecycle flags are set by the MainWindowOn handlers and read only for
        /// the log line in ChangeActivityColors.
        /// </summary>
        private bool _isMainWindowSourceInitialized;
        private bool _isMainWindowLoaded;
        private bool _isMainWindowRendered;
        private bool _mainViewForceExit;
        private string _mainViewForceExitMessage;

        /// <summary>
        /// Creates the dialog hosts, popups and window commands, hands user input requests of the workflow to the dialog host,
        /// sets up the slot logger and the inactive look, then prepares the configuration in the background;
        /// the hardware device polling starts once it is prepared (StartUp), as it reads the application mode.
        /// </summary>
        private MainViewModel()
        {
            DialogHost = new MessageDialogHostViewModel();
            DialogOverDialogHost = new MessageDialogHostViewModel();
            AboutBox = new AboutBoxViewModel();
            CultureSelector = new CultureSelectorViewModel();
            HelpMenu = new HelpMenuViewModel(AboutBox, null, Settings.Default.HelpDocFilenameKeys, Settings.Default.PdfReaderExe);
            ToggleDeveloperSupportCommand = new RelayCommand(OnToggleDeveloperSupport);
            ToggleDeveloperModeCommand = new RelayCommand(OnToggleDeveloperMode);
            ExportToZipCommand = new RelayCommand(OnExportToZipRequest);

            // The workflow asks the user through the InputManager of the ServiceLocator (UILink, export to zip).
            var inputManager = new InputManager();
            ServiceLocator.Add(inputManager);
            // Input requests of application, global and external scope raised through the
            // InputManager are listed and shown through DialogOverDialogHost.
            var inputRequestList = new DialogListViewModel(inputManager, DialogOverDialogHost,
                InputRequestScope.Application | InputRequestScope.GlobalScope | InputRequestScope.External);
            // RequestsChanged may fire on any thread, so the list update is marshalled to the
            // application thread.
            inputManager.RequestsChanged += (s, e) => ThreadingOperations.ExecuteOrBeginInvokeInAppThread(() => inputRequestList.Update());

            // Order matters: the logger is configured before anything logs, PrepareView sets the
            // inactive look, and TryPrepareConfigData comes last because it sets Content and
            // starts the background work that ends in StartUp.
            InitializeLogger();
            PrepareView();
            TryPrepareConfigData();
        }

        #region StartUpConditions

        /// <summary>
        /// Runs on the application thread. It is passed to PrepareConfigDataViewModel as its
        /// callback and is also dispatched by the background task after a successful preparation.
        /// </summary>
        private void StartUp()
        {
            _workflowController = TestCenterTestManager.Instance
                .GetWorkflowController();

            // A null controller means the application mode has no workflow; the config page stays
            // as Content with its error info, and neither the central view model nor polling is
            // started.
            if (_workflowController == null)
            {
                _configDataViewModel.ShowErrorInfo(true);
                _configDataViewModel.Message =$"TestCenter start failed. Unsupported Application Mode={TestCenterTestManager.Instance.ApplicationMode}";

                LogError($"TestCenter start failed. Unsupported Application Mode={TestCenterTestManager.Instance.ApplicationMode}");
                return;
            }

            // The central view model and commands are set up before polling starts; both depend on
            // _workflowController being set.
            AssignCentralViewModel();
            TryStartHwDeviceStatePolling();
            LogInfo("TestCenter started.");
        }

        /// <summary>
        /// Shows the config page at once, then prepares the configuration off the UI thread so the
        /// window stays responsive while progress is reported.
        /// </summary>
        private void TryPrepareConfigData() 
        {
            _configDataViewModel = new PrepareConfigDataViewModel(
                () => ThreadingOperations.BeginInvokeInAppThread(StartUp)
                );

            Content = _configDataViewModel;

            // Progress reporter taking a text, an int and a bool; the catch block below uses it
            // with the error text, 0 and true.
            var actionPrepare = new Action<string, int, bool>(_configDataViewModel.SetProgressInfo);

            Task.Run(async () =>
            {
                try
                {
                    // PrepareConfiguration returns a task of bool; it is awaited before its Result
                    // is read, so reading Result does not block.
                    var resultPrepare = TestCenterTestManager.Instance.PrepareConfiguration(actionPrepare);

                    await resultPrepare;

                    if (resultPrepare.Result)
                    {
                        // Set from the background thread before StartUp runs, so its
                        // PropertyChanged is raised from that thread.
                        ApplicationModeAsString = TestCenterTestManager.Instance.ApplicationMode.ToString();
                        _configDataViewModel.ShowErrorInfo(false);
                        // The continuation waits until StartUp has been dispatched to the
                        // application thread.
                        await ThreadingOperations.BeginInvokeInAppThread(StartUp);
                    }
                    else
                    {
                        _configDataViewModel.ShowErrorInfo(true);

                        // On a failed preparation, the app shuts down with exit code -1 only when
                        // the force-exit flag has been set; otherwise the config page remains with
                        // its error info shown.
                        if (MainViewForceExit)
                        {
                            ThreadingOperations.ExecuteOrBeginInvokeInAppThread(
                                () => Application.Current.Shutdown(-1));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are reported as a progress error on the config page.
                    actionPrepare("Config Ini Preparation error !", 0, true);
                    LogError(ex);
                }
            });
        }

        #endregion

        #region Logger

        private void InitializeLogger()
        {
            // The active slot index is passed only when more than one instance is allowed; a
            // single-instance setup passes -1.
            App.ConfigureAppLogger(App.MultiInstance.MaxInstanceCounter > 1 ? App.MultiInstance.ActiveSlotIndex : -1);
        }

        #endregion

        /// <summary>
        /// Replaced by each export request; its token is passed to the blocking wait for the user's
        /// answer.
        /// </summary>
        protected CancellationTokenSource CurrentCancellationTokenSource { get; set; }

        #region ExportToZip

        /// <summary>
        /// Moved to the thread pool because RequestAndWaitForResponse blocks for up to ten minutes
        /// while the dialog is open.
        /// </summary>
        private void OnExportToZipRequest()
        {
            Task.Run(() =>
            {
                RequestInputForExportToZipRequest();
            });
        }

        private void RequestInputForExportToZipRequest()
        {
            // Returns the InputManager that the constructor registered with the ServiceLocator.
            var inputManager = ServiceLocator.TryGet<InputManager>();
            // The default name is built before the dialog opens and depends on the application
            // mode and the workflow controller's serial number.
            var outputFullQualifiedZipfileName = CreateFileNameDefaultExportToZip();

            // Create input fields for export-to-zip-target
            var resultDescriptions = new InputResultDescriptionCollection
            {
                new InputResultDescription(
                    "Filename".Localize(),
                    InputResultType.String,
                    Guid.NewGuid())
                {
                    DefaultValue = outputFullQualifiedZipfileName,
                    Description = "Export current workflow data to (.zip)".Localize()
                },
            };

            // A fresh token source is created for each request.
            CurrentCancellationTokenSource = new CancellationTokenSource();
            var request = new InputDialogRequest(
                null,
                "Export".Localize(),
                "The calibration workflow data of the current hardware device are exported.",
                resultDescriptions,
                InputRequestScope.GlobalScope);

            // Blocks until the user answers, ten minutes pass, or the token is cancelled; the
            // as-cast gives null for any response that is not an InputDialogResponse.
            var waitResult = inputManager.RequestAndWaitForResponse(
                request,
                TimeSpan.FromMinutes(10),
                CurrentCancellationTokenSource.Token) as InputDialogResponse;

            if (waitResult != null && !waitResult.IsCancelled)
            {
                // There is one input field, so the loop picks up its value; with several fields,
                // the last one would win.
                foreach (KeyValuePair<string, object> inputResult in waitResult.Inputs)
                {
                    outputFullQualifiedZipfileName = inputResult.Value.ToString();
                }

                // An emptied file name ends the export without opening the save dialog.
                if (string.IsNullOrEmpty(outputFullQualifiedZipfileName))
                {
                    return;
                }

                // Show Save window, where user may set target (if not using default target path)
                DialogHost.ShowSaveFileDialog(
                    "Export current workflow data to Zip File".Localize(),
                    "zip files (*.zip)|*.zip",
                    outputFullQualifiedZipfileName,
                    (nameOfZipfileFullPath) =>
                    {
                        try
                        {
                            // Before StartUp has succeeded there is no controller and nothing to
                            // export, so the callback returns silently.
                            if (_workflowController == null)
                            {
                                return;
                            }
                            MouseControl.SetCursorWait();
                            // A false result and a thrown exception each show an error dialog,
                            // with the exception's localized message in the second case; the
                            // finally block restores the cursor either way.
                            if (!_workflowController.ExportWorkflowDataToZip(nameOfZipfileFullPath))
                            {
                                DialogHost.ShowDialog(MessageDialogStyle.Error, "Save of zip failed".Localize(),
                                    "See error log for more details.".Localize(), new MessageDialogButtonViewModel("OK".Localize(), true, true));
                            }
                        }
                        catch (Exception ex)
                        {
                            DialogHost.ShowDialog(MessageDialogStyle.Error, "Save of zip failed".Localize(),
                                ex.GetLocalizableMessage().ToString(), new MessageDialogButtonViewModel("OK".Localize(), true, true));
                        }
                        finally
                        {
                            MouseControl.ResetCursor();
                        }
                    });
            }
        }

        /// <summary>
        /// In RetailCalibration and Production mode the name is TestCenterExport_, then the serial,
        /// then a yyyyMMdd-HHmmss timestamp with a .zip extension; every other mode gets the fixed
        /// fallback name.
        /// </summary>
        private string CreateFileNameDefaultExportToZip()
        {
            var applicatonMode = TestCenterTestManager.Instance.ApplicationMode;
            if (applicatonMode == TestCenterApplicationMode.RetailCalibration ||
                applicatonMode == TestCenterApplicationMode.Production)
            {
                // SerialUnknown stands in for a null serial number; otherwise the serial is
                // formatted with GetValueMinLength6.
                var serial = _workflowController.DataContext.SerialNumber == null ? "SerialUnknown" : _workflowController.DataContext.SerialNumber.GetValueMinLength6();
                var filename =
                    $"TestCenterExport_{serial}_{CalrefenDateTime.Now:yyyyMMdd-HHmmss}.zip";
                return filename;
            }

            return "Unknown_FileNameDefaultExportToZip.zip";
        }
        #endregion
        #region Properties

	    /// <summary>
	    /// Bindable properties in this region use the same pattern: the setter stores the value and
	    /// raises PropertyChanged only when the value differs.
	    /// </summary>
	    public string ApplicationModeAsString
	    {
	        get => _applicationMode;
	        set
	        {
	            if (Equals(_applicationMode, value))
	            {
	                return;
	            }

	            _applicationMode = value;
	            OnPropertyChanged();
	        }
	    }

        public string SlotName
        {
            get => _slotName;
            set
            {
                if (Equals(_slotName, value))
                {
                    return;
                }

                _slotName = value;
                OnPropertyChanged();
            }
        }

        public string SlotAddress
        {
            get => _slotAddress;
            set
            {
                if (Equals(_slotAddress, value))
                {
                    return;
                }

                _slotAddress = value;
                OnPropertyChanged();
            }
        }

        public bool MultiInstanceFrame
        {
            get => _multiInstanceFrame;
            set
            {
                if (Equals(_multiInstanceFrame, value))
                {
                    return;
                }

                _multiInstanceFrame = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set only through ChangeActivityColors in this class, like the title color and the frame
        /// thickness.
        /// </summary>
        public Color MultiInstanceFrameColor
        {
            get => _multiInstanceFrameColor;
            set
            {
                if (Equals(_multiInstanceFrameColor, value))
                {
                    return;
                }

                _multiInstanceFrameColor = value;
                OnPropertyChanged();
            }
        }

        public Color MultiInstanceTitleColor
        {
            get => _multiInstanceTitleColor;
            set
            {
                if (Equals(_multiInstanceTitleColor, value))
                {
                    return;
                }

                _multiInstanceTitleColor = value;
                OnPropertyChanged();
            }
        }

        public int MultiInstanceFrameThickness
        {
            get => _multiInstanceFrameThickness;
            set
            {
                if (Equals(_multiInstanceFrameThickness, value))
                {
                    return;
                }

                _multiInstanceFrameThickness = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Lazy singleton: the first access constructs the view model, which sets up logging and
        /// starts configuration preparation.
        /// </summary>
        public static MainViewModel Instance => _instance ?? (_instance = new MainViewModel());


        #endregion

        #region Hardware Integration

        /// <summary>
        /// Polling exists only in RetailCalibration mode; other modes return false and
        /// HwDeviceInitializationState keeps its default value.
        /// </summary>
        private bool TryStartHwDeviceStatePolling()
        {
            if (TestCenterTestManager.Instance.ApplicationMode != TestCenterApplicationMode.RetailCalibration)
            {
                return false;
            }
            _cancellationTokenSpectrometerInitializationStateBackgroundWatcher = new CancellationTokenSource();
            // The token source is the task's state object; each pass rereads SpectrometerDevice
            // from the controller, so a device that is replaced or set later is picked up within
            // about a second.
            Task.Factory.StartNew(async a =>
                {
                    while (!(a as CancellationTokenSource).IsCancellationRequested)
                    {
                        var hwDevice = _workflowController.SpectrometerDevice;
                        SetHwDeviceInitializationState(hwDevice);
                        await Task.Delay(1000);
                    }
                }, _cancellationTokenSpectrometerInitializationStateBackgroundWatcher,
            TaskCreationOptions.LongRunning);
            LogInfo("Hw Device background polling started.");
            return true;
        }

        /// <summary>
        /// Maps the device to a state: a null device gives NotAvailable, an initialized device
        /// gives Available, and any other device gives Initializing.
        /// </summary>
        private void SetHwDeviceInitializationState(ISpectrometerDevice spectrometerDevice)
        {
            if(spectrometerDevice == null)
            {
                HwDeviceInitializationState = DeviceAvailableState.NotAvailable;
                return;
            }
            if (spectrometerDevice.IsInitialized)
            {
                HwDeviceInitializationState = DeviceAvailableState.Available;
                return;
            }

            HwDeviceInitializationState = DeviceAvailableState.Initializing;
        }

        /// <summary>
        /// Because the setter skips equal values, the once-per-second polling raises
        /// PropertyChanged only when the state actually changes.
        /// </summary>
        public DeviceAvailableState HwDeviceInitializationState
        {
            get => _hwDeviceInitializationState;
            protected set
            {
                if (value == _hwDeviceInitializationState)
                {
                    return;
                }

                _hwDeviceInitializationState = value;
                OnPropertyChanged();
            }
        }

        #endregion

        public RelayCommand ExportToZipCommand
        {
            get => _exportToZipCommand;
            set
            {
                if (value == _exportToZipCommand)
                {
                    return;
                }

                _exportToZipCommand = value;
                OnPropertyChanged();
            }
        }

        #region DeveloperSupport

        public ICommand ToggleDeveloperSupportCommand { get; }

        /// <summary>
        /// Flips the flag through its protected setter, which notifies only on a real change.
        /// </summary>
        private void OnToggleDeveloperSupport()
        {
            ToggleDeveloperSupport = !ToggleDeveloperSupport;
        }

        public bool ToggleDeveloperSupport
        {
            get => _toggleDeveloperSupport;
            protected set
            {
                if (value == _toggleDeveloperSupport)
                {
                    return;
                }

                _toggleDeveloperSupport = value;
                OnPropertyChanged();
            }
        }
        public ICommand ToggleDeveloperModeCommand { get; }

        /// <summary>
        /// Flips IsDeveloperMode directly; ToggleDeveloperMode is only a wrapper property over the
        /// same value.
        /// </summary>
        private void OnToggleDeveloperMode()
        {
            IsDeveloperMode = !IsDeveloperMode;
        }

        public bool ToggleDeveloperMode
        {
            get => IsDeveloperMode;
            protected set
            {
                if (value == IsDeveloperMode)
                {
                    return;
                }

                IsDeveloperMode = value;
                OnPropertyChanged();
            }
        }



        public bool IsExportDataVisible
        {
            get => _isExportDataVisible;
            set
            {
                if (_isExportDataVisible == value)
                {
                    return;
                }

                _isExportDataVisible = value;
                // Example: when visible is true and developer mode is false, the result is true in
                // FieldService mode and false in Production mode.
                IsExportDataVisibleAndDeveloperMode =
                    _isExportDataVisible && (IsDeveloperMode ||
                                             TestCenterTestManager.Instance.ApplicationMode ==
                                             TestCenterApplicationMode.FieldService);
                OnPropertyChanged();
            }
        }

        public bool IsDeveloperMode
        {
            get => _isDeveloperMode;
            set
            {
                if (_isDeveloperMode == value)
                {
                    return;
                }

                _isDeveloperMode = value;
                // Same formula as in IsExportDataVisible, evaluated here with the new
                // developer-mode value.
                IsExportDataVisibleAndDeveloperMode =
                    IsExportDataVisible && (_isDeveloperMode ||
                                            TestCenterTestManager.Instance.ApplicationMode ==
                                            TestCenterApplicationMode.FieldService);
                OnPropertyChanged();

                // Keeps the central view model's developer mode in step with this one on every
                // real change.
                TcViewModelManager.Instance.TestCenterCentralViewModel.IsDeveloperMode = value;
            }
        }

        public bool IsExportDataVisibleAndDeveloperMode
        {
            get => _isExportDataVisibleAndDeveloperMode;
            set
            {
                if (_isExportDataVisibleAndDeveloperMode == value)
                {
                    return;
                }

                _isExportDataVisibleAndDeveloperMode = value;
                OnPropertyChanged();
            }
        }
        #endregion


        #region Content Control

        /// <summary>
        /// Starts as the config page and is switched to the central view model by
        /// AssignCentralViewModel; the reference check avoids a notification when the same instance
        /// is assigned again.
        /// </summary>
        public ViewModelBase Content
        {
            get => _content;
            private set
            {
                if (ReferenceEquals(value, _content))
                {
                    return;
                }

                _content = value;
                OnPropertyChanged();
            }
        }
        
        #endregion

        #region Controls and Helpers

        public HelpMenuViewModel HelpMenu { get; }
        public CultureSelectorViewModel CultureSelector { get; }
        public SystemEventListViewModel SystemEvents { get; }
        public AboutBoxViewModel AboutBox { get; }
        public MessageDialogHostViewModel DialogHost { get; }
        public MessageDialogHostViewModel DialogOverDialogHost { get; }

        #endregion

        #region CentralLogic

        /// <summary>
        /// Each navigation command looks up the view model of the workflow's current task by its
        /// DatabaseIdentifier and aborts it with a result: restart, previous, next or retry. The
        /// commands are built here rather than in the constructor because they need the workflow
        /// controller.
        /// </summary>
        private void AssignCentralViewModel()
        {
            var central = TcViewModelManager.Instance.TestCenterCentralViewModel;

            StartOverCommand = new RelayCommand(() =>
            {
                TcViewModelManager.Instance.GetViewModelById(_workflowController
                    .CurrentTask.DatabaseIdentifier).AbortViewModelExecution(TcTaskResult.AbortAndRestart);
            });
            RequestPreviousPageCommand = new RelayCommand(() =>
            {
                TcViewModelManager.Instance.GetViewModelById(_workflowController
                    .CurrentTask.DatabaseIdentifier).AbortViewModelExecution(TcTaskResult.AbortAndPrevious);
            });
            RequestNextPageCommand = new RelayCommand(() =>
            {
                TcViewModelManager.Instance.GetViewModelById(_workflowController
                    .CurrentTask.DatabaseIdentifier).AbortViewModelExecution(TcTaskResult.AbortAndNext);
            });
            RepeatPageCommand = new RelayCommand(() =>
            {
                TcViewModelManager.Instance.GetViewModelById(_workflowController
                    .CurrentTask.DatabaseIdentifier).AbortViewModelExecution(TcTaskResult.Retry);
            });

            // Content is switched before RequestStartOver, so the central view is in place when
            // the wizard begins.
            Content = central;

            central.WizardNavigation.RequestStartOver();
        }

        public RelayCommand RequestNextPageCommand
        {
            get => _requestNextPageCommand;
            set
            {
                if (value == _requestNextPageCommand)
                {
                    return;
                }

                _requestNextPageCommand = value;
                OnPropertyChanged();
            }
        }

        public RelayCommand RequestPreviousPageCommand
        {
            get => _requestPreviousPageCommand;
            set
            {
                if (value == _requestPreviousPageCommand)
                {
                    return;
                }

                _requestPreviousPageCommand = value;
                OnPropertyChanged();
            }
        }

        public RelayCommand StartOverCommand
        {
            get => _startOverCommand;
            set
            {
                if (value == _startOverCommand)
                {
                    return;
                }

                _startOverCommand = value;
                OnPropertyChanged();
            }
        }

        public RelayCommand RepeatPageCommand
        {
            get => _repeatPageCommand;
            set
            {
                if (value == _repeatPageCommand)
                {
                    return;
                }

                _repeatPageCommand = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Log

        /// <summary>
        /// The log helpers fall back to the runtime type name (MainViewModel) as the context when
        /// none is given.
        /// </summary>
        private void LogInfo(string message, string context = null)
        {
            if(context == null)
            {
                context = DefaultLogContext;
            }
            TcLog4NetWrapper.LogInfo(message, context);
        }
        private void LogWarn(string message, string context = null)
        {
            if (context == null)
            {
                context = DefaultLogContext;
            }
            TcLog4NetWrapper.LogWarn(message, context);
        }

        private void LogError(string message, string context = null)
        {
            if (context == null)
            {
                context = DefaultLogContext;
            }
            TcLog4NetWrapper.LogError(message, context);
        }
        private void LogError(Exception e, string context = null)
        {
            if (context == null)
            {
                context = DefaultLogContext;
            }
            TcLog4NetWrapper.LogError(e, context);
        }

        private string DefaultLogContext
        {
            get => this.GetType().Name;
        }

        #endregion

        #region ForceExit

        /// <summary>
        /// Mirrors the value into App.ForceExit; TryPrepareConfigData reads this flag to decide
        /// whether a failed preparation shuts the app down.
        /// </summary>
        public bool MainViewForceExit
        {
            get => _mainViewForceExit;
            set
            {
                if (_mainViewForceExit == value) { return; }

                App.ForceExit = value;
                _mainViewForceExit = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Mirrors the message into App.ForceExitMessage whenever it changes.
        /// </summary>
        public string MainViewForceExitMessage
        {
            get => _mainViewForceExitMessage;
            set
            {
                if (_mainViewForceExitMessage == value) { return; }

                App.ForceExitMessage = value;
                _mainViewForceExitMessage = value;

                OnPropertyChanged();
            }
        }

        #endregion

        /// <summary>
        /// Starts in the inactive look; activation later switches to the active colors.
        /// </summary>
        private void PrepareView()
        {
            ChangeActivityColors(false);
        }

        #region Event Handler

        /// <summary>
        /// Runs on the thread pool as the Yes action of the shutdown question. Whatever path it
        /// takes, the finally block releases the lock, allows closing and closes the main window
        /// again.
        /// </summary>
        public void MainWindowOnClosing()
        {
            Task.Run(() =>
            {
                var workflowController = TestCenterTestManager.Instance
                    ?.GetWorkflowController();

                var currentTask = workflowController?.CurrentTask;

                ContentViewModelBase currentViewModel = null;

                try
                {
                    // With no current task, or below with no view model for it, shutdown proceeds
                    // directly to the finally block.
                    if (currentTask == null)
                    {
                        LogWarn("Task is null when shutting down TestCenter.");
                        return;
                    }

                    currentViewModel = TcViewModelManager.Instance.GetViewModelById(currentTask.DatabaseIdentifier);

                    if (currentViewModel == null)
                    {
                        LogWarn($"No ViewModel found for the current task Database Identifier: {currentTask.DatabaseIdentifier}");
                        return;
                    }

                    // Aborts the running task with AbortAndShutdown, then cancels the hardware
                    // device manager.
                    currentViewModel.AbortViewModelExecution(TcTaskResult.AbortAndShutdown);
                    TcHardwareDeviceManager.Cancel();

                    // When TryEnterLock returns true, the method returns here and the finally
                    // block releases the lock and closes.
                    if (currentViewModel.TryEnterLock())
                    {
                        return;
                    }

                    // Type names are passed through TrimStart with this prefix to shorten the
                    // names in the warning.
                    var removeString = "Tool.TestCenter.";
                    var view = ViewLocator.GetViewType(currentViewModel);

                    var logMessage =
                        "Closing TestCenter was started before finishing [" +
                        currentTask.GetType().FullName.TrimStart(removeString) + "] (["
                        + currentViewModel.GetType().FullName.TrimStart(removeString) +
                        $", {view?.FullName.TrimStart(removeString)}])";
                    LogWarn(logMessage);
                    // Flushes the log with a 5000 argument so the warning is written before the
                    // app closes, then takes the lock with EnterLock.
                    TcLog4NetWrapper.Flush(5000);
                    currentViewModel.EnterLock();
                }
                finally
                {
                    currentViewModel?.ExitLock();
                    // Set before Close is dispatched, so the second closing pass in NotifyClosing
                    // goes through without a prompt.
                    _canCloseWithoutPrompt = true;
                    // Close has to run on the application thread, so it is dispatched there from
                    // this thread-pool task.
                    ThreadingOperations.BeginInvokeInAppThread(() =>
                    {
                        Application.Current.MainWindow?.Close();
                    });
                }
            });
        }

        /// <summary>
        /// Cancels a close while the flag is false and asks the user; Yes starts
        /// MainWindowOnClosing, and No simply dismisses the dialog.
        /// </summary>
        public void NotifyClosing(CancelEventArgs e)
        {
            if (!_canCloseWithoutPrompt)
            {
                e.Cancel = true;
                DialogHost.ShowDialog(
                    MessageDialogStyle.Question,
                    "ShutDownHeader".Localize(),
                    "ShutDownMessage".Localize(),
                    new MessageDialogButtonViewModel("GenericView_UserMessageViewModel_Button_Yes".Localize(), MainWindowOnClosing, isAffirmative: false, isCancel: false, isDefault: true),
                    new MessageDialogButtonViewModel("GenericView_UserMessageViewModel_Button_No".Localize(), true, true));
            }
        }

        public void MainWindowOnDeactivated()
        {
            // ActiveSlotIndex + 1 > 0 holds for index 0 and above; index -1 gives 0, and a null
            // MultiInstance gives null, which compares as false.
            if (App.MultiInstance?.ActiveSlotIndex + 1 > 0)
            {
                ChangeActivityColors(false);
            }
        }

        public void MainWindowOnActivated()
        {
            if (App.MultiInstance?.ActiveSlotIndex + 1 > 0)
            {
                var activeWindow = Application.Current.MainWindow;
                // The main window is activated and focused before the active colors are applied.
                activeWindow.Activate();
                activeWindow.Focus();
                ChangeActivityColors(true);
            }
        }

        public void MainWindowOnSourceInitialized()
        {
            LogInfo("MainWindow_OnSourceInitialized");
            _isMainWindowSourceInitialized = true;
        }

        public void MainWindowOnLoaded()
        {
            LogInfo("MainWindow_OnLoaded");
            _isMainWindowLoaded = true;
        }

        public void MainWindowOnContentRendered()
        {
            LogInfo("MainWindow_OnContentRendered");
            _isMainWindowRendered = true;
        }

        #endregion
        public void ChangeActivityColors(bool isActive)
        {
            // Slot numbers are logged starting at 1, so index 0 logs Slot 1; a null MultiInstance
            // logs -1.
            LogInfo($"TC: {(isActive ? "" : "De")}Activate Slot {(App.MultiInstance?.ActiveSlotIndex + 1) ?? -1} (Init={_isMainWindowSourceInitialized}, Load={_isMainWindowLoaded}, Render={_isMainWindowRendered})");
            // All three bound look properties switch together between the active and inactive
            // values.
            MultiInstanceTitleColor = (isActive ? ColorActive : ColorInActive);
            MultiInstanceFrameColor = (isActive ? ColorFrameActive : ColorFrameInActive);
            MultiInstanceFrameThickness = (isActive ? FrameThicknessActive : FrameThicknessInActive);
        }
	}
}
