/*
 * Guides the hardware preparation that comes before a field service run. The user picks a white
 * certificate and a photometric verification standard file, which are loaded into the workflow
 * data context, enters a user shortcut and, if the task reports an optical unit, confirms a
 * component checkbox. Every change of these inputs recomputes IsPreparationFinished through
 * CheckPreparationFinished. HwPreparationCheckCommand copies the inputs to the context and the
 * task, then runs the task on a worker thread. Progress comes back through the CurrentAction
 * callback given in OnActivate; each report replaces the check-list entry with the same header and
 * rebuilds the list view model.
 */
using JetBrains.Annotations;
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Common.UI;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF;
using CALREFEN.UI.WPF.ViewModels;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Tool.TestCenter.TestCases;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.ViewModel.TestCaseList;
using Tool.TestCenter.Workflow;
using Tool.TestCenter.Workflow.Tasks;

namespace Tool.TestCenter.ViewModel.FieldService
{
    /// <summary>
    /// This ViewModel is responsible for the hardware preparation before a Field service application is started.
    /// </summary>
    [TaskName("PrepareHwDevice")]
    public class PrepareHwDeviceViewModel : ContentViewModelBase
    {
        #region Fields

        /// <summary>
        /// Backs the preparation check list; it is created once, cleared in OnResetData and
        /// OnActivate, and rewritten by ExecuteEntryCheck.
        /// </summary>
        private readonly TestCaseCollection _tcMTestCaseCollectioModel;
        private string _opticalUnit;
        private string _userShortCut;
        /// <summary>
        /// Shared by both file selections, so it holds the directory of whichever file was chosen
        /// last.
        /// </summary>
        private string _namedByteDataDirectory;
        private string _fileNameCertificate;
        private string _fileNamePhotometric;
        private bool _componentChecked;
        private bool _isOpticalUnitMessageVisibile;
        private string _componentUserMessage;

        private bool _isPreparationFinished;

        #endregion

        #region Command

        /// <summary>
        /// Executes hardware preparation commands (i.e. via CAN)
        /// </summary>
        [NotNull]
        public ICommand HwPreparationCheckCommand { get; }

        #endregion

        #region Construction / Destruction 

        /// <summary>
        /// ctor
        /// </summary>
        public PrepareHwDeviceViewModel()
        {
            // The two selection commands are get-only properties, so they can only be assigned
            // here in the constructor.
            _tcMTestCaseCollectioModel = new TestCaseCollection();
            SelectCertificateCommand = new RelayCommand(OnSelectCertificate);
            SelectPhotometricVerificationStandardCommand = new RelayCommand(OnSelectPhotometricVerificationStandard);

            HwPreparationCheckCommand = new RelayCommand(OnExecutionHwPreparationCheck);
        }

        #endregion

        #region OnAction

        /// <summary>
        /// Is invoked when the button HwPreparationCheckCommand is executed.
        /// </summary>
        private void OnExecutionHwPreparationCheck()
        {
            var context = GetWorkflowController().DataContext;

            // The inputs are copied to the data context on the calling thread before the worker is
            // started.
            context.FileNameWhiteCertificate = FileNameCertificate;
            context.FileNamePhotometricVerificationStandard = FileNamePhotometric;
            context.UserShortCut = UserShortCut;

            ResetCursor();
            // With ActionRunning true and no override, CheckPreparationFinished sets
            // IsPreparationFinished to false for the duration of the run.
            ActionRunning = true;
            CheckPreparationFinished();
            // Execute communication actions on worker thread not to block main thread
            Task.Run(() =>
            {
                try
                {
                    // RunTask runs synchronously on the worker thread, and StartTCTaskEvaluation
                    // is reached only if it returns without throwing.
                    var task = GetTask();
                    task.UserShortCut = UserShortCut;
                    task.FileNameWhiteCertificate = FileNameCertificate;
                    task.RunTask();

                    StartTCTaskEvaluation();
                }
                catch (Exception tcException)
                {
                    // The error message is assigned on the application thread because this catch
                    // runs on the worker thread.
                    ThreadingOperations.ExecuteOrBeginInvokeInAppThread(() =>
                    {
                        AssignErrorMessage(tcException.GetLazyLocalizableMessage(), true);
                    });
                }
                finally
                {
                    // ActionRunning is cleared before the re-check, so IsPreparationFinished can
                    // become true again if all inputs are still valid, whether the run succeeded
                    // or failed.
                    ResetCursor();
                    ActionRunning = false;
                    CheckPreparationFinished();
                }
            });
        }

        /// <summary>
        /// Opens the std load dialog and setup0s the white certificate from the choosen file.
        /// </summary>
        private void OnSelectCertificate()
        {
            // The callback receives the chosen file name. The name and directory are stored before
            // NamedByteData.Load runs, and a load failure is shown in an error dialog instead of
            // propagating.
            DialogHost.ShowOpenFileDialog("OpenCertificateTitle".Localize(), "OpenSpectrumFilterTC".Localize(), (fileName) =>
            {
                try
                {
                    FileNameCertificate = fileName;
                    NamedByteDataDirectory = Path.GetDirectoryName(fileName);
                    var context = GetWorkflowController().DataContext;
                    context.SelectedWhiteCertificate = NamedByteData.Load(fileName);
                }
                catch (Exception ex)
                {
                    DialogHost.ShowDialog(MessageDialogStyle.Error,
                        "Import Certificate failed.".Localize(),
                        ex.GetLocalizableMessage().ToString(),
                        new MessageDialogButtonViewModel("OK".Localize(), true, true)
                    );
                }
            });
        }

        /// <summary>
        /// Opens the std load dialog and setup0s the photometic verification standard from the choosen file.
        /// </summary>
        private void OnSelectPhotometricVerificationStandard()
        {
            // Follows the same steps as the certificate selection, but fills FileNamePhotometric
            // and SelectedPhotometricVerificationStandard on the data context.
            DialogHost.ShowOpenFileDialog("OpenSpectrumTitle".Localize(), "OpenSpectrumFilterTC".Localize(), (fileName) =>
            {
                try
                {
                    FileNamePhotometric = fileName;
                    NamedByteDataDirectory = Path.GetDirectoryName(fileName);
                    var context = GetWorkflowController().DataContext;
                    context.SelectedPhotometricVerificationStandard = NamedByteData.Load(fileName);
                }
                catch (Exception ex)
                {
                    DialogHost.ShowDialog(MessageDialogStyle.Error,
                        "Import Spectrum failed.".Localize(),
                        ex.GetLocalizableMessage().ToString(),
                        new MessageDialogButtonViewModel("OK".Localize(), true, true)
                    );
                }
            });
        }

        #endregion

        #region  Events / OnValueChanged

        /// <summary>
        /// Resets all property values.
        /// </summary>
        protected override void OnResetData()
        {
            // UserShortCut is not cleared here because OnActivate reloads it from the data
            // context; clearing the two file names also re-runs CheckPreparationFinished through
            // their setters.
            _tcMTestCaseCollectioModel.Clear();
            OpticalUnit = string.Empty;
            IsOpticalUnitMessageVisibile = false;
            ComponentChecked = false;

            FileNameCertificate = string.Empty;
            FileNamePhotometric = string.Empty;
        }

        /// <summary>
        /// Initializes data
        /// </summary>
        public override void OnActivate()
        {
            // Both flags start false on each activation, so the component checkbox must be
            // confirmed again every time the page is shown.
            ComponentChecked = false;
            IsPreparationFinished = false;

            var ctrl = GetWorkflowController();
            CurrentProfileName = ctrl.DataContext?.ActiveDeviceProfile;
            // Entries from a previous activation are removed and an empty check list is published
            // before the task is initialized and can report actions.
            _tcMTestCaseCollectioModel.Clear();
            RefreshCheckList();

            UserShortCut = ctrl.DataContext.UserShortCut;

            var task = GetTask();
            // CurrentAction is passed as the progress callback; the certificate name handed over
            // is whatever FileNameCertificate holds now, which OnResetData sets to empty.
            task.Initialize(ctrl.DataContext.SpectrometerDevice, ctrl.DataContext.TestBlockInfos, ctrl.DataContext.ActiveDeviceProfile, FileNameCertificate, CurrentAction);

            OpticalUnit = task.OpticalUnit;
            // A null or empty OpticalUnit hides the message, and CheckPreparationFinished then
            // treats the component as checked.
            IsOpticalUnitMessageVisibile = !string.IsNullOrEmpty(OpticalUnit);
            if (IsOpticalUnitMessageVisibile)
            {
                // When no optical unit is reported, ComponentUserMessage keeps its previous text
                // and only its visibility changes.
                LocalizableText locTxtComponentMessage = new LocalizableText("ViewTestSetup_CheckBoxComponent {0}{1}", OpticalUnit, CurrentProfileNameLocalized);
                ComponentUserMessage = locTxtComponentMessage.Localize();
            }

            // This recompute respects ActionRunning, so an activation while an action is still
            // running leaves IsPreparationFinished false.
            CheckPreparationFinished();
        }

        /// <summary>
        /// Is called by the task when the state of an action changes.
        /// </summary>
        private void CurrentAction(TcTaskCurrentAction currentAction, bool isFinished)
        {
            // The localized message may be null, in which case ExecuteEntryCheck shows a fixed
            // missing-configuration text instead.
            var path = GetTask().GetLocalizedActionMsg(currentAction);
            ExecuteEntryCheck(isFinished, currentAction, path);
        }

        #endregion

        #region Standard values

        /// <summary>
        /// Gets the Task object from the work flow.
        /// </summary>
        public TcTaskPrepareHwDevice GetTask()
        {
            return base.GetTask() as TcTaskPrepareHwDevice;
        }

        /// <summary>
        /// Refreshes the control CheckListControl 
        /// </summary>
        private void RefreshCheckList()
        {
            // Each call creates a new list view model that wraps the same collection; the explicit
            // PropertyChanged is needed because the auto-property raises none itself.
            PreparationCheckList = new TestCaseListViewModel(this, _tcMTestCaseCollectioModel);
            OnPropertyChanged(nameof(PreparationCheckList));
        }

        private void ExecuteEntryCheck(bool isFinished, TcTaskCurrentAction header, string path)
        {
            // Header comes from the action enum's ToString, so entries are matched by action name,
            // and SuccessfullyChecked mirrors isFinished.
            var envTc = new EnvironmentHeathCheckTestCase()
            {
                Header = header.ToString(),
                SuccessfullyChecked = isFinished,
                Info = path ?? "Missing configuration value."
            };
            // Example: an action reported first as unfinished and then as finished leaves one
            // entry with SuccessfullyChecked true, now at the end of the list.
            TryRemoveStartEntry(envTc);

            _tcMTestCaseCollectioModel.Add(envTc);
            RefreshCheckList();
        }

        /// <summary>
        /// Removes doubled entries of the hardware control (i.e. start test entries)
        /// </summary>
        private void TryRemoveStartEntry(EnvironmentHeathCheckTestCase envTc)
        {
            // The collection is rebuilt through a copy rather than changed while it is being
            // iterated; every entry with the same header is dropped and the others keep their
            // order.
            var copyTc = new TestCaseCollection();
            foreach (var tc in _tcMTestCaseCollectioModel)
            {
                if (tc.Header.Equals(envTc.Header))
                    continue;

                copyTc.Add(tc);
            }
            _tcMTestCaseCollectioModel.Clear();
            foreach (var tc in copyTc)
            {
                _tcMTestCaseCollectioModel.Add(tc);
            }
        }

        #endregion

        #region Properties 

        /// <summary>
        /// TestCaseMonitoring ViewModel
        /// </summary>
        public TestCaseListViewModel PreparationCheckList { get; set; }

        /// <summary>
        /// Selects the white certificate file.
        /// </summary>
        public ICommand SelectCertificateCommand { get; }

        /// <summary>
        /// Selects the photometric verification standard file.
        /// </summary>
        public ICommand SelectPhotometricVerificationStandardCommand { get; }

        /// <summary>
        /// The name of the OpticalUnit.
        /// </summary>
        public string OpticalUnit
        {
            get => _opticalUnit;
            set
            {
                if (value == _opticalUnit)
                {
                    return;
                }
                _opticalUnit = value;
                OnPropertyChanged(nameof(OpticalUnit));
            }
        }

        /// <summary>
        /// The user short cut.
        /// </summary>
        public string UserShortCut
        {
            get => _userShortCut;
            set
            {
                if (value == _userShortCut)
                {
                    return;
                }
                _userShortCut = value;
                OnPropertyChanged(nameof(UserShortCut));

                // Passing true skips the ActionRunning check, so editing an input while an action
                // runs can still set IsPreparationFinished to true.
                CheckPreparationFinished(true);
            }
        }

        /// <summary>
        /// The directory name of the spectrum.
        /// </summary>
        public string NamedByteDataDirectory
        {
            get => _namedByteDataDirectory;
            set
            {
                if (value == _namedByteDataDirectory)
                {
                    return;
                }
                _namedByteDataDirectory = value;
                OnPropertyChanged(nameof(NamedByteDataDirectory));
            }
        }

        /// <summary>
        /// The file name of the white certificate.
        /// </summary>
        public string FileNameCertificate
        {
            get => _fileNameCertificate;
            set
            {
                if (value == _fileNameCertificate)
                {
                    return;
                }
                _fileNameCertificate = value;
                OnPropertyChanged(nameof(FileNameCertificate));

                CheckPreparationFinished(true);
            }
        }

        /// <summary>
        /// The file name of the photometric verification standard.
        /// </summary>
        public string FileNamePhotometric
        {
            get => _fileNamePhotometric;
            set
            {
                if (value == _fileNamePhotometric)
                {
                    return;
                }
                _fileNamePhotometric = value;
                OnPropertyChanged(nameof(FileNamePhotometric));

                CheckPreparationFinished(true);
            }
        }

        /// <summary>
        /// If true the component has been checked by the user.
        /// </summary>
        public bool ComponentChecked
        {
            get => _componentChecked;
            set
            {
                if (_componentChecked == value)
                {
                    return;
                }
                _componentChecked = value;
                OnPropertyChanged(nameof(ComponentChecked));

                // Checking or unchecking the component updates IsPreparationFinished at once; this
                // matters only while the optical unit message is visible.
                CheckPreparationFinished(true);
            }
        }

        /// <summary>
        ///  If true, the message about the optical unit is set visible
        /// </summary>
        public bool IsOpticalUnitMessageVisibile
        {
            get => _isOpticalUnitMessageVisibile;
            set
            {
                if (_isOpticalUnitMessageVisibile == value)
                {
                    return;
                }
                _isOpticalUnitMessageVisibile = value;
                OnPropertyChanged(nameof(IsOpticalUnitMessageVisibile));
            }
        }

        /// <summary>
        /// Message to the user about the checkbox
        /// </summary>
        public string ComponentUserMessage
        {
            get => _componentUserMessage;
            set
            {
                if (value == _componentUserMessage)
                {
                    return;
                }
                _componentUserMessage = value;
                OnPropertyChanged(nameof(ComponentUserMessage));
            }
        }

        /// <summary>
        /// If true the preparation before the Start Field Service Ap is finished.
        /// </summary>
        public bool IsPreparationFinished
        {
            get => _isPreparationFinished;
            set
            {
                if (_isPreparationFinished == value)
                {
                    return;
                }
                _isPreparationFinished = value;
                OnPropertyChanged(nameof(IsPreparationFinished));
            }
        }

        /// <summary>
        /// Validates the input and changes necessary values. 
        /// </summary>
        private void CheckPreparationFinished(bool ignoreActionRunning = false)
        {
            // Example: both file names set, shortcut "ab", no optical unit message and no action
            // running gives true; an empty shortcut, or a visible message with ComponentChecked
            // false, gives false.
            var isOptUnitChecked = IsOpticalUnitMessageVisibile == false || ComponentChecked;
            // ActionRunning forces false unless ignoreActionRunning is true, which only the input
            // property setters pass.
            IsPreparationFinished = string.IsNullOrEmpty(FileNameCertificate) == false &&
                                    string.IsNullOrEmpty(FileNamePhotometric) == false &&
                                    string.IsNullOrEmpty(UserShortCut) == false &&
                                    isOptUnitChecked && (ActionRunning == false || ignoreActionRunning);

        }

        #endregion

    }
}
