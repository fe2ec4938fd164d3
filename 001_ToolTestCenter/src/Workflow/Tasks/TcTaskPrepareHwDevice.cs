/*
 * Prepares a spectrometer device for a test run. Initialize stores the device, the test block
 * list, the profile name, the white certificate file and a progress callback. RunTask then
 * deinitializes the device, writes the operator shortcut into the quality data store, makes the
 * requested profile active, and deletes the profile's references while applying the white
 * certificate. Each step signals the callback with false before it starts and true after it
 * finishes. A failed profile switch or reference deletion throws TcTaskOperationException, which
 * skips the later steps and their callbacks. ExecuteOperations does none of this work and just
 * returns Continue.
 */
namespace Tool.TestCenter.Workflow.Tasks
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CALREFEN.Driver;
    using Tool.TestCenter.Core.HardwareDevice;
    using Tool.TestCenter.Tests;
    using Tool.TestCenter.Tests.ProtocolCheck;

    [TaskName("PrepareHwDevice")]
    public class TcTaskPrepareHwDevice : TcCenterTaskBase
    {
        #region Private fields

        private ISpectrometerDevice                _spectrometerDevice;
        private string                             _profileName;
        private List<TestBlockInfo>                _testBlockInfos;
        /// <summary>
        /// Every invocation goes through ?., so a null callback silently disables progress
        /// reporting.
        /// </summary>
        private Action<TcTaskCurrentAction, bool>? _currentAction;

        #endregion

        #region Public properties

        public string FileNameWhiteCertificate { get; set; }

        #endregion

        #region Initialization

        public TcTaskPrepareHwDevice()
        {
        }

        public void Initialize(ISpectrometerDevice spectrometerDevice, List<TestBlockInfo> testBlockInfos, string profileName, string fileNameWhiteCertificate, Action<TcTaskCurrentAction, bool> currentAction)
        {
            // A different device that is still initialized is deinitialized before it is replaced.
            // Passing the same device again leaves it untouched.
            if (_spectrometerDevice != null && spectrometerDevice != _spectrometerDevice && _spectrometerDevice.IsInitialized)
            {
                _spectrometerDevice.DeInit();
            }

            _spectrometerDevice         = spectrometerDevice;
            _testBlockInfos             = testBlockInfos;
            _profileName                = profileName;
            this.FileNameWhiteCertificate = fileNameWhiteCertificate;
            _currentAction              = currentAction;
        }

        #endregion

        #region Public methods

        public override TcTaskResult ExecuteOperations()
        {
            return TcTaskResult.Continue;
        }

        public TcTaskResult RunTask()
        {
            // The device is deinitialized before any profile work, whatever state it is in; ?.
            // skips this when Initialize has not supplied a device.
            _spectrometerDevice?.DeInit();

            _currentAction?.Invoke(TcTaskCurrentAction.SetUserShortCut, false);
            // ExecuteSetUserShortCut logs its own problems instead of throwing, so the completion
            // callback fires even when the operator was not stored.
            this.ExecuteSetUserShortCut();
            _currentAction?.Invoke(TcTaskCurrentAction.SetUserShortCut, true);

            _currentAction?.Invoke(TcTaskCurrentAction.SetActiveProfile, false);
            if (this.SetProfileIfRequired() == false)
            {
                throw new TcTaskOperationException(TcTaskErrorNumber.SetActiveProfileFailed,
                                                   GetLocalizableErrorMsg(TcTaskErrorNumber.SetActiveProfileFailed));
            }

            _currentAction?.Invoke(TcTaskCurrentAction.SetActiveProfile, true);

            _currentAction?.Invoke(TcTaskCurrentAction.DeleteReferencesInProfileAndSetWhiteCertificate, false);

            if (this.DeleteReferencesInProfileAndSetWhiteCertificate() == false)
            {
                throw new TcTaskOperationException(TcTaskErrorNumber.DeleteReferencesInProfileAndSetWhiteCertificateFailed,
                                                   GetLocalizableErrorMsg(TcTaskErrorNumber.DeleteReferencesInProfileAndSetWhiteCertificateFailed));
            }

            _currentAction?.Invoke(TcTaskCurrentAction.DeleteReferencesInProfileAndSetWhiteCertificate, true);

            return TcTaskResult.Continue;
        }

        private bool SetProfileIfRequired()
        {
            // The profile change is skipped when the manager reports the profile is already
            // active; otherwise the result of ChangeActiveProfile decides success.
            if (TcHardwareDeviceManager.IsRequiredProfileActive(_spectrometerDevice, _profileName))
            {
                this.LogInfo("Required profile is active. No change required.");
                return true;
            }
            
            return TcHardwareDeviceManager.ChangeActiveProfile(_spectrometerDevice, _profileName);
        }

        private bool DeleteReferencesInProfileAndSetWhiteCertificate()
        {
            try
            {
                // Any exception is logged with the step name and turned into false, so RunTask
                // raises its own TcTaskOperationException with the matching error number.
                return TcHardwareDeviceManager.DeleteReferencesInProfileAndSetWhiteCertificate(_spectrometerDevice, _profileName, FileNameWhiteCertificate, true);
            }
            catch (Exception ex)
            {
                LogError($"{ex.Message} (DeleteReferencesInProfileAndSetWhiteCertificate)");
                return false;
            }
        }

        #endregion

        #region TestCenter protocol pdf and ini settings
        
        public string UserShortCut { get; set; }
        
        public TestBlockInfo GetTestBlockByProfileName()
        {
            // The data context's current test block is preferred. Only when DataContext is null,
            // or it returns null, is _testBlockInfos searched for the first entry whose Profile
            // equals _profileName, compared with case-sensitive string Equals. The result is null
            // when neither source yields a block.
            return this.DataContext?.GetCurrentTestBlock() ?? _testBlockInfos?.FirstOrDefault(info =>
                                                                                                  info.Profile
                                                                                                      .Equals(_profileName));
        }

        public string OpticalUnit
        {
            get
            {
                var testBlockInfo = this.GetTestBlockByProfileName();
                // Returns an empty string rather than null when no test block is found.
                return testBlockInfo == null ? string.Empty : testBlockInfo.OpticalUnit;
            }
        }

        public void ExecuteSetUserShortCut()
        {
            // A missing shortcut or a missing store only produces a warning, and nothing is
            // written.
            if (string.IsNullOrEmpty(UserShortCut))
            {
                LogWarn("UserShortcut not set");
                return;
            }
            
            var tcQualityDataStore = TcQualityDataStore;
            if (tcQualityDataStore == null)
            {
                LogWarn("TcQualityDataStore is not initialized.");
                return;
            }

            try
            {
                // Any exception in this block, including one from using a null test block, is
                // logged and swallowed, and the store is then not saved.
                var testBlock = this.GetTestBlockByProfileName();
                tcQualityDataStore.Configuration = testBlock.TestBlockIdFull;
                
                this.LogInfo($"UpdateProtocolForPdfAndIni Operator={UserShortCut}");
                this.LogInfo($"UpdateProtocolForPdfAndIni Configuration={tcQualityDataStore.Configuration}");

                tcQualityDataStore.Operator = UserShortCut;
                
                // Configuration and Operator are persisted by this single save. The confirmation
                // is logged only when the save reports success.
                if (SaveQualityDataStore(tcQualityDataStore))
                {
                    this.LogInfo($"In QualityDataStore Operator updated value={UserShortCut}");
                }
            }
            catch (Exception ex)
            {
                LogError(ex);
            }
        }
        #endregion
    }
}
