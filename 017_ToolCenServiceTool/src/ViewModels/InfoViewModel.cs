/*
 * Reads identification data from the connected device and exposes it as text properties for the
 * information view. LoadInformation, which RefreshInfoCommand also runs, sends the application
 * name, date and version commands and an FPGA version command through the shared connection, then
 * reads the bootloader and application versions directly. ResetControls clears all four values,
 * and each property raises its notification only after it is set.
 */
using System;
using System.Windows;
using System.Windows.Input;

using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.SpectrometerManagement;
using CALREFEN.Platform.Application;

using Tool.CenServiceTool.Commands;

namespace Tool.CenServiceTool.ViewModels
{
    /// <summary>
    /// Show all device information.
    /// </summary>
    public class InfoViewModel : ViewModelBase
    {
        #region Members

        /// <summary>
        /// Created on the first read of RefreshInfoCommand and reused afterwards.
        /// </summary>
        private DelegateCommand _refreshInfoCommand;

        #endregion

        #region Properties

        /// <summary>
        /// Type of general ucFirmware device.
        /// </summary>
        public string UcFirmwareVersion { get; private set; }

        /// <summary>
        /// Type of general FPGA device.
        /// </summary>
        public string FpgaFirmwareVersion { get; private set; }

        /// <summary>
        /// Bootloader version number.
        /// </summary>
        public string BootloaderVersion { get; private set; }

        /// <summary>
        /// Firmware version number
        /// </summary>
        public string ApplicationVersion { get; private set; }

        /// <summary>
        /// Command which refreshes all device information.
        /// </summary>
        public ICommand RefreshInfoCommand
        {
            get { return _refreshInfoCommand ?? (_refreshInfoCommand = new DelegateCommand(LoadInformation)); }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Loads all infor manation from device.
        /// </summary>
        public void LoadInformation()
        {
            // Without a connection the previous values are left as they are.
            if (!MainWindowViewModel.Current.Connection.ConnectionState)
            {
                return;
            }

            var current = MainWindowViewModel.Current.Connection;
            // The microcontroller text is built from three answers joined by spaces, and each
            // failed command logs a message and adds nothing. For example, name "App", date "D"
            // and version "V" give "App D V", and a failed name gives " D V".
            UcFirmwareVersion = string.Empty;
            var appName = new GetApplicationNameCmd { DestAddr = current.DeviceAddress, DeviceId = current.DeviceId, IsSetCmd = false };
            if (!current.CentaurusServer.ExecuteCmd(appName) || !appName.ValidateCommandStatus())
            {
                MainWindowViewModel.Current.Messages.AddMessage("Error: Can not get application name.", false);
            }
            else
            {
                UcFirmwareVersion += appName.ApplicationName;
            }

            var appDate = new GetApplicationDateCmd { DestAddr = current.DeviceAddress, DeviceId = current.DeviceId, IsSetCmd = false };
            if (!current.CentaurusServer.ExecuteCmd(appDate) || !appDate.ValidateCommandStatus())
            {
                MainWindowViewModel.Current.Messages.AddMessage("Error: Can not get application date.", false);
            }
            else
            {
                UcFirmwareVersion += " " + appDate.ApplicationDate;
            }

            var appVersion = new GetApplicationVersionCmd { DestAddr = current.DeviceAddress, DeviceId = current.DeviceId, IsSetCmd = false };
            if (!current.CentaurusServer.ExecuteCmd(appVersion) || !appVersion.ValidateCommandStatus())
            {
                MainWindowViewModel.Current.Messages.AddMessage("Error: Can not get application version.", false);
            }
            else
            {
                UcFirmwareVersion += " " + appVersion.ApplicationVersion;
            }

            OnPropertyChanged("UcFirmwareVersion");
            // Unlike the application queries, this one sits in a try block, so an exception is
            // logged like a failed answer and leaves the text empty.
            var version = new FpgaVersionCmd { DestAddr = current.DeviceAddress, DeviceId = current.DeviceId };
            try
            {
                if (!current.CentaurusServer.ExecuteCmd(version) || !version.ValidateCommandStatus())
                {
                    MainWindowViewModel.Current.Messages.AddMessage("Error: Can not get FPGA version.", false);
                    FpgaFirmwareVersion = string.Empty;
                }
                else
                {
                    // Both parts print as four-digit hexadecimal; for example, major 1 and minor
                    // 26 give "0001.001A".
                    FpgaFirmwareVersion = string.Format("{0:X4}.{1:X4}", version.MajorVersion, version.MinorVersion);
                }
            }
            catch (Exception)
            {
                MainWindowViewModel.Current.Messages.AddMessage("Error: Can not get FPGA version.", false);
                FpgaFirmwareVersion = string.Empty;
            }

            OnPropertyChanged("FpgaFirmwareVersion");
            // These two reads have no error handling, so an exception from them leaves the method
            // after the earlier properties have already been updated.
            BootloaderVersion = current.CentaurusServer.ReadBootloaderVersion(current.DeviceAddress);
            OnPropertyChanged("BootloaderVersion");
            ApplicationVersion = current.CentaurusServer.ReadApplicationVersion(current.DeviceAddress);
            OnPropertyChanged("ApplicationVersion");
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Clears all four values and raises a notification for each, so the view shows blanks.
        /// </summary>
        public void ResetControls()
        {
            UcFirmwareVersion = string.Empty;
            OnPropertyChanged("UcFirmwareVersion");
            FpgaFirmwareVersion = string.Empty;
            OnPropertyChanged("FpgaFirmwareVersion");
            BootloaderVersion = string.Empty;
            OnPropertyChanged("BootloaderVersion");
            ApplicationVersion = string.Empty;
            OnPropertyChanged("ApplicationVersion");
        }

        #endregion
    }
}
