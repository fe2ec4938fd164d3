using System;
using System.Collections.Generic;
using CALREFEN.Common;
using CALREFEN.Common.Attributes;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Interface;

namespace CALREFEN.Driver
{
    /// <summary>
    /// Contract of a physical spectrometer device, covering configuration, EEPROM data, profiles,
    /// firmware update and parking.
    /// </summary>
    public interface ISpectrometerDevice : IMeasurementDevice, IDeviceAddressHandling, IConnection, IDiagnosticCaseProvider, IRemoveHardwareSpecificData
    {
        /// <summary>
        /// The list of all digital input channels of the device
        /// </summary>
        IComposableCollection<IDigitalInputChannel> DigitalInputChannels { get; }

        /// <summary>
        /// The list of all digital output channels of the device
        /// </summary>
        IComposableCollection<IDigitalOutputChannel> DigitalOutputChannels { get; }

        /// <summary>
        /// The list of all value input channels of the device
        /// </summary>
        IComposableCollection<INumericalInputChannel> NumericalInputChannels { get; }

        /// <summary>
        /// The list of all numeric Output channels of the device
        /// </summary>
        IComposableCollection<INumericalOutputChannel> NumericalOutputChannels { get; }

        /// <summary>
        /// Imports compensation
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="getSpectrometerDevices"></param>
        void ImportCompensation(string type, string file, GetSpectrometerDevices getSpectrometerDevices);

        /// <summary>
        /// Copies the compensations from source device.
        /// </summary>
        /// <param name="src">The source device.</param>
        void CopyCompensations(IDevice src, bool ignoreComposableType);

        /// <summary>
        /// Saves the data onto the device for later transfer to a destination device.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <param name="file">The file.</param>
        /// <exception cref="CALREFEN.Driver.Exceptions.ConnectionException">Not successfully connected</exception>
        /// <exception cref="CALREFEN.Driver.Exceptions.SpectrometerException">Could not read or parse data!</exception>
        void SaveDataToDevice(string entry, string file);

        /// <summary>
        /// Prepares a complete device saved as file for a new device. Useful if device is build completely manually.
        /// Should do following things:
        /// - Delete all EEPROM content (both, device and modules
        /// - Initialize version number of catalog
        /// - save serial number stored inside file to eeprom
        /// - save modules stored inside file
        /// - save para stored inside file
        /// </summary>
        /// <param name="file">The CALREFEN file (*.calrefen, *.zip) belonging to the device or null if nothing extra should be done</param>
        void PrepareFactoryDevice(string file);

        /// <summary>
        /// Deletes the data entry on device.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <param name="moduleSerial">The serial of module (or null in case of spectrometer data)</param>
        /// <exception cref="CALREFEN.Driver.Exceptions.ConnectionException">Not successfully connected</exception>
        /// <exception cref="CALREFEN.Driver.Exceptions.SpectrometerException">Could not read or parse data!</exception>
        void DeleteDataOnDevice(string entry, string moduleSerial);

        /// <summary>
        /// Loads the data from the device.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <param name="file">The file.</param>
        /// <param name="moduleSerial">The serial of module (or null in case of spectrometer data)</param>
        /// <exception cref="CALREFEN.Driver.Exceptions.ConnectionException">Not successfully connected</exception>
        /// <exception cref="CALREFEN.Driver.Exceptions.SpectrometerException">Could not read or parse data!</exception>
        void LoadDataFromDevice(string entry, string file, string moduleSerial = null);

        /// <summary>
        /// Gets the device information into the given file
        /// </summary>
        /// <param name="file">The file.</param>
        void GetDeviceInfo(string file);

        /// <summary>
        /// Gets farbric configuration and catalog information of a device plus device/firmware information from the device itself
        /// </summary>
        /// <returns>information as string</returns>
        /// <exception cref="CALREFEN.Driver.Exceptions.ConnectionException">Not successfully connected to device</exception>
        /// <exception cref="CALREFEN.Driver.Exceptions.InvalidConnectionException">Missing value for connection parameter [DeviceAddress]</exception>
        string GetDeviceInfo();

        /// <summary>
        /// The paths of the files written are appended to resultingFiles; deviceSerial is set as an
        /// out value.
        /// </summary>
        bool GetDeviceDump(string rootDir, DateTime dateTime, List<string> resultingFiles, out string deviceSerial);

        /// <summary>
        /// Reads the hardware information from the connected device itself, not from configuration.
        /// </summary>
        List<DeviceHardwareInfo> GetDeviceInfoFromHardware();

        /// <summary>
        /// Gets or sets the active profile.
        /// </summary>
        string ActiveProfile { get; set; }

        /// <summary>
        /// Returns list of profiles, which references targets of forms [xyz] or (without profile) 
        /// </summary>
        string[] ActiveProfileList { get; }

        /// <summary>
        /// Gets the active profile device.
        /// </summary>
        ISpectrometerDevice ActiveProfileDevice { get; }

        /// <summary>
        /// Returns an object the the GetSpectrometerDevice-Authorization can hold on with e.g. "lock (object) { execute; }"
        /// to avoid authorization fail (because of asynchronious authorizations).
        /// </summary>
        object ConnectionResetLockObject { get; }

        /// <summary>
        /// Returns an object which can be used as shared lock object throughout all device instances
        /// that point to the same physical hardware
        /// </summary>
        object MeasurementLockObject { get; }

        /// <summary>
        /// Returns the display name of the device (e.g. ESC2000-CC-001-EVO-000-0101-XXXX-001).
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Indicates if certificate errors should be ignored
        /// </summary>
        bool IgnoreCertificateErrors { get; set; }

        /// <summary>
        /// If true CheckSpectrometerProfile() checks for same parameter if selected profile object differ from second selection
        /// </summary>
        bool CheckProfileCompatibility { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the individual sub components should also reflect themselves
        /// in the GetDeviceInfo call (defaults to true).
        /// </summary>
        bool ListSubComponentsForDeviceInformation { get; set; }

        /// <summary>
        /// True -> use CALREFEN a wavelength array which is interpolated with the same resolution as the original array
        /// False -> CALREFEN will use a wavelength array with the resolution and the number of data points of the original device
        /// </summary>
        bool UseInterpolatedResultWavelengths { get; set; }

        /// <summary>
        /// Currently uses only in DebugTool functionality
        /// </summary>
        ISpectrometerDevice GetDeviceProfileFromHardware();

        /// <summary>
        /// Resets the compensation configuration to default.
        /// Requested compensations: SAMPLE -> None; other -> All
        /// RequestedCompensationsForReferences: SAMPLE -> All; other -> All
        /// </summary>
        void ResetCompensationConfiguration();

        /// <summary>
        /// Updates the firmware.
        /// </summary>
        /// <param name="fwxFile">The .fwx file to update the firmware with.</param>
        /// <param name="progressDisplay">A progress display to display progress updates on.</param>        
        /// <param name="mode">defines which action is required here. <see cref="FirmwareUpdateMode"/> </param>
        /// <exception cref="CALREFEN.Driver.Exceptions.SpectrometerException">Could not update firmware!</exception>
        void UpdateFirmwareFromFwxFile(string fwxFile, IProgressDisplay progressDisplay, bool checkMatchingProduct, DeviceConnectionType connectionType, string deviceAddress,
            string deviceSerial, FirmwareUpdateMode mode = FirmwareUpdateMode.Initial);

        /// <summary>
        /// Return if external references can be used
        /// </summary>
        bool AllowExternalReferencing { get; }

        /// <summary>
        /// Return true if the reset of operating hours is allowed (Only for service unlocked devices)
        /// </summary>
        bool AllowLampOperatingHoursReset { get; }

        /// <summary>
        /// Instructs the spectrometer device (and all subordinate modules) to go to park position.
        /// </summary>
        /// <returns>true if the park command was accepted, false otherwise</returns>
        bool ParkDevices();
        /// <summary>
        /// Instructs the spectrometer device (and all subordinate modules) to leave the park position regain operation.
        /// </summary>
        /// <returns>true if the unpark command was accepted, false otherwise</returns>
        bool UnparkDevices();
        /// <summary>
        /// Returns true if the park command has been issued and the spectrometer device (and all subordinate modules) are parking/parked.
        /// Returns false if the unpark command has been issued and the spectrometer device (and all subordinate modules) are unparking/in normal operation mode.
        /// </summary>
        bool IsParked { get; }
        /// <summary>
        /// Returns whether or not parking the device is supported in the current hardware setup.
        /// </summary>
        bool IsParkingSupported { get; }

        /// <summary>
        /// Gets the information from the hardware and compares it with the provided information
        /// </summary>
        /// <param name="firmwarePath">path to the firmware</param>
        /// <param name="updateFromInfo">UpdateFromInfo if available or the fwDeviceInfo to check against</param>
        /// <param name="level">reference to the bestToleranceLevel</param>
        /// <returns>List of sufficient matching DeviceHardwareInfos</returns>
        List<DeviceHardwareInfo> GetBestHardwareInfoMatch(string firmwarePath, List<DeviceHardwareInfo> updateFromInfo,
            out ToleranceLevel level, bool force);

        /// <summary>
        /// Copies the firmware to a new path
        /// </summary>
        /// <param name="firmwarePath">firmwarePath</param>
        /// <param name="fwxNameOrFwxmMask">fwxNameOrFwxmMask</param>
        /// <returns>copied firmwarePath</returns>
        /// <remarks>WARNING: HAS SIDEEFFECTS!!!</remarks>
        string CopyFwToTempPath(string firmwarePath, string fwxNameOrFwxmMask);

        /// <summary>
        /// Creates a new device for the given connection; with useAvailableConfigFromDevice the
        /// configuration stored on the hardware is used.
        /// </summary>
        IDevice CreateDevice(DeviceConnectionType connectionType, string connectionString, bool useAvailableConfigFromDevice);
    }
}
