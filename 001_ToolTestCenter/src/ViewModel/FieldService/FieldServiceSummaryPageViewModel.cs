/*
 * Drives the summary page shown after a test block. On activation it reads the block result from
 * the workflow controller and, when the current block allows saving, flushes the quality data
 * store and checks for the protocol file. It then shuts down the equipment and spectrometer and
 * starts task evaluation. On apply it marks the matching test spec profile, finishes the active
 * block in the progress view and decides whether a return to profile selection is needed. Two
 * custom navigation buttons, enabled through IsProtocolAvailable and
 * IsNextProfileSelectionRequired, open the protocol in a bundled PDF reader or go back to profile
 * selection.
 */
using JetBrains.Annotations;
using CALREFEN.Babel;
using CALREFEN.UI.Base;
using EvraFen.QualityData;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Tool.TestCenter.Core;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.ViewModel.Generic;
using Tool.TestCenter.Workflow;
using Tool.TestCenter.Workflow.Tasks;

namespace Tool.TestCenter.ViewModel.FieldService
{
    /// <summary>
    /// ViewModel for the summary page
    /// </summary>
    [TaskName("TC-SUM.01")]
    public class FieldServiceSummaryPageViewModel : ContentViewModelBase
    {
        /// <summary>
        /// Relative to the application base directory; OpenSumatraPdfReader combines the two and
        /// returns false when the executable is not found there.
        /// </summary>
        private static readonly string FileNameSumatraPdfReaderExe = @"PrintUtils\SumatraPDF.exe";

        private bool _isQDSNull;
        private bool _isShowComment;
        private string _optionalUserComment;
        private bool _isNextProfileSelectionRequired;
        private bool _isTestBlockResultSuccess;
        /// <summary>
        /// Holds the enum default after OnResetData until OnActivate copies in the result reported
        /// by the workflow controller; OnApply passes it on to the progress view.
        /// </summary>
        private TestStatus _testBlockResult;
        private bool _isProtocolAvailable;
        private bool _isPageActivated;
        /// <summary>
        /// Holds a directory, the result of Path.GetDirectoryName on the protocol file, not the
        /// protocol file path itself.
        /// </summary>
        private string _pathToProtocolFile;

        #region Construction / Destruction

        /// <summary>
        /// Constructor
        /// </summary>
        public FieldServiceSummaryPageViewModel()
        {
        }

        #endregion

        #region NavigationViewModel

        /// <summary>
        /// Initializes the navigation view model.
        /// </summary>
        protected override void InitializeNavigationViewModel()
        {
            AddOnNewDeviceNavigationButton();
            AddCustomOpenProtocolButton();
            AddCustomBackToProfileSelectionButton();
        }

        private void AddCustomOpenProtocolButton()
        {
            // Enabled only while IsProtocolAvailable is true, which OnActivate sets from
            // File.Exists on the protocol path; that property's setter calls
            // UpdateWizardNavigation so navigation is told of each change.
            var openProtocol = new GenericButtonViewModel()
            {
                Command = new RelayCommand(OnOpenProtocol),
                Icon = CALREFEN.UI.WPF.Resources.Icons.KnownGlyphIcon.Document,
                IsEnabledFunc = () => IsProtocolAvailable,
                IsDefault = true,
                Tooltip = new LazyLocalizationString(new LocalizableText("ViewFieldServiceSummaryPage_ButtonOpenPdf")),
                OrderById = 4,
            };
            AddCustomButton(openProtocol);
        }

        private void AddCustomBackToProfileSelectionButton()
        {
            // Aborts the page with AbortAndBackToProfileSelection; enabled only after OnApply has
            // found another pending test block or a result other than Passed.
            var backToProfileSelectionAfterStart = new GenericButtonViewModel()
            {
                Command = new RelayCommand(() => AbortViewModelExecution(TcTaskResult.AbortAndBackToProfileSelection)),
                Icon = CALREFEN.UI.WPF.Resources.Icons.KnownGlyphIcon.NextPage,
                IsEnabledFunc = () => IsNextProfileSelectionRequired,
                IsDefault = true,
                Tooltip = new LazyLocalizationString(new LocalizableText("ViewFieldServiceSummaryPage_ButtonBackToProfileSelection")),
                OrderById = 6,
            };
            AddCustomButton(backToProfileSelectionAfterStart);
        }

        #endregion

        #region Commands

        private void OnOpenProtocol()
        {
            try
            {
                // Asks the controller for the full protocol path again because PathToProtocolFile
                // keeps only its directory.
                var workFlowController = GetWorkflowController();
                var fileToOpen = workFlowController.GetPathToProtocolFile();

                // The bool result is discarded, so a missing reader executable opens nothing and
                // raises no error here.
                OpenSumatraPdfReader(fileToOpen);
            }
            catch (Exception e)
            {
                // The exception is written to the console and then rethrown unchanged, so the
                // command's caller still sees the failure.
                Console.WriteLine(e);
                throw;
            }
        }

        #endregion

        #region OnVMActions

        /// <summary>
        /// Resets all data so no values of prior executions stick around.
        /// </summary>
        protected override void OnResetData()
        {
            // OptionalUserComment and PathToProtocolFile are not reset here; the comment is
            // cleared in OnClearInput instead.
            TestBlockResult = default;
            IsTestBlockResultSuccess = false;
            IsPageActivated = false;
            IsProtocolAvailable = false;
            IsNextProfileSelectionRequired = false;
            IsShowComment = false;
            IsQDSNull = false;
        }

        /// <inheritdoc />
        protected override void OnApply()
        {
            // SetTestSpecProfiles queries HasTestBlockSuccessfullyFinished again, while
            // FinishActiveTestBlock uses the TestBlockResult captured during OnActivate.
            SetTestSpecProfiles();

            TcViewModelManager.Instance.TestCenterCentralViewModel.TestProgressVM.FinishActiveTestBlock(TestBlockResult);

            var workFlowController = GetWorkflowController();
            // Example: a Passed block with no further block available gives false, so the
            // back-to-profile-selection button stays disabled; any other result, or any pending
            // next block, gives true.
            IsNextProfileSelectionRequired = workFlowController.IsNextTestBlockAvailable() || TestBlockResult != TestStatus.Passed;
        }

        private void SetTestSpecProfiles()
        {
            var workFlowController = GetWorkflowController();
            // No values must be set when fail
            if (!workFlowController.HasTestBlockSuccessfullyFinished(out _))
                return;

            if (workFlowController.DataContext.TestSpecProfiles == null)
                return;

            // Only the first profile whose TestBlockIdFull equals the active profile's is updated;
            // both branches return right after marking it, so later entries with the same id stay
            // unchanged.
            foreach (var cfg in workFlowController.DataContext.TestSpecProfiles)
            {
                if (!cfg.TestBlockIdFull.Equals(workFlowController.DataContext.TestSpecProfile.TestBlockIdFull))
                {
                    continue;
                }
                // Profiled devices get IsProfileAlreadyCalibrated and all other profiles get
                // IsAlreadyDone; a single call never sets both.
                if (cfg.IsProfiledDevice)
                {
                    cfg.IsProfileAlreadyCalibrated = true;
                    return;
                }

                cfg.IsAlreadyDone = true;
                return;
            }
        }

        /// <summary>
        /// Clears the data of user input.
        /// </summary>
        protected override void OnClearInput()
        {
            // The comment is emptied before the base class handles its own input clearing.
            OptionalUserComment = string.Empty;
            base.OnClearInput();
        }

        #endregion

        #region SumatraReader

        /// <summary>
        /// Open the SumatraPdf Reader.
        /// </summary>
        public bool OpenSumatraPdfReader(string fileNamePdfToOpen, ProcessWindowStyle windowStyle = ProcessWindowStyle.Normal)
        {
            // The base directory of the running application is used rather than the current
            // working directory, so the reader is looked up next to the executable.
            var pathExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileNameSumatraPdfReaderExe);

            if (!CALREFEN.Common.IO.CalrefenFile.Exists(pathExe))
            {
                return false;
            }

            System.Diagnostics.Process process = null;
            try
            {
                // ArgumentList passes the PDF path as a single argument, so the framework quotes
                // paths containing spaces; a null path becomes an empty argument.
                process = new System.Diagnostics.Process()
                {
                    StartInfo = new System.Diagnostics.ProcessStartInfo()
                    {
                        CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Normal,
                        FileName = pathExe,
                        ArgumentList = { fileNamePdfToOpen ?? string.Empty }
                    }
                };
                // Returns the result of Process.Start; Close in the finally block frees only this
                // Process object's resources and does not stop the started reader.
                return process.Start();
            }
            finally
            {
                process?.Close();
            }
        }

        #endregion

        #region IActivate

        /// <inheritdoc />
        public override void OnActivate()
        {
            try
            {
                LogInfo("Display summary");
                SetCursorWait();

                var workflowController = GetWorkflowController();

                // The protocol path panel is shown only in FieldService mode; these two
                // auto-properties raise no change notification of their own.
                IsShowProtocolVisible = workflowController.ApplicationMode == TestCenterApplicationMode.FieldService;
                ProtocolPathLocText = new LocalizableText("ViewFieldServiceSummaryPage_ShowProtocolPath");

                IsQDSNull = workflowController.TcQualityDataStore == null;
                workflowController.ResetTestLogger();

                // The out value is stored whether the method returns true or false, so
                // TestBlockResult always reflects this activation.
                IsTestBlockResultSuccess = workflowController.HasTestBlockSuccessfullyFinished(out var testBlockResult);
                TestBlockResult = testBlockResult;

                // When GetCurrentTestBlock returns null the left side is null, and null == false
                // is false, so nothing is flushed and IsProtocolAvailable keeps its value.
                if (workflowController.GetCurrentTestBlock()?.IsDisabled_SaveToQualityDataStore == false)
                {
                    workflowController.FlushQualityDataStore();

                    var fileNameProtocol = workflowController.GetPathToProtocolFile();
                    PathToProtocolFile = Path.GetDirectoryName(fileNameProtocol);
                    IsProtocolAvailable = File.Exists(fileNameProtocol);
                }

                var context = workflowController.DataContext;

                context?.EquipmentControl?.Deinit();
                context?.SpectrometerDevice?.DeInit();
                // Deinit runs in every mode; only outside FieldService mode are the references
                // dropped, so in FieldService mode the same objects stay on the context.
                if (workflowController.ApplicationMode != TestCenterApplicationMode.FieldService)
                {
                    // reset, for re-initializing in the next run
                    context.EquipmentControl = null;
                    context.SpectrometerDevice = null;
                }

                // Start Task execution
                //  -> decide which additonal tasks will be executed
                StartTCTaskEvaluation();
            }
            finally
            {
                // Runs even when an earlier step throws, so the wait cursor is cleared and
                // IsPageActivated becomes true in both cases.
                ResetCursor();
                IsPageActivated = true;
            }
        }

        #endregion

        #region public

        public TcTaskSummaryPageFsMode GetTask()
        {
            // The as cast yields null when the workflow's current task is of a different type.
            return base.GetTask() as TcTaskSummaryPageFsMode;
        }

        #endregion

        #region Commands

        /// <summary>
        /// SaveComment
        /// </summary>
        public RelayCommand SaveCommentCommand => new RelayCommand(SaveComment);

        /// <summary>
        /// Each read of these properties builds a new RelayCommand; this one flips IsShowComment to
        /// show or hide the comment field.
        /// </summary>
        public RelayCommand ShowCommentCommand => new RelayCommand(() => IsShowComment = !IsShowComment);

        private void SaveComment()
        {
            // Passes the comment, which may be null or empty, to the task and then hides the
            // comment field.
            GetTask().SaveComment(OptionalUserComment);
            IsShowComment = false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Indicates if the <see cref="TestCenterWorkflowControllerBase.TcQualityDataStore"/> =null.
        /// </summary>
        public bool IsQDSNull
        {
            get => _isQDSNull;
            set
            {
                if (value == _isQDSNull)
                {
                    return;
                }
                _isQDSNull = value;
                OnPropertyChanged(nameof(IsQDSNull));
            }
        }

        /// <summary>
        /// Enables/disables the comment field
        /// </summary>
        public bool IsShowComment
        {
            get => _isShowComment;
            private set
            {
                if (value == _isShowComment)
                {
                    return;
                }
                _isShowComment = value;
                OnPropertyChanged(nameof(IsShowComment));
            }
        }

        /// <summary>
        /// Input field for an optional user comment, which is added to the summary.
        /// </summary>
        [CanBeNull]
        public string OptionalUserComment
        {
            get => _optionalUserComment;
            set
            {
                if (Equals(value))
                {
                    return;
                }
                _optionalUserComment = value;
                OnPropertyChanged(nameof(OptionalUserComment));
            }
        }

        /// <summary>
        /// Are there more test blocks to complete the entire test case?
        /// </summary>
        public virtual bool IsNextProfileSelectionRequired
        {
            get => _isNextProfileSelectionRequired;
            set
            {
                if (Equals(value))
                {
                    return;
                }
                _isNextProfileSelectionRequired = value;
                OnPropertyChanged(nameof(IsNextProfileSelectionRequired));
                // notify the viewmodel
                UpdateWizardNavigation(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// True if the profiled device was tested successfully.
        /// </summary>
        // attention: this variable is actually super extending the semantic of this class
        public virtual bool IsTestBlockResultSuccess
        {
            get => _isTestBlockResultSuccess;
            set
            {
                if (Equals(value))
                {
                    return;
                }
                _isTestBlockResultSuccess = value;
                OnPropertyChanged(nameof(IsTestBlockResultSuccess));
            }
        }

        /// <summary>
        /// The result of the current test block.
        /// </summary>
        public TestStatus TestBlockResult
        {
            get => _testBlockResult;
            set
            {
                if (Equals(value))
                {
                    return;
                }
                _testBlockResult = value;
                OnPropertyChanged(nameof(TestBlockResult));
            }
        }

        /// <summary>
        /// True if a protocol is available
        /// </summary>
        public bool IsProtocolAvailable
        {
            get => _isProtocolAvailable;
            set
            {
                if (Equals(value))
                {
                    return;
                }
                _isProtocolAvailable = value;
                OnPropertyChanged(nameof(IsProtocolAvailable));
                // notify the viewmodel
                UpdateWizardNavigation(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Flag, determine if this page is activated by the TC.
        /// </summary>
        public bool IsPageActivated
        {
            get => _isPageActivated;
            set
            {
                if (Equals(value))
                {
                    return;
                }
                _isPageActivated = value;
                OnPropertyChanged(nameof(IsPageActivated));
            }
        }

        /// <summary>
        /// The path of the protocol.
        /// </summary>
        public string PathToProtocolFile
        {
            get => _pathToProtocolFile;
            private set
            {
                if (value == _pathToProtocolFile)
                {
                    return;
                }
                _pathToProtocolFile = value;
                OnPropertyChanged(nameof(PathToProtocolFile));
            }
        }

        /// <summary>
        /// Localized text for describing the protocol path
        /// </summary>
        public LocalizableText ProtocolPathLocText { get; private set; }

        /// <summary>
        /// Determines if the control panel giving access to the protocol path is visible.
        /// </summary>
        public bool IsShowProtocolVisible { get; private set; }

        #endregion
    }
}
