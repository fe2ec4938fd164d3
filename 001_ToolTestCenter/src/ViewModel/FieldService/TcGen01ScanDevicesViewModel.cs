/*
 * Finds the measuring device for the test workflow and shows its hardware data. Activation clears
 * the device from the workflow data context and starts a scan on a background task. No device, two
 * devices sharing an address, a cancelled pick or a mapped task error each end in HandleError,
 * which shows a message and leaves only a repeat button. One device, or one picked in the
 * selection dialog, goes through HandleOperationResult, which fills the display properties and
 * sets IsSuccess once a spectrometer accepts having its profile check turned off. OnApply then
 * copies the device and its info into the workflow controller.
 */
using System;
using System.Threading.Tasks;
using CALREFEN.Common.Data;
using CALREFEN.Driver;
using Tool.TestCenter.Core.Logging;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.ViewModel.Controls;
using Tool.TestCenter.Workflow;
using Tool.TestCenter.Workflow.Tasks;
using CALREFEN.Babel;
using CALREFEN.UI.WPF;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.UI.Base;

namespace Tool.TestCenter.ViewModel.FieldService
{
    [TaskName("TC-GEN.01")]
    public class TcGen01ScanDevicesViewModel : ContentViewModelBase
    {
        #region Ctor
        public TcGen01ScanDevicesViewModel()
        {
        }

        #endregion

        #region Initialization

        protected override void InitializeNavigationViewModel()
        {
            // The forward button's enabled state follows IsSuccess, which in this class becomes
            // true only in HandleOperationResult after a spectrometer has turned off its profile
            // compatibility check.
            AddForwardNavigationButton(null,() => IsSuccess);
        }

        /// <summary>
        /// Reads the task's SpectrometerDevice and DeviceInfo, so it relies on a completed scan;
        /// any exception goes to HandleException, and base.OnApply is then skipped.
        /// </summary>
        protected override void OnApply()
        {
            try
            {
                var controller = GetWorkflowController();
                var task = GetTask();

                //set up new data on the controller
                controller.DataContext.SpectrometerDevice = task.SpectrometerDevice;
                // This call comes before the data context's MaterialDescriptionCombinedText is
                // copied into this view model, so that copy is taken after the controller has
                // received the new device info.
                controller.SetDataByDeviceInfo(task.DeviceInfo);
                MaterialDescriptionCombinedText = controller.DataContext.MaterialDescriptionCombinedText;
                // The version values are copied straight from the device info regardless of
                // HasValidHardwareInfo, unlike the display strings filled in
                // PopulateDeviceInfoData.
                controller.CollectedVersionInfos.FirmwareVersion = task.DeviceInfo.FirmwareBundleVersion;
                controller.CollectedVersionInfos.ElectronicRevision = task.DeviceInfo.ElectronicRevision;
                controller.CollectedVersionInfos.ProductRevision = task.DeviceInfo.ProductRevisionInfo;

                base.OnApply();
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }

        #endregion

        #region Timer

        /// <summary>
        /// Called when the ViewModel is activated.
        /// </summary>
        public override void OnActivate()
        {
            // Clearing the device first means the data context holds no device from an earlier run
            // while the new scan is in progress; OnApply stores the newly found one.
            GetWorkflowController().DataContext.SpectrometerDevice = null;
            TryScanDevices();
        }

        /// <summary>
        /// Resets the view-model data (e.g. when a new device has been connected).
        /// </summary>
        protected override void OnResetData()
        {
            // Restores the pre-scan state (flags false, try counter zero, device text empty)
            // without starting a new scan.
            IsScanningFinished = false;
            IsDeviceFound = false;
            TryScanCounter = 0;
            IsCheckProfileCompatibilitySet = false;
            OnResetDataBeforeScan();
        }
        #endregion Timer

        /// <summary>
        /// Get the TC task of this ViewModel
        /// Can be used by other ViewModels
        /// </summary>
        /// <returns></returns>
        public TcTaskScanDevices GetTask()
        {
            return base.GetTask() as TcTaskScanDevices;
        }

        #region task logic

        /// <summary>
        /// Prepares the UI on the calling thread, passes the try-count callback to the task and
        /// runs the scan itself with Task.Run, so the caller returns at once; the outcome arrives
        /// through the handlers below, not as a return value.
        /// </summary>
        private void TryScanDevices()
        {
            IsDeviceFound = false;
            SetCursorWait();
            OnResetDataBeforeScan();
            var task = GetTask();
            task.Initialize(CurrentTryCountAction);
            try
            {
                Task.Run(() =>
                {
                    try
                    {
                        try
                        {
                            // The scan result is copied into a list so it can be counted and
                            // indexed.
                            var devices = new List<IDevice>(task.ScanDevices());

                            // With several devices, an address shared by two or more of them is
                            // reported as an error instead of offering a choice; for example
                            // addresses A, A, B group into A with count 2 and B with count 1, so
                            // HandleAmbiguousDeviceFound gets A and 2 and no dialog is shown. Only
                            // the first duplicated address found is reported.
                            if (devices.Count > 1)
                            {
                                // Test if we find multiple devices with same IP address
                                var multiples = devices.GroupBy(device => device.DeviceAddress)
                                    .Select(deviceGroup => new
                                    {
                                        Address = deviceGroup.Key,
                                        Count = deviceGroup.Count()
                                    })
                                    .FirstOrDefault(x => x.Count > 1);

                                if (multiples != null)
                                {
                                    HandleAmbiguousDeviceFound(multiples.Address, multiples.Count);
                                }
                                else
                                {
                                    // The wait cursor is cleared before the selection dialog opens
                                    // because the flow now waits for the user; it continues in
                                    // SelectDeviceAction or CancelSelectDeviceAction.
                                    ResetCursor();
                                    ShowDialogForMultipleDevices(devices, SelectDeviceAction, CancelSelectDeviceAction);
                                }
                            }
                            else if (devices.Count == 1)
                            {
                                // ConfigureSelectedDevice must come first, since the DeviceInfo
                                // and SpectrometerDevice passed on the next line are read from the
                                // task afterwards.
                                task.ConfigureSelectedDevice(devices[0]);
                                HandleOperationResult(true, task.DeviceInfo, task.SpectrometerDevice);
                            }
                            else
                            {
                                // An empty scan result gives the same message as the
                                // SpectrometerDeviceNotAvailable task error.
                                HandleNoDeviceFound();
                            }
                        }
                        catch (TcTaskOperationException oe)
                        {
                            LogError(oe);
                            // Known task errors become localized messages through
                            // HandleOperationException.
                            HandleOperationException(oe);
                        }

                        // Set once the scan result has been handled, including when only the
                        // selection dialog was opened; an exception other than
                        // TcTaskOperationException skips this line.
                        IsScanningFinished = true;
                    }
                    catch (Exception ex)
                    {
                        // Catches anything else thrown inside the background task, which could not
                        // reach the outer catch.
                        HandleException(ex);
                    }
                });
            }
            catch (Exception e)
            {
                // Only covers failures while starting Task.Run; exceptions inside the task are
                // handled by the inner catch blocks.
                HandleException(e);
            }
        }

        private void HandleNoDeviceFound()
        {
            HandleError("ErrorDeviceScan_NoHardwareDeviceFound".ToLocalizableText());
        }

        /// <summary>
        /// The localized text is used as a format string with the device count as {0} and the
        /// shared address as {1}.
        /// </summary>
        private void HandleAmbiguousDeviceFound(string address, int count)
        {
            HandleError(
                string.Format("ErrorDeviceScan_MultipleDevicesWithSameIp{0}{1}".Localize(), count, address)
                    .ToLocalizableText());
        }

        /// <summary>
        /// Closing the selection dialog without a device is handled like a scan error, so the view
        /// ends with the error message and the repeat button.
        /// </summary>
        private void CancelSelectDeviceAction()
        {
            HandleError("No device selected.".ToLocalizableText());
        }

        private void HandleOperationException(TcTaskOperationException oe)
        {
            LogError(oe);
            // Error numbers not listed here are only logged, with no message shown and no
            // navigation change.
            switch (oe.ErrorNumber)
            {
                case TcTaskErrorNumber.SpectrometerDeviceNotAvailable:
                    HandleError("ErrorDeviceScan_NoHardwareDeviceFound".ToLocalizableText());
                    return;
                case TcTaskErrorNumber.DeviceInfoNotAvailable:
                    HandleError("ErrorDeviceScan_NoDeviceInfosFound".ToLocalizableText());
                    return;
                case TcTaskErrorNumber.CheckProfileCompatibilitySetFailed:
                    HandleError("ErrorDeviceScan_NoDevicesFound".ToLocalizableText());
                    return;
            }
        }

        /// <summary>
        /// Virtual so derived view models can change how errors are shown; callers include the
        /// background scan task, so all UI work is marshalled to the app thread.
        /// </summary>
        protected virtual void HandleError(LocalizableText localizableMessage)
        {
            ThreadingOperations.ExecuteOrBeginInvokeInAppThread(() =>
            {
                AssignErrorMessage(localizableMessage);
                LogError(localizableMessage.LocalizeInvariant());

                // make sure relevant UI elements are available after the error has been handled
                var wizardNavigation = new WizardNavigationViewModel();
                // A new navigation model holding only a repeat button bound to OnRepeat replaces
                // the current one, so the forward button is not offered after an error.
                wizardNavigation.AddRepeatNavigationButton(OnRepeat);

                SetWizardNavigation(wizardNavigation);
                ResetCursor();
            });
        }

        /// <summary>
        /// Called with true from both the single-device path and SelectDeviceAction; it marks the
        /// device as found and fills the display fields before the spectrometer check decides
        /// success.
        /// </summary>
        private void HandleOperationResult(
            bool executionResult, 
            DeviceHardwareInfo taskDeviceInfo,
            IDevice device)
        {
            ResetCursor();
            if (executionResult)
            {
                var taskInfos = TcLog4NetWrapper.GetMembersAsString(taskDeviceInfo);
                LogInfo("Hardware device found: " + taskInfos);

                IsDeviceFound = true;
                PopulateDeviceInfoData(taskDeviceInfo);
                // Devices that are not an ISpectrometerDevice are shown as found but leave
                // IsSuccess unchanged here.
                if (device is CALREFEN.Driver.ISpectrometerDevice spectrometerDevice)
                {
                    // The check is switched off and the property read back; if the device still
                    // reports it as on, the scan ends with an error instead of success.
                    spectrometerDevice.CheckProfileCompatibility = false;
                    IsCheckProfileCompatibilitySet = spectrometerDevice.CheckProfileCompatibility;
                    if (IsCheckProfileCompatibilitySet)
                    {
                        HandleError("ErrorDeviceScan_ActivateProfileCheckNotPossible".ToLocalizableText());
                    }
                    else
                    {
                        IsSuccess = true;
                    }
                }
            }
            else
            {
                HandleError("HandleOperationResult: Unknown error.".ToLocalizableText());
            }
        }

        /// <summary>
        /// Runs when the user picks a device in the selection dialog and follows the same
        /// configure-then-report path as the single-device case; the cursor is reset after the
        /// result or a mapped TcTaskOperationException.
        /// </summary>
        private void SelectDeviceAction(IDevice device)
        {
            SetCursorWait();
            var scanDeviceTask = GetTask();
            try
            {
                scanDeviceTask.ConfigureSelectedDevice(device);
                HandleOperationResult(true, scanDeviceTask.DeviceInfo, scanDeviceTask.SpectrometerDevice);
            }
            catch (TcTaskOperationException oe)
            {
                HandleOperationException(oe);
            }
            ResetCursor();
        }

        private void CurrentTryCountAction(int tryCount)
        {
            // The task may call this from the scan's background thread, so the counter is set on
            // the app thread.
            ThreadingOperations.ExecuteOrBeginInvokeInAppThread(() =>
            {
                TryScanCounter = tryCount;
            });
        }

        private void ShowDialogForMultipleDevices(
            List<IDevice> devices,
            Action<IDevice> selectDeviceAction,
            Action cancelSelectDeviceAction)
        {
            // The dialog gets an array copy of the list plus both callbacks and is hosted in this
            // view model's DialogHost.
            SelectDevicesDialogViewModel.Show(
                devices.ToArray(),
                selectDeviceAction,
                cancelSelectDeviceAction,
                DialogHost,
                "Devices found".Localize(), false);
        }

        /// <summary>
        /// Clears every displayed device field so values from a previous device are not shown while
        /// a new scan runs.
        /// </summary>
        private void OnResetDataBeforeScan()
        {
            Name = string.Empty;
            BundleInfo = string.Empty;
            DeviceSerial = string.Empty;
            FirmwareVersion = string.Empty;
            ProductRevisionInfo = string.Empty;
            ElectronicRevision = string.Empty;
            ShowBundleInfo = false;
            SapNumber = string.Empty;
        }

        /// <summary>
        /// Each text field falls back to the localized DeviceInfoNotAvailableText when
        /// HasValidHardwareInfo is false; when it is true, ElectronicRevision and FirmwareVersion
        /// are formatted with the current Babel culture.
        /// </summary>
        private void PopulateDeviceInfoData(DeviceHardwareInfo deviceInfo)
        {
            //for backward compatibility -> OnlineChecker driver does not returns valid hardware data
            Name = deviceInfo.HasValidHardwareInfo ? 
                deviceInfo.ProductName : 
                "DeviceInfoNotAvailableText".Localize();

            //Maybe for future -> the hardware data and backward compatibility -> older MSAV devices does not return valid hardware data
            SapNumber = deviceInfo.HasValidHardwareInfo ? 
                deviceInfo.SapNumber : 
                "DeviceInfoNotAvailableText".Localize();

            //for backward compatibility -> older OnlineChecker compatibility layer returns valid hardware data, but is not including any SAP number
            ElectronicRevision = deviceInfo.HasValidHardwareInfo ? 
                deviceInfo.ElectronicRevision.ToString(CALREFEN.Babel.Babel.CurrentCulture) :
                "DeviceInfoNotAvailableText".Localize();
            
            //for backward compatibility -> OnlineChecker driver does not returns valid hardware data
            FirmwareVersion = deviceInfo.HasValidHardwareInfo ? 
                deviceInfo.FirmwareBundleVersion.ToString(CALREFEN.Babel.Babel.CurrentCulture) :
                "DeviceInfoNotAvailableText".Localize();

            DeviceSerial = deviceInfo.HasValidHardwareInfo ? 
                deviceInfo.DeviceSerial : 
                "DeviceInfoNotAvailableText".Localize();

            //for backward compatibility -> OnlineChecker driver does not returns hardware data
            ProductRevisionInfo = deviceInfo.HasValidHardwareInfo ? 
                deviceInfo?.ProductRevisionInfo ?? string.Empty : 
                "DeviceInfoNotAvailableText".Localize(); 

            // Bundle info is taken as is, without the validity check, and only shown when it is
            // neither null nor empty.
            BundleInfo = deviceInfo.FirmwareBundleInfo;
            ShowBundleInfo = !string.IsNullOrEmpty(deviceInfo.FirmwareBundleInfo);
        }

        #endregion complete task logic

        #region Properties

        private string _name;

        /// <summary>
        /// The name of device.
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                // While the field is null, every assignment raises the change notification, even
                // assigning null again; otherwise an equal string is ignored.
                if (_name != null && _name.Equals(value)) return;

                _name = value;
                OnPropertyChanged();
            }
        }

        private string _electronicRevision;

        /// <summary>
        /// The electronic revision of device.
        /// </summary>
        public string ElectronicRevision
        {
            get => _electronicRevision;
            set
            {
                if (_electronicRevision != null && _electronicRevision.Equals(value)) return;

                _electronicRevision = value;
                OnPropertyChanged();
            }
        }

        private string _firmwareVersion;

        /// <summary>
        /// The firmware version of device.
        /// </summary>
        public string FirmwareVersion
        {
            get => _firmwareVersion;
            set
            {
                if (_firmwareVersion != null && _firmwareVersion.Equals(value)) return;

                _firmwareVersion = value;
                OnPropertyChanged();
            }
        }

        private string _productRevisionInfo;

        /// <summary>
        /// The product revision info of the device.
        /// </summary>
        public string ProductRevisionInfo
        {
            get => _productRevisionInfo;
            set
            {
                if (_productRevisionInfo != null && _productRevisionInfo.Equals(value)) return;

                _productRevisionInfo = value;
                OnPropertyChanged();
            }
        }

        private string _bundleInfo;

        /// <summary>
        /// Optional bundle info needs to get shown beside Firmware version of device.
        /// </summary>
        public string BundleInfo
        {
            get => _bundleInfo;
            set
            {
                if (_bundleInfo != null && _bundleInfo.Equals(value)) return;

                _bundleInfo = value;
                OnPropertyChanged();
            }
        }

        private bool _showBundleInfo;

        /// <summary>
        /// Flag if bundle info is shown beside firmware version.
        /// </summary>
        public bool ShowBundleInfo
        {
            get => _showBundleInfo;
            set
            {
                if (_showBundleInfo == value) return;
                _showBundleInfo = value;
                OnPropertyChanged();
            }
        }

        private int _tryScanCounter;

        /// <summary>
        /// The current count of devices scans.
        /// </summary>
        public int TryScanCounter
        {
            get => _tryScanCounter;
            set
            {
                if (_tryScanCounter == value) return;
                _tryScanCounter = value;
                OnPropertyChanged();
            }
        }

        private bool _isScanningFinished;

        /// <summary>
        /// Denotes whether the scanning has finished and the device was found or not found.
        /// </summary>
        public bool IsScanningFinished
        {
            get => _isScanningFinished;
            set
            {
                if (_isScanningFinished == value) return;
                _isScanningFinished = value;
                OnPropertyChanged();
            }
        }

        private bool _isDeviceFound;

        /// <summary>
        /// Denotes whether the hardware device was found or not found.
        /// </summary>
        public bool IsDeviceFound
        {
            get => _isDeviceFound;
            set
            {
                if (_isDeviceFound == value) return;
                _isDeviceFound = value;
                OnPropertyChanged();
            }
        }

        private bool _isCheckProfileCompatibilitySet;

        /// <summary>
        /// Denotes whether the profile compatibility way set or not.
        /// </summary>
        public bool IsCheckProfileCompatibilitySet
        {
            get => _isCheckProfileCompatibilitySet;
            set
            {
                if (_isCheckProfileCompatibilitySet == value) return;
                _isCheckProfileCompatibilitySet = value;
                OnPropertyChanged();
            }
        }

        #endregion
    }
}
