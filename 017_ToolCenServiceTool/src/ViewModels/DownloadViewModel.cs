/*
 * Drives the download tab: it loads an Intel hex file and sends it to a chosen memory of the
 * connected device, pushes or saves descriptor sets, packs a folder of firmware files into a
 * bundle, and burns a bundle onto matching hardware. Each action goes through the shared
 * connection on MainWindowViewModel.Current and reports through its message list or message boxes.
 * The memory choice lives in _currMemNumber, set by display name through CurrentMemNumber, and
 * _lastSelectedFwDir carries the last folder between dialogs. During a burn this instance is
 * passed to the update service as its IProgressDisplay, so the progress methods drive the bar
 * while the call blocks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement;
using CALREFEN.Common.IO;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Download;
using CALREFEN.Driver.Spectrometer.Centaurus.UpdateService;
using CALREFEN.IO;
using CALREFEN.IO.IntelHex;
using CALREFEN.UI.WPF.Win32Interop;
using WinForms = System.Windows.Forms;

using Tool.CenServiceTool.Commands;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia;

namespace Tool.CenServiceTool.ViewModels
{
    public class DownloadViewModel : ViewModelBase, IProgressDisplay
    {
        #region Members

        /// <summary>
        /// Each command is created on the first read of its property and then reused, so every
        /// binding gets the same instance.
        /// </summary>
        private DelegateCommand _chooseFileCommand;
        private DelegateCommand _downloadFirmwareToDeviceCommand;
        private DelegateCommand _downloadDescriptorsToDeviceCommand;
        private DelegateCommand _createFirmwareBundle;
        private DelegateCommand _burnFirmwareBundle;
        private DelegateCommand _saveDescriptorsAsFile;

        /// <summary>
        /// Key into AvailableMemNumbers for the target memory; it starts at 1, changes only through
        /// the CurrentMemNumber setter, and is cast to MemoryNumber when a hex file is downloaded.
        /// </summary>
        private byte _currMemNumber;
        private IntelHexDataSet _hexData;
        /// <summary>
        /// Last firmware folder used, empty until the first pick; it seeds the folder picker and
        /// the save and open dialogs. It is updated when a folder is picked for a new bundle or a
        /// bundle file is confirmed for burning.
        /// </summary>
        private string _lastSelectedFwDir = String.Empty;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public DownloadViewModel()
        {
            // Memory numbers mapped to the names shown in the selection list; CurrentMemNumber
            // converts between the two, so each name has to stay unique.
            AvailableMemNumbers = new Dictionary<byte, string>
            {
                {1, "Microcontroller"},
                {4, "FPGA SI"},
                {5, "FPGA DIO1"},
                {6, "FPGA DIO2"},
                {7, "FPGA 3./4. Channel"},
                {8, "FPGA 5./6. Channel"},
            };

            _currMemNumber = 1;

            // fwx progress
            FwxVisibility = Visibility.Hidden;
            FwxPercent = 0;
            // The product check is on by default; BurnFirmwareBundle passes it both to the
            // hardware match and to the update call.
            CheckMatchingProduct = true;
        }

        #endregion

        #region Public Properties

        #region Commands

        /// <summary>
        /// Command for opening openFile dialog
        /// </summary>
        public ICommand ChooseFileCommand
        {
            get
            {
                if (_chooseFileCommand == null)
                {
                    _chooseFileCommand = new DelegateCommand(ChooseFile);
                }
                return _chooseFileCommand;
            }
        }

        /// <summary>
        /// Command for download of firmware to device.
        /// </summary>
        public ICommand DownloadFirmwareToDeviceCommand
        {
            get { return _downloadFirmwareToDeviceCommand ?? (_downloadFirmwareToDeviceCommand = new DelegateCommand(DownloadFirmwareToDevice)); }
        }

        /// <summary>
        /// Command for download of descriptors to device.
        /// </summary>
        public ICommand DownloadDescriptorsToDeviceCommand
        {
            get { return _downloadDescriptorsToDeviceCommand ?? (_downloadDescriptorsToDeviceCommand = new DelegateCommand(DownloadDescriptorsToDevice)); }
        }

        /// <summary>
        /// Command for creating firmware bundle from implicit files.
        /// </summary>
        public ICommand CreateFirmwareBundleCommand
        {
            get { return _createFirmwareBundle ?? (_createFirmwareBundle = new DelegateCommand(CreateFirmwareBundle)); }
        }

        /// <summary>
        /// Command for burning a hardware matching firmware bundle to device.
        /// </summary>
        public ICommand BurnFirmwareBundleCommand
        {
            get { return _burnFirmwareBundle ?? (_burnFirmwareBundle = new DelegateCommand(BurnFirmwareBundle)); }
        }

        /// <summary>
        /// Command for saving descriptors for device address to file.
        /// </summary>
        public ICommand SaveDescriptorsAsFileCommand
        {
            get { return _saveDescriptorsAsFile ?? (_saveDescriptorsAsFile = new DelegateCommand(SaveDescriptorsAsFile)); }
        }

        #endregion

        #region Visuals

        /// <summary>
        /// Path of selected input file.
        /// </summary>
        public string FilePath { get; private set; }

        /// <summary>
        /// Hex file object.
        /// </summary>
        public IntelHexFile HexFile { get; private set; }

        /// <summary>
        /// Check if the download firmware bundle matches the hardware of the device, always display no check box
        /// </summary>
        public bool CheckMatchingProduct { get; set; }

        /// <summary>
        /// fwx progress percentage
        /// </summary>
        public double FwxPercent { get; set; }

        /// <summary>
        /// Visibility of firmware update progress bar.
        /// </summary>
        public Visibility FwxVisibility { get; set; }

        /// <summary>
        /// fwx progress status
        /// </summary>
        public string FwxStatus { get; set; }

        /// <summary>
        /// Keys are memory numbers and values are the display names that the selection list binds
        /// to.
        /// </summary>
        public Dictionary<byte, string> AvailableMemNumbers { get; private set; }

        public string CurrentMemNumber
        {
            // The lookup needs _currMemNumber to be a key of the dictionary; the setter only ever
            // assigns keys that it finds there.
            get { return AvailableMemNumbers[_currMemNumber]; }
            set
            {
                // Linear search by display name: a name not in the dictionary leaves the selection
                // unchanged, and if two entries shared a name, the last one found would win. For
                // example, setting "FPGA DIO1" selects key 5.
                foreach (var mem in AvailableMemNumbers)
                {
                    if (mem.Value == value)
                    {
                        _currMemNumber = mem.Key;
                    }
                }
            }
        }

        #endregion

        #endregion

        #region Private Methods

        private void ChooseFile()
        {
            using (var dlg = new WinForms.OpenFileDialog())
            {
                dlg.Title = "Choose File...";
                // Each filter pair is label|pattern; whichever is picked, the file is parsed by
                // IntelHexFile.Load.
                dlg.Filter = "Hex files|*.hex|Fpga files|*.fpga";
                var res = dlg.ShowDialog();
                if (res == WinForms.DialogResult.OK)
                {
                    // The path is published before parsing, so the view shows the chosen file even
                    // when it fails to load.
                    FilePath = dlg.FileName;
                    OnPropertyChanged("FilePath");
                    try
                    {
                        // _hexData is reassigned only after a successful load, so it keeps its
                        // previous value if parsing throws.
                        HexFile = IntelHexFile.Load(dlg.FileName);
                        _hexData = HexFile.GetIntelHexDataSet();
                    } catch (Exception ex)
                    {
                        // On a parse error, HexFile is cleared, so a later download does not send
                        // an earlier file.
                        HexFile = null;
                        MainWindowViewModel.Current.Messages.AddMessage(ex.Message, false);
                    }
                }
            }
        }

        /// <summary>
        /// Download fimware to device.
        /// </summary>
        private void DownloadFirmwareToDevice()
        {
            // Without a live connection or a loaded hex file the command does nothing and writes
            // no message.
            if (!MainWindowViewModel.Current.Connection.ConnectionState || HexFile == null)
            {
                return;
            }

            MainWindowViewModel.Current.Messages.AddMessage("Start download firmware ...", false);
            var download = new DownloadService(MainWindowViewModel.Current.Connection.CentaurusServer);
            // A production download is requested unless the memory number is 0 or 100. With the
            // keys 1 and 4 to 8 from the constructor the flag is true; for example, memory 5 gives
            // true.
            var doProductionDownload = ((int)_currMemNumber != 0 && (int)_currMemNumber != 100);
            // The finished message is added as soon as StartDownload returns; if the call throws,
            // that message is not written.
            download.StartDownload(MainWindowViewModel.Current.Connection.DeviceAddress, (MemoryNumber)_currMemNumber, HexFile, false, null, doProductionDownload, false);
            MainWindowViewModel.Current.Messages.AddMessage("Finished download firmware", false);
        }

        /// <summary>
        /// Download descriptor file to device.
        /// </summary>
        private void DownloadDescriptorsToDevice()
        {
            if (!MainWindowViewModel.Current.Connection.ConnectionState)
            {
                return;
            }

            // An empty or whitespace name is reported as an error, and nothing is sent to the
            // device.
            var fileName = MainWindowViewModel.ChooseFile(true, true);
            if (string.IsNullOrWhiteSpace(fileName))
            {
                MainWindowViewModel.Current.Messages.AddMessage("Error: Invalid file name.", false);
                return;
            }

            // Download properties
            var descriptorStore = DescriptorStore.Load(fileName);
            // The start-valid-application entries and the product revision entry are removed
            // first, so they are not among the properties handed to SaveSpecificProperties.
            descriptorStore.RemoveStartValidAppEntries();
            descriptorStore.RemoveProductRevisionEntry();
            MainWindowViewModel.SaveSpecificProperties(descriptorStore.Properties);
        }

        /// <summary>
        /// Create a firmware bundle file from implicit firmware files.
        /// </summary>
        private void CreateFirmwareBundle()
        {
            var mainWindow = MainWindowViewModel.Current.Window;

            // Open folder browse dialog
            var folderPickerDialog = new FolderPicker { SelectedPath = _lastSelectedFwDir, Description = @"Please select directory with firmware files inside:" };
            var windowHandle = new System.Windows.Interop.WindowInteropHelper(mainWindow).Handle;
            // The picker opens in the last used firmware folder; if it is cancelled, nothing else
            // happens.
            if (folderPickerDialog.ShowDialog(null, false) == true)
            {
                try
                {
                    // The folder is remembered even when bundle creation then fails.
                    _lastSelectedFwDir = folderPickerDialog.SelectedPath;

                    // CreateFwxFile is first called without overwrite. Only when it reports false
                    // and the target file exists is the user asked, and only Yes leads to a second
                    // call with overwrite.
                    string fwxFilePath;
                    // Create fwx file without overwrite
                    if (!CenUpdateService.CreateFwxFile(folderPickerDialog.SelectedPath, out fwxFilePath, false) && CalrefenFile.Exists(fwxFilePath))
                    {
                        // Ask user about overwrite
                        var message = $"'{fwxFilePath}' already exists. Overwrite ?";
                        const string caption = "Create firmware bundle";
                        // No is the default button, so pressing Enter keeps the existing bundle.
                        if (MessageBox.Show(mainWindow, message, caption, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) != MessageBoxResult.Yes)
                        {
                            return;
                        }

                        // Create fwx file with overwrite
                        CenUpdateService.CreateFwxFile(folderPickerDialog.SelectedPath, out fwxFilePath, true);
                    }

                    const string caption2 = "Success";
                    var message2 = $"'{fwxFilePath}' created";
                    MessageBox.Show(mainWindow, message2, caption2, MessageBoxButton.OK, MessageBoxImage.Information);
                }
#pragma warning disable CA1031
                catch (Exception ex)
                {
                    // An exception from either CreateFwxFile call or from the existence check ends
                    // up in this error box rather than leaving the command.
                    const string caption = "Error";
                    MessageBox.Show(mainWindow, ex.Message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
                }
#pragma warning restore CA1031
            }
        }

        /// <summary>
        /// Saves metadata descriptors for this device as file.
        /// </summary>
        private void SaveDescriptorsAsFile()
        {
            // Descriptors can only be read over a live connection; otherwise the command does
            // nothing.
            if (!MainWindowViewModel.Current.Connection.ConnectionState)
            {
                return;
            }

            var mainWindow = MainWindowViewModel.Current.Window;
            var windowHandle = new System.Windows.Interop.WindowInteropHelper(mainWindow).Handle;
            var deviceAddress = MainWindowViewModel.Current.Connection.DeviceAddress;
            var descriptorStore = new DescriptorStore();
            // Both extra outputs of LoadCopyOfDescriptors are discarded; only the property
            // collection is kept.
            descriptorStore.Properties = MainWindowViewModel.Current.Connection.CentaurusServer.LoadCopyOfDescriptors(deviceAddress, out _, out _);
            // A null or empty collection takes the warning branch, so an empty descriptor file is
            // never offered for saving.
            if (descriptorStore.Properties != null && descriptorStore.Properties.Count > 0)
            {
                // Only descriptors loaded
                using (var dlg = new WinForms.SaveFileDialog())
                {
                    // {deviceAddress:X} prints the address in hexadecimal; for example, 26 shows
                    // as 1Ah.
                    dlg.Title = $"Save descriptors for device address {deviceAddress:X}h as ...";
                    dlg.Filter = "Descriptor files|*.xml";
                    dlg.InitialDirectory = _lastSelectedFwDir;
                    // The dialog itself asks before replacing an existing file, so the save that
                    // follows writes without another prompt.
                    dlg.OverwritePrompt = true;
                    if (dlg.ShowDialog(WinForms.Control.FromHandle(windowHandle)) == WinForms.DialogResult.OK)
                    {
                        var fileName = dlg.FileName;
                        if (string.IsNullOrWhiteSpace(fileName))
                        {
                            return;
                        }

                        // Store descriptors to file
                        descriptorStore.Name = Path.GetFileNameWithoutExtension(fileName);
                        // The store's Name was just taken from the file name without its
                        // extension, so saving as "unit7.xml" names it "unit7".
                        DescriptorStore.Save(descriptorStore, fileName);

                        // Show a message
                        const string caption = "Success";
                        var message = $"Descriptors for device address {deviceAddress:X}h are stored under '{fileName}'";
                        MessageBox.Show(mainWindow, message, caption, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            else
            {
                // No descriptors loaded
                const string caption = "Error";
                var message = $"Did not find any descriptors for device address {deviceAddress:X}h";
                MessageBox.Show(mainWindow, message, caption, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Burns a firmware bundle file to device after checking whether both match.
        /// </summary>
        private void BurnFirmwareBundle()
        {
            var mainWindow = MainWindowViewModel.Current.Window;
            var windowHandle = new System.Windows.Interop.WindowInteropHelper(mainWindow).Handle;
            // The update service connects by this host name, so the method stops here before the
            // current connection is touched.
            if (string.IsNullOrWhiteSpace(MainWindowViewModel.Current.Connection.Hostname))
            {
                // Force config before bundle update
                const string caption = "Error";
                const string message = "Connection string not specified";
                MessageBox.Show(mainWindow, message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Every bundle burn from this tab uses the production update mode.
            const CALREFEN.Driver.Constants.FirmwareUpdateMode mode = CALREFEN.Driver.Constants.FirmwareUpdateMode.Production;

            // Disconnect device because saving of properties are already in update service
            var hasClosed = MainWindowViewModel.Current.Connection.ConnectionState;
            // If the tool was connected, it disconnects and switches to the device information
            // tab. The finally block at the end reconnects only in that case, whichever path the
            // method leaves by.
            if (hasClosed)
            {
                MainWindowViewModel.Current.Connection.Disconnect();
                MainWindowViewModel.Current.SelectTabByIndex((int)Tabs.DeviceInformation);
            }

            try
            {
                // Show file selection dialog
                using var dlg = new WinForms.OpenFileDialog();
                dlg.Title = "Choose File...";
                dlg.Filter = "Firmware bundles|*.fwx";
                // The appended pattern becomes part of the same entry, "Firmware
                // bundles|*.fwx;*.fwxm", so both extensions are listed under one label.
                dlg.Filter += ";*.fwxm"; // DefaultFirmware
                dlg.InitialDirectory = _lastSelectedFwDir;
                if (dlg.ShowDialog(WinForms.Control.FromHandle(windowHandle)) != WinForms.DialogResult.OK)
                {
                    return;
                }

                // Whether file selection was cancelled
                var fileName = dlg.FileName;
                if (string.IsNullOrWhiteSpace(fileName))
                {
                    return;
                }

                var download = $"'{Path.GetFileName(fileName)}' will be downloaded.\nAre you sure ?";
                // No is the default answer; anything but Yes stops the method before any hardware
                // is queried.
                if (MessageBox.Show(mainWindow, download, "Update", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                {
                    return;
                }

                // The bundle's folder is remembered only after the user has confirmed the
                // download.
                _lastSelectedFwDir = Path.GetDirectoryName(fileName);
                // Reads the hardware present over the configured connection type and host, then
                // selects the entries that match the bundle. The last argument asks for a match
                // without the product check when CheckMatchingProduct is off.
                var deviceInfos = CenUpdateService.GetDeviceInfoFromHardware(MainWindowViewModel.Current.Connection.ConnectionType, MainWindowViewModel.Current.Connection.Hostname);
                var deviceInfosTemp = CenUpdateService.GetBestHardwareInfoMatch(fileName, deviceInfos, out var tolerance, CheckMatchingProduct == false);
                // Any tolerance other than Okay stops the burn and shows the Exception text of the
                // first returned entry, so the match call has to return at least one entry in that
                // case.
                if (tolerance != CALREFEN.Common.Constants.ToleranceLevel.Okay)
                {
                    Mouse.OverrideCursor = null;
                    MessageBox.Show(mainWindow, deviceInfosTemp[0].Exception, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // Show fwx progress
                FwxVisibility = Visibility.Visible;
                // Raised through OnForcePropertyChanged so the bar is shown before the blocking
                // update loop starts.
                OnForcePropertyChanged("FwxVisibility");

                foreach (var deviceInfo in deviceInfosTemp)
                {
                    // Each matching entry gets its own temporary copy of the bundle under that
                    // entry's firmware file name; the finally below deletes it whether the update
                    // succeeded or not.
                    var completeFileName = CenUpdateService.CopyFwToTempPath(fileName, deviceInfo.FirmwareFileNameWithoutPath);

                    // Init empty status, 0%
                    SetProgressAndMessage(0, new LazyLocalizationString());
                    // Progress is reset to 0 with an empty status for each entry, so a later entry
                    // starts from an empty bar.
                    try
                    {
                        Mouse.OverrideCursor = Cursors.Wait;

                        // Update all components
                        var cenUpdate = new CenUpdateService();
                        // The service reports progress back through this instance as
                        // IProgressDisplay. An exception is shown in an error box, and the loop
                        // continues with the next entry.
                        cenUpdate.UpdateComponents(MainWindowViewModel.Current.Connection.ConnectionType, MainWindowViewModel.Current.Connection.Hostname,
                            completeFileName, "", 1, 60000, 7000, mode, CheckMatchingProduct, this, null);
                        Mouse.OverrideCursor = null;
                        var message = $"'{Path.GetFileName(completeFileName)}' updated";
                        MessageBox.Show(mainWindow, message, "Success", MessageBoxButton.OK, MessageBoxImage.Information);

                    }
#pragma warning disable CA1031
                    catch (Exception ex)
                    {
                        // The wait cursor is cleared before the error box so the box is shown with
                        // the normal pointer.
                        Mouse.OverrideCursor = null;
                        MessageBox.Show(mainWindow, ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    finally
                    {
                        if (CalrefenFile.Exists(completeFileName))
                        {
                            CalrefenFile.Delete(completeFileName);
                        }
                    }
#pragma warning restore CA1031
                }

                // Hide fwx progress
                FwxVisibility = Visibility.Hidden;
                OnForcePropertyChanged("FwxVisibility");
            }
            finally
            {
                // Connect device
                if (hasClosed)
                {
                    // Reconnection runs under a wait cursor, even after a cancelled dialog or a
                    // failed match, as long as the tool was connected on entry.
                    Mouse.OverrideCursor = Cursors.Wait;
                    MainWindowViewModel.Current.Connection.ToggleConnectDisconnect();
                    Mouse.OverrideCursor = null;
                }
            }
        }

        /// <summary>
        /// Invoke on the current thread's dispatcher at Background priority waits until queued work
        /// of higher priority, such as layout and rendering, has run. This lets bound controls
        /// refresh while a long update keeps the UI thread busy.
        /// </summary>
        public void OnForcePropertyChanged(string propName)
        {
            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Background,
                new Action(
                delegate
                {
                    OnPropertyChanged(propName);
                }
            ));
        }

        #endregion

        #region IProgressDisplay

        /// <summary>
        /// Sets progress in update procedure.
        /// </summary>
        /// <param name="progress">Progress in percentage, 0-100%</param>
        public void SetProgress(double progress)
        {
            // FwxPercent raises no notification of its own, so each change is announced here
            // explicitly.
            FwxPercent = progress;
            OnForcePropertyChanged("FwxPercent");
        }

        /// <summary>
        /// Sets the progress and the message.
        /// </summary>
        /// <param name="progress">Progress in percentage, 0-100%</param>
        /// <param name="progressMessage">The progress message.</param>
        public void SetProgressAndMessage(double progress, CALREFEN.Babel.LazyLocalizationString progressMessage)
        {
            FwxPercent = progress;
            OnForcePropertyChanged("FwxPercent");
            // The localization string is turned into plain text for the status binding.
            FwxStatus = progressMessage.ToString();
            OnForcePropertyChanged("FwxStatus");
        }


        #endregion
    }
}
