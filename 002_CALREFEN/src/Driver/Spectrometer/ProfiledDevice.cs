using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.CommandQueue;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Drawing;
using CALREFEN.Common.ImageProcessing;
using CALREFEN.Composables;
using CALREFEN.Composables.Action;
using CALREFEN.Configuration;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Extensions;
using CALREFEN.Loggers;
using CALREFEN.Protocols;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace CALREFEN.Driver.Spectrometer
{
    /// <summary>
    /// Spectroemter device having profiles. For each profile there will be a seperate MultiSpectralDevice established.
    /// The child devices are disabled until the profile is initialized.
    /// Only one profile can be initialized at a time.
    /// </summary>
    [ComposableType(ComposableKind.Device, "Spectrometer.Profiled", "Spectrometer.User defined.Device with device profile")]
    public class ProfiledDevice : SpectrometerDeviceBase, IProfileManagement
    {
        #region Members

        /// <summary>
        /// Holds the active device
        /// </summary>
        private SpectrometerDeviceBase _activeDevice = null;

        /// <summary>
        /// Holds the active profile of the device
        /// </summary>
        private string _activeProfile;

        #endregion

        /// <summary>
        /// Contains the profile specific data
        /// </summary>
        protected class Profile
        {
            /// <summary>
            /// Contains the instance of the device used for communicating with the hardware
            /// </summary>
            public ISpectrometerDevice DevHardware;

            /// <summary>
            /// Contains the instance of the device containing the standard compensation data (e.g. from factory)
            /// </summary>
            public ISpectrometerDevice DevDefaultTemplate;

            /// <summary>
            /// If true, the stored configuration has already been initialized
            /// </summary>
            public bool WasInitializedSinceLoading;

            /// <summary>
            /// Ctor
            /// </summary>
            public Profile()
            {
                DevHardware = null;
                DevDefaultTemplate = null;
                WasInitializedSinceLoading = false;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ProfiledDevice()
            : base()
        {
        }

        /// <summary>
        /// List holding the names of the available profile templates.
        /// </summary>
        protected List<string> _listAvailableProfileTemplates = new List<string>();

        /// <summary>
        /// Hash table holding the profiles.
        /// The key contains the device display name.
        /// </summary>
        protected Dictionary<string, Profile> _mapProfiles = new Dictionary<string, Profile>();

        /// <summary>
        /// Must be incremented for each change that might affect store/load of configuration
        /// </summary>
        public const int CurrentVersion = 2;

        /// <summary>
        /// Returns the list of underlying spectrometer devices
        /// </summary>
        public List<ISpectrometerDevice> SpectralDevices
        {
            get
            {
                if (Devices == null)
                    return null;

                return Devices.OfType<ISpectrometerDevice>().Select(dev => dev).ToList();
            }
        }

        /// <summary>
        /// Property to get all relevant configuration sub-groups
        /// </summary>
        [ComposableLink(ComposableKind.Device, 0, 1, Int32.MaxValue)]
        public IComposableCollection<IDevice> Devices { get; set; }

        /// <summary>
        /// COMPATIBLE versions older than 2.0.0: controls whether the device name is renamed when renaming all devices
        /// </summary>
        protected bool CompatibleMu = false;

        /// <summary>
        /// COMPATIBLE versions older than 2.0.0: controls whether the input and output channels are renamed when renaming all devices 
        /// </summary>
        protected bool CompatibleDio = false;

        /// <summary>
        /// COMPATIBLE versions older than 2.0.0: controls whether the numerical input channels are renamed when renaming all devices
        /// </summary>
        protected bool CompatibleNic = false;

        /// <summary>
        /// Version of device type
        /// </summary>
        [Property("Version", "", "", "", 1, IsPersisted = true, IsVisible = false)]
        public int Version { get; set; }

        /// <summary>
        /// Name of this instance
        /// </summary>
        [Property("Name", "Name", "General", "Name_Description", "", SortOrder = 1, IsPersisted = true)]
        public override string Name { get; set; }

        /// <summary>
        /// Description of this instance
        /// </summary>
        [Property("Description", "Description", "General", "Description_Description", "", SortOrder = 2, IsPersisted = true)]
        public override string Description { get; set; }

        /// <summary>
        /// Gets the list with spectrometer devices (e.g. used by the spectrum graph) to select the devices of interest.
        /// Since this device (and the applications only supports one spectrometer device at a time)
        /// only the active device is returned
        /// </summary>
        public override IComposableCollection<IMeasurementUnit> MeasurementUnits
        {
            get
            {
                if (_activeDevice == null)
                    UpdateActiveDevice();

                return base.MeasurementUnits;
            }
            set
            {
                base.MeasurementUnits = value;
            }
        }

        /// <summary>
        /// Gets the digital input channels of the active profile
        /// </summary>
        public override IComposableCollection<IDigitalInputChannel> DigitalInputChannels
        {
            get
            {
                if (_activeDevice == null)
                    UpdateActiveDevice();

                return base.DigitalInputChannels;
            }
            set
            {
                base.DigitalInputChannels = value;
            }
        }

        /// <summary>
        /// Gets the digital output channels of the active profile
        /// </summary>
        public override IComposableCollection<IDigitalOutputChannel> DigitalOutputChannels
        {
            get
            {
                if (_activeDevice == null)
                    UpdateActiveDevice();

                return base.DigitalOutputChannels;
            }
            set
            {
                base.DigitalOutputChannels = value;
            }
        }

        /// <summary>
        /// Allows to load compensation of all subcomponents from directory and set as current compensation (avoids initialization of all profiles)
        /// </summary>
        /// <param name="directoryPath">The path of the directory containing the compensations</param>
        public override ComposableActionResult LoadModuleCompensationsFromDirectoryHelper(string directoryPath)
        {
            ComposableActionResult retVal = null;
            var init = IsInitialized;
            var orgProfile = ActiveProfile;
            // Each profile is activated in turn because the base helper acts only on the active
            // profile's device. The device is left de-initialized after every pass, so the
            // previous state is restored after the loop.
            foreach (var profile in ActiveProfileList)
            {
                if (init)
                {
                    DeInit();
                }

                ActiveProfile = profile;
                Init();

                try
                {
                    var localRet = base.LoadModuleCompensationsFromDirectoryHelper(directoryPath);
                    // The first result is kept unless a later profile fails while the kept result
                    // succeeded. So the returned result is the first failure, or else the first
                    // success. An exception from one profile is recorded as a failure so the
                    // remaining profiles are still processed.
                    if (retVal == null || (!localRet.IsSuccessful && retVal.IsSuccessful))
                    {
                        retVal = localRet;
                    }
                }
                catch (Exception ex)
                {
                    if (retVal == null || retVal.IsSuccessful)
                    {
                        retVal = new ComposableActionResult(false, ex.Message);
                    }
                }

                DeInit();
            }

            // The original profile is restored before Init because changing ActiveProfile throws
            // while the device is initialized.
            ActiveProfile = orgProfile;
            if (init)
            {
                Init();
            }

            // Null here means the profile list was empty, so no profile was visited.
            if (retVal != null)
            {
                return retVal;
            }

            return new ComposableActionResult(true, "Nothing to do");
        }

        /// <summary>
        /// Gets a consolidated device information
        /// </summary>
        /// <param name="rootDir">Root directory for this dump</param>
        /// <param name="dateTime">Time stamp of the dump</param>
        /// <param name="resultingFiles">List of created files</param>
        ///  <param name="deviceSerial">Returns the serial of the device</param>
        /// <returns>True if successful</returns>
        public override bool GetDeviceDump(string rootDir, DateTime dateTime, List<string> resultingFiles, out string deviceSerial)
        {
            if (_activeDevice == null)
            {
                UpdateActiveDevice();
            }

            deviceSerial = null;
            return _activeDevice?.GetDeviceDump(rootDir, dateTime, resultingFiles, out deviceSerial) ?? false;
        }

        public override void ResetCompensationConfiguration()
        {
            if (_activeDevice == null)
            {
                UpdateActiveDevice();
            }

            base.ResetCompensationConfiguration();
        }

        /// <summary>
        /// Called to remove hardware specifix properties, e.g. Device name, Serial number
        /// </summary>
        public override void RemoveHardwareSpecificData()
        {
            DeviceSerial = string.Empty;

            foreach (var dev in Devices.OfType<ISpectrometerDevice>())
            {
                ((IRemoveHardwareSpecificData)dev)?.RemoveHardwareSpecificData();
            }
        }

        /// <summary>
        /// Specifies the active profile 
        /// </summary>
        [Property("ActiveProfile", "Active profile", "General", "Specifies the active profile",
                  "", EditorType = EditorType.Enum, MayAffectOtherProperties = true, SortOrder = 3)]
        [CALREFEN.Composables.StatusValues.StatusValueProperty("Active Profile", CALREFEN.Composables.StatusValues.StatusValueClass.Parameter, CALREFEN.Composables.StatusValues.StatusValueScope.Device)]
        public override string ActiveProfile
        {
            get
            {
                var profileList = ActiveProfileList;

                // A stored name that is no longer in the enabled list, for example after a delete
                // or disable, silently falls back to the first enabled profile. With no profiles
                // this yields null and the active device becomes null.
                if (!profileList.Contains(_activeProfile))
                {
                    _activeProfile = profileList.FirstOrDefault();
                    UpdateActiveDevice();
                }

                return _activeProfile;
            }
            set
            {
                // A null or empty value while no profile is set is a no-op, and no status change
                // is raised.
                if (string.IsNullOrEmpty(_activeProfile) && string.IsNullOrEmpty(value))
                    return;

                if (string.Compare(_activeProfile, value) != 0)
                {
                    // Switching profiles replaces the active device, so it is rejected while that
                    // device is initialized. The caller must DeInit first.
                    if (IsInitialized)
                        throw new DataServiceException("Change of active profile is only allowed if device is not initialized");

                    // An unknown name still switches to the first enabled profile before throwing.
                    // After the exception the device therefore points at a valid profile, not at
                    // the old one.
                    var valueIsValid = string.IsNullOrEmpty(value) || ActiveProfileList.Any(p => p == value);

                    // UpdateActiveDevice reassigns the exposed collections, so IsEnabled is saved
                    // and written back afterwards to keep it unchanged across the switch.
                    var isActive = IsEnabled;
                    _activeProfile = valueIsValid ? value : ActiveProfileList.FirstOrDefault();
                    UpdateActiveDevice();
                    IsEnabled = isActive;

                    if (!valueIsValid)
                        throw new DataServiceException(this.UniqueID, "Profile '" + value + "' is not supported", this.Name);
                }

                // Status notifications are raised even when the value did not change.
                OnStatusValuePropertyChanged(_activeProfile, nameof(ActiveProfile));
                OnStatusValuePropertyChanged(this.IsInitialized, nameof(IsInitialized));
            }
        }

        /// <summary>
        /// Devices IP Address
        /// </summary>
        [Property("DeviceAddress", "IP address", "Hardware Settings", "DeviceNameEthernet_Description",
           IsPersisted = false, EditorType = EditorType.IP, SortOrder = 3)]
        public override string DeviceAddress
        {
            get
            {
                if (_activeDevice == null)
                    return string.Empty;

                return _activeDevice.DeviceAddress;
            }
            set
            {
                if (_activeDevice != null)
                {
                    _activeDevice.DeviceAddress = value;
                }
            }
        }

        /// <summary>
        /// String list with available profiles
        /// </summary>
        [Property("ActiveProfileList", "Available profiles", "General",
                  "Available profiles for property ActiveProfile",
                  null, IsPersisted = false, IsReadonly = true, MayAffectOtherProperties = true, IsVisible = false)]
        public override string[] ActiveProfileList
        {
            get
            {
                if (Devices != null)
                    return SpectralDevices.Where(x => x.IsEnabled).Select(device => device.DisplayName).ToArray();
                else
                    return new string[0];
            }
        }

        /// <summary>
        /// Default measuring beam state of lamps (on/off)
        /// </summary>
        [Property("DefaultMeasuringBeamState", "Default state of measuring beam", "Hardware Settings", "DefaultMeasuringBeamState_Description", MeasuringBeamState.Off, SortOrder = 5, IsPersisted = false)]
        public override MeasuringBeamState DefaultMeasuringBeamState
        {
            get
            {
                if (_activeDevice != null)
                {
                    return _activeDevice.DefaultMeasuringBeamState;
                }
                return MeasuringBeamState.Off;
            }
            // The setter writes to every child device, but the getter reads only the active one.
            // All profiles therefore share the value set here.
            set
            {
                if (Devices == null || Devices.Count == 0)
                    return;

                foreach (var dev in Devices.OfType<SpectrometerDeviceBase>())
                {
                    dev.DefaultMeasuringBeamState = value;
                }
            }
        }

        /// <summary>
        /// Specifies whether interpolated result wavelengths are used for spectral values calculation
        /// </summary>
        [Property("InterpolatedWaveUsage", "Use interpolation", "Wavelength settings",
            "UseInterpolation_Description", true, IsVisible = false, IsPersisted = false, SortOrder = 4)]
        public override bool UseInterpolatedResultWavelengths
        {
            get
            {
                return ActiveProfileDevice != null && ActiveProfileDevice.UseInterpolatedResultWavelengths;
            }
            set
            {
                // Like DefaultMeasuringBeamState, the value is applied to all profiles, while the
                // getter reports false when there is no active profile.
                if (Devices == null || Devices.Count == 0)
                    return;

                foreach (var dev in Devices.OfType<ISpectrometerDevice>())
                {
                    dev.UseInterpolatedResultWavelengths = value;
                }
            }
        }

        /// <summary>
        /// Specifies whether the profile compatibility is checked
        /// </summary>
        public override bool CheckProfileCompatibility
        {
            get
            {
                return ActiveProfileDevice != null && ActiveProfileDevice.CheckProfileCompatibility;
            }
            set
            {
                if (Devices == null || Devices.Count == 0)
                    return;

                foreach (var dev in Devices.OfType<ISpectrometerDevice>())
                {
                    dev.CheckProfileCompatibility = value;
                }
            }
        }

        /// <summary>
        /// Switching on time for lamp and shutter in milliseconds
        /// </summary>
        [Property("DeviceSwitchingTimeMs", "Switching on time", "Hardware Settings", "Switching time for lamp/shutter/multiplexer in milliseconds", (uint)200, IsPersisted = false, IsVisible = true)]
        public override uint LampShutterSwitchingTimeMs
        {
            get
            {
                if (_activeDevice == null)
                {
                    // With no active profile, 100 is reported. This differs from the default of
                    // 200 declared in the attribute.
                    return 100;
                }
                return _activeDevice.LampShutterSwitchingTimeMs;
            }
            set
            {
                if (_activeDevice != null)
                {
                    _activeDevice.LampShutterSwitchingTimeMs = value;
                }
            }
        }

        /// <summary>
        /// Switching off time for lamp and shutter in milliseconds
        /// </summary>
        [Property("DeviceSwitchingOffTimeMs", "Switching off time", "Hardware Settings", "Switching time for lamp/shutter/multiplexer in milliseconds", (uint)200, IsPersisted = false, IsVisible = true)]
        public override uint LampShutterSwitchingOffTimeMs
        {
            get
            {
                if (_activeDevice == null)
                {
                    return 100;
                }
                return _activeDevice.LampShutterSwitchingOffTimeMs;
            }
            set
            {
                if (_activeDevice != null)
                {
                    _activeDevice.LampShutterSwitchingOffTimeMs = value;
                }
            }
        }

        /// <summary>
        /// Gets information whether the device is initialized
        /// </summary>
        public override bool IsInitialized
        {
            get
            {
                if (_activeDevice == null)
                    return false;

                return _activeDevice.IsInitialized;
            }
        }

        /// <summary>
        /// Returns whether device is enabled
        /// </summary>
        [Property("IsEnabled", "Enabled", "General", "Enabled_Description", IsPersisted = true, IsVisible = true)]
        public override bool IsEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Returns whether device is enabled
        /// </summary>
        [Property("IsEnabledMultiple", "Enabled", "General", "Enabled_Description", IsPersisted = false, IsVisible = false)]
        public override bool? IsEnabledMultiple
        {
            get
            {
                return IsEnabled;
            }
            set
            {
                // A null value means disabled.
                IsEnabled = value.HasValue && value.Value;
            }
        }

        /// <summary>
        /// Returns the currently active device
        /// </summary>
        public override ISpectrometerDevice ActiveProfileDevice
        {
            get
            {
                if (_activeDevice == null)
                {
                    UpdateActiveDevice();
                }

                return _activeDevice;
            }
        }

        /// <summary>
        /// Reset of the spectrometer
        /// </summary>
        public override void Reset()
        {
            if (!(this.ActiveProfileDevice is SpectrometerDeviceBase dev))
                return;

            var mu = dev.GetSpectralUnit(0);
            if (mu == null)
                throw new ComposableException(this.UniqueID, "Missing configured measurement unit".Localize(), this.Name);

            if (!mu.IsEnabled)
                throw new ComposableException(this.UniqueID, "Configured measurement unit is not enabled".Localize(), this.Name);

            mu.Reset();
        }

        /// <summary>
        /// Returns information about the spectrometer
        /// </summary>
        public override string DeviceInfo
        {
            get
            {
                if (_activeDevice == null)
                    return string.Empty;

                return _activeDevice.DeviceInfo;
            }
        }

        /// <summary>
        /// Creates child components.
        /// </summary>
        public override void CreateChildComponents()
        {
            UpdateActiveDevice();
        }

        /// <summary>
        /// Imports the compensation values from the given device
        /// </summary>
        /// <param name="device">The source device containing the calibration data</param>
        public override void ImportCompensationFromDevice(IDevice device)
        {
            // A source that is not profiled is imported into the active profile only.
            if (!(device is ProfiledDevice srcDevice))
            {
                _activeDevice?.ImportCompensationFromDevice(device);
                return;
            }

            // Profiles are matched by position, so both devices must list the same names in the
            // same order, compared case-insensitively. Example: two profiles, A and B, on each
            // side. Index 0 imports from source A and index 1 from source B.
            if (this.ActiveProfileList.Length != srcDevice.ActiveProfileList.Length)
            {
                throw new ComposableException("No valid device available (number of profiles are different)");
            }

            for (int i = 0; i < this.ActiveProfileList.Length; i++)
            {
                if (string.Compare(this.ActiveProfileList[i], srcDevice.ActiveProfileList[i], true) != 0)
                {
                    throw new ComposableException("No valid device available (different profile names)");
                }
            }

            var orgProfile = _activeProfile;

            for (int i = 0; i < this.ActiveProfileList.Length; i++)
            {
                // At index 0 no switch is needed if the first profile is already active. Each
                // other index forces DeInit, switch and Init, because the switch is only allowed
                // when not initialized.
                if (i != 0 || string.Compare(this.ActiveProfile, this.ActiveProfileList[i], true) != 0)
                {
                    this.DeInit();
                    this.ActiveProfile = this.ActiveProfileList[i];
                    this.Init();
                }

                // This recursive call takes the branch for a source that is not profiled, so it
                // imports into the profile that was just activated.
                ImportCompensationFromDevice((IDevice)srcDevice.SpectralDevices.Where(x => x.IsEnabled).ElementAt(i));

                // After the last profile, the original profile is reactivated if it is not already
                // the active one.
                if (i == this.ActiveProfileList.Length - 1 && string.Compare(orgProfile, this.ActiveProfileList[i], true) != 0)
                {
                    this.DeInit();
                    this.ActiveProfile = orgProfile;
                    this.Init();
                }
            }
        }

        /// <summary>
        /// Returns whether scanning for new device names is allowed
        /// </summary>
        public override bool CanScanForDeviceAddress
        {
            get
            {
                if (_activeDevice == null)
                    return false;

                return _activeDevice.CanScanForDeviceAddress;
            }
        }

        /// <summary>
        /// Gets information whether it is allowed to change the device address
        /// </summary>
        public override bool CanChangeDeviceAddress
        {
            get
            {
                if (_activeDevice == null)
                    return false;

                return _activeDevice.CanChangeDeviceAddress;
            }
        }

        /// <summary>
        /// Changes the device address and if already connected, reconnects with new address
        /// </summary>
        /// <param name="newIpAddress">The new address</param>
        public override void ChangeDeviceAddress(string newIpAddress)
        {
            _activeDevice?.ChangeDeviceAddress(newIpAddress);
        }

        /// <summary>
        /// Gets the device IP-Addresses which were found at the ethernet network
        /// </summary>
        public override string[] GetAvailableDeviceAdresses()
        {
            if (_activeDevice == null)
                return new string[0];

            return _activeDevice.GetAvailableDeviceAdresses();
        }

        /// <summary>
        /// Indicates whether on Init() the framework shall initialize the subcomponents of the composable object.
        /// </summary>
        protected override bool InitSubComponents => false;

        /// <summary>
        /// Actions called before the child components are initialized.
        /// </summary>
        public override void PreSubcomponentsInit()
        {
            UpdateActiveDevice();

            foreach (var profile in this.SpectralDevices)
            {
                if (!_mapProfiles.ContainsKey(profile.DisplayName))
                {
                    _mapProfiles.Add(profile.DisplayName, new Profile());
                }
            }
        }

        public override void Built()
        {
            base.Built();
            // Configurations stored before version 2 had no per-profile enabled state. All
            // children are enabled so every profile stays visible, and the version is then raised
            // so this happens only once.
            if (this.Version < CurrentVersion)
            {
                foreach (IDevice device in Devices)
                {
                    device.IsEnabled = true;
                }
                Version = CurrentVersion;
            }
        }

        /// <summary>
        /// Actions called after the child components have been initialized.
        /// </summary>
        public override bool PostSubcomponentsInit()
        {
            _activeDevice?.Init();

            bool retVal = base.PostSubcomponentsInit();
            if (retVal)
            {
                // The indexer throws if PreSubcomponentsInit did not register the active profile.
                // The flag is read by StoreDeviceConfigurationToNamedByteData.
                this._mapProfiles[this.ActiveProfile].WasInitializedSinceLoading = true;
            }

            return retVal;
        }

        /// <summary>
        /// Actions called before the child components are de-initialized.
        /// </summary>
        public override void PreSubcomponentsDeInit()
        {
            // The base step runs before the active device is de-initialized, which is the reverse
            // of the order in PostSubcomponentsInit.
            base.PreSubcomponentsDeInit();
            _activeDevice?.DeInit();
        }

        /// <summary>
        /// Copies the compensation configuration from the source to the target device.
        /// </summary>
        /// <param name="src">Source device from which the compensation shall be imported into this device</param>
        /// <param name="ignoreComposableType">If true, the source device does not need to be identical to the target instance</param>
        public override void CopyCompensations(IDevice src, bool ignoreComposableType)
        {
            _activeDevice?.CopyCompensations(src, ignoreComposableType);
        }

        /// <summary>
        /// Returns whether the target instance can be nested within this composable instance
        /// </summary>
        /// <param name="target">Target instance</param>
        /// <returns>True if instances can be nested</returns>
        public override bool CanAddExisting(IComposable target)
        {
            if (target is ProfiledDevice)
            {
                return false;
            }

            return base.CanAddExisting(target);
        }


        /// <summary>
        /// Updates the available available values for a specific property
        /// The ComposableReflector creates a list of instances and invokes this method.
        /// This allows to modify e.g. available values
        /// </summary>
        /// <param name="properties"></param>
        /// <returns></returns>
        protected override List<PropertyAttribute> UpdateComposableProperties(List<PropertyAttribute> properties)
        {
            var props = properties.Where(prop => ReferenceEquals(this, prop.Target)).ToList();

            var prop = props.FirstOrDefault(p => p.Name == nameof(ActiveProfile));
            if (prop != null)
            {
                // The editor's choices are rebuilt from the enabled profiles on each refresh, and
                // the active device's properties are merged in. Names that already exist are kept
                // from this device.
                prop.AvailableValues = ActiveProfileList.Select(x => new AnnotatedValue(x, x.ToLocalizableText())).ToArray();

                prop.SetValue(ActiveProfile);


                if (_activeDevice != null)
                {
                    foreach (var p in _activeDevice.ComposableProperties)
                    {
                        if (!props.Any(pp => pp.Name == p.Name))
                        {
                            props.Add(p);
                        }
                    }
                }
            }

            return props;
        }

        /// <summary>
        /// Updates the active device
        /// </summary>
        protected void UpdateActiveDevice()
        {
            if (Devices == null || Devices.Count == 0)
            {
                _activeDevice = null;
                return;
            }

            // The lookup requires both enabled and a matching name. A disabled or missing profile
            // leaves _activeDevice null, and the exposed collections then keep their previous
            // values.
            _activeDevice = SpectralDevices.FirstOrDefault(dev => dev.IsEnabled && dev.DisplayName == _activeProfile) as SpectrometerDeviceBase;
            if (_activeDevice != null)
            {
                MeasurementUnits = _activeDevice.MeasurementUnits;
                DigitalInputChannels = _activeDevice.DigitalInputChannels;
                DigitalOutputChannels = _activeDevice.DigitalOutputChannels;

                if (_activeDevice.SpectralUnit != null)
                {
                    // The child's spectral unit takes its setting from this device. The getter
                    // reads the active device, which was just assigned.
                    _activeDevice.SpectralUnit.CheckProfileCompatibility = this.CheckProfileCompatibility;
                }
            }
        }

        /// <summary>
        /// The device profile of a spectrometer
        /// </summary>
        public override NamedByteData DeviceProfile
        {
            get
            {
                // The active device is re-resolved on every access, so the result follows the
                // current _activeProfile even if the cached device is stale.
                UpdateActiveDevice();
                return _activeDevice?.DeviceProfile;
            }
            set
            {
                UpdateActiveDevice();
                if (_activeDevice != null)
                    _activeDevice.DeviceProfile = value;
            }
        }

        /// <summary>
        /// Force property editor to refresh questionable properties (e.g. 'IsVisible')
        /// </summary>
        public override bool RefreshConfigurationProperties()
        {
            this.UpdateActiveDevice();
            base.RefreshConfigurationProperties();
            return true;
        }

        /// <summary>
        /// Imports a compensation value by loading a file (e.g. "DeviceProfile" or "FactoryCompensation")
        /// </summary>
        /// <param name="type">Type of the compensation</param>
        /// <param name="file">Name of the file to read</param>
        /// <param name="getSpectrometerDevices"></param>
        public override void ImportCompensation(string type, string file, GetSpectrometerDevices getSpectrometerDevices)
        {
            bool isInternalProfileDevice = false;
            ProfiledDevice profileDeviceSource = null;

            if (string.Compare(type, "DeviceProfile", true) == 0 || string.Compare(type, "FactoryConfiguration", true) == 0)
            {
                profileDeviceSource = GetSourceForDeviceProfileImport(file, getSpectrometerDevices) as ProfiledDevice;
                isInternalProfileDevice = profileDeviceSource == null;
            }
            else
            {
                isInternalProfileDevice = true;
            }

            if (isInternalProfileDevice)
            {
                // Source file is not a profiled device fro which we can import all profiles
                // restore all settings in device profile
                UpdateActiveDevice();

                if (_activeDevice == null)
                {
                    throw new NoDeviceForProfileException("No valid device available for profile '" + _activeProfile + "'");
                }

                _activeDevice.ImportCompensation(type, file, getSpectrometerDevices);
            }
            else
            {
                // Source file could be loaded as profile device and we can import all compensations from this device
                ImportCompensationFromDevice(profileDeviceSource);
            }
        }

        /// <summary>
        /// Deletes the device profile file on the hardware
        /// </summary>
        public override void DeleteDeviceProfileOnHardware()
        {
            UpdateActiveDevice();
            if (_activeDevice == null)
            {
                throw new NoDeviceForProfileException("No valid device available for profile '" + _activeProfile + "'");
            }

            _activeDevice.DeleteDeviceProfileOnHardware();
        }

        /// <summary>
        /// Retrieves the device configuration to which a <see cref="NamedByteData"/> instance.
        /// </summary>
        /// <param name="fallbackConfig">If defined, the configuration is stored in the context of this configuration</param>
        /// <returns>The device configuration</returns>
        public override NamedByteData StoreDeviceConfigurationToNamedByteData(NamedByteData fallbackConfig)
        {
            if (fallbackConfig == null)
                fallbackConfig = this.DeviceProfile;

            // Without profile data only the active profile is stored. Otherwise, each inactive
            // profile that was not initialized since loading is rebuilt from the configuration
            // stored on the hardware, which replaces the loaded child. Profiles that were
            // initialized keep their in-memory state.
            if (NamedByteData.HasData(fallbackConfig))
            {
                var srcUnit = this.SpectralUnit;

                foreach (var profile in ActiveProfileList)
                {
                    if (profile == this.ActiveProfile)
                        continue;

                    var existingProfileSubDevice = this.Devices?.OfType<SpectrometerDeviceBase>().FirstOrDefault(d => d.DisplayName == profile);
                    if (existingProfileSubDevice == null)
                        continue;

                    if (_mapProfiles.ContainsKey(profile) && _mapProfiles[profile].WasInitializedSinceLoading)
                        continue;

                    var dev = srcUnit.GetDeviceFromConfigStoredOnHardware(profile, out var isDefaultDevice, fallbackConfig);

                    //it's not the same instance and it will be replaced later
                    dev.ParentComponents.Clear();

                    var unit = (dev as SpectrometerDeviceBase)?.SpectralUnit;
                    if (unit == null)
                        continue;

                    if (isDefaultDevice)
                    {
                        // Spectrum sources, DIOs and numerical inputs are aligned from the active
                        // unit only when the hardware returned the default device. A non-default
                        // result is dropped and the existing child is kept.
                        SpectrometerDeviceBase.AdaptSpectrumSources(srcUnit, unit, true, true);
                        SpectrometerDeviceBase.AdaptDios(this, dev);
                        SpectrometerDeviceBase.AdaptNumericalInputs(srcUnit, unit, null);

                        this.ReplaceLink(existingProfileSubDevice, dev);
                    }
                }
            }

            // Null is passed because the profile data was consumed above.
            return base.StoreDeviceConfigurationToNamedByteData(null);
        }

        /// <summary>
        /// Returns the frame interface information
        /// </summary>
        /// <param name="ini"></param>
        public override void GetFrameInterfaceInfo(IIniFileWrapper ini)
        {
            foreach (var dev in this.Devices)
            {
                if (dev is SpectrometerDeviceBase dev2)
                    dev2.GetFrameInterfaceInfo(ini);
            }
        }

        /// <summary>
        /// Returns information about the device
        /// </summary>
        /// <param name="ini">Ini-File</param>
        public override void GetDeviceInfo(IIniFileWrapper ini)
        {
            foreach (var dev in this.Devices)
            {
                if (dev is SpectrometerDeviceBase dev2 && dev2.IsInitialized)
                    dev2.GetDeviceInfo(ini);
            }

            var sectionName = "Device";
            ini.WriteIniValue(sectionName, "Description", Name);
            ini.WriteIniValue(sectionName, "Address", DeviceAddress);
            WriteHardwareInfoToIni(ini, sectionName);
        }

        public override void RenameComposite(string name)
        {
            var orgName = Name;
            this.Name = name;

            // The loop iterates backwards, apparently so renaming children cannot shift the
            // indexes still to visit. Example: old name "Spec", new name "Lab", child "Spec VIS"
            // becomes "Lab VIS". The suffix is taken from the spectral unit's name, which throws
            // if that unit is null or shorter than the old name.
            for (int i = Devices.Count - 1; i >= 0; i--)
            {
                if (Devices[i] is SpectrometerDeviceBase dev)
                {
                    var profileName = dev.Name;
                    if (profileName.StartsWith(orgName))
                        profileName = GetNameFromMeasChannel(dev).Substring(orgName.Length).Trim();

                    var newDevName = string.Format("{0} {1}", name, profileName).Trim();

                    dev.RenameComposite(newDevName);

                    // The three Compatible flags are for older versions and are false unless a
                    // derived class sets them.
                    if (CompatibleMu)
                    {
                        //for spectral devices: rename device, mu and sac to the spectrometer name so that e.g. matrix pages etc. will be displayed with the name selected in the object explorer 
                        dev.Name = name;
                        foreach (var mu in dev.MeasurementUnits)
                        {
                            mu.Name = name;
                        }
                        foreach (var spec in dev.MeasurementUnits.OfType<ISpectralMeasurementUnit>())
                        {
                            spec.ReflectionResultChannelName = name;
                            spec.TransmissionResultChannelName = name;
                        }
                    }

                    if (CompatibleDio)
                    {
                        foreach (var dioIn in dev.DigitalInputChannels)
                        {
                            dioIn.Name = name;
                        }
                        foreach (var dioOut in dev.DigitalOutputChannels)
                        {
                            dioOut.Name = name;
                        }

                    }

                    if (CompatibleNic)
                    {
                        foreach (var mu in dev.MeasurementUnits.OfType<SpectralMeasurementUnitBase>())
                        {
                            RenameChildren(mu, name, mu.NumericalInputChannels);
                        }
                    }
                }
            }

            //select the first enabled profile to make this profile the active one (an initialized device keeps its active profile)
            var spec_dev_first = SpectralDevices.FirstOrDefault(d => d.IsEnabled);
            if (spec_dev_first != null)
            {
                if (IsInitialized)
                    _activeProfile = _activeDevice.DisplayName;
                else
                    this.ActiveProfile = spec_dev_first.DisplayName;
            }
        }

        protected string GetNameFromMeasChannel(SpectrometerDeviceBase dev)
        {
            return dev.SpectralUnit.Name;
        }

        #region Properties

        /// <summary>
        /// Returns the list of available profiles
        /// </summary>
        /// <returns></returns>
        public string[] GetAvailableProfiles()
        {
            return ActiveProfileList;
        }

        /// <summary>
        /// Returns the active profile
        /// </summary>
        /// <returns></returns>
        public string GetActiveProfile()
        {
            return ActiveProfile;
        }

        /// <summary>
        /// Sets the profile as active profile
        /// </summary>
        /// <param name="profileName"></param>
        public void SetActiveProfile(string profileName)
        {
            ActiveProfile = profileName;
        }

        /// <summary>
        /// Discards all modification of the profile
        /// </summary>
        /// <param name="profileName"></param>
        public void ResetProfile(string profileName)
        {
            // A name that is not a known template throws. A known template that is not currently
            // present is silently ignored.
            if (!_listAvailableProfileTemplates.Contains(profileName))
                throw new DataServiceException("Profile is not supported");

            if (!ActiveProfileList.Contains(profileName))
                return;

            var orgProfile = this.ActiveProfile;
            // The active profile cannot be deleted. Instead only its hardware-specific data is
            // cleared, and its modifications stay.
            if (string.Compare(profileName, orgProfile, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                ((IRemoveHardwareSpecificData)this.GetSpectralUnit(0)).RemoveHardwareSpecificData();
                return;
            }

            // Other profiles are reset by deleting them and re-creating them from the template.
            DeleteProfile(profileName);

            var dev = AddProfileTemplate(profileName) as SpectrometerDeviceBase;

            ((IRemoveHardwareSpecificData)dev?.GetSpectralUnit(0))?.RemoveHardwareSpecificData();
        }

        /// <summary>
        /// Deletes the given profile
        /// </summary>
        /// <param name="profileName"></param>
        public void DeleteProfile(string profileName)
        {
            if (!this.ActiveProfileList.Contains(profileName))
            {
                throw new DataServiceException(profileName);
            }

            var activeProfile = ActiveProfile;
            // Deleting the active profile is refused, with a case-insensitive comparison.
            if (string.Compare(profileName, activeProfile, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                throw new AlreadyInUseException(profileName);
            }

            var dev = this.Devices.OfType<ISpectrometerDevice>().First(d => d.DisplayName == profileName);
            this.RemoveLink(dev, true);
        }

        /// <summary>
        /// Returns the names of available profile templates
        /// </summary>
        /// <returns></returns>
        public string[] GetProfileTemplates()
        {
            return _listAvailableProfileTemplates.ToArray();
        }

        /// <summary>
        /// Adds the profile and sets it as active profile
        /// </summary>
        /// <param name="profileTemplateName"></param>
        /// <returns></returns>
        public ISpectrometerDevice AddProfileTemplate(string profileTemplateName)
        {
            var dev = CreateProfileSubDevice(profileTemplateName);

            this.AddLink(dev, false);

            // The children are reordered to follow the template list, so positions match across
            // devices, which ImportCompensationFromDevice relies on. Children whose name is not a
            // template are dropped from the collection.
            var devs = this.Devices.ToList();
            this.Devices.Clear();

            foreach (var templateName in _listAvailableProfileTemplates)
            {
                var dev2 = devs.OfType<ISpectrometerDevice>().FirstOrDefault(ddd => ddd.DisplayName == templateName);
                if (dev2 != null)
                    this.Devices.Add(dev2);
            }

            return dev;
        }

        private ISpectrometerDevice CreateProfileSubDevice(string profileName)
        {
            if (!_listAvailableProfileTemplates.Contains(profileName))
                throw new DataServiceException("Profile is not supported");
            if (ActiveProfileList.Contains(profileName))
                throw new AlreadyInUseException(profileName);

            // The active device is passed as a base for the new profile. It may be null.
            return CreateProfileSubDeviceHelper(profileName, _activeDevice);
        }

        /// <summary>
        /// The base version returns null, so AddProfileTemplate links null unless a derived class
        /// overrides this.
        /// </summary>
        protected virtual ISpectrometerDevice CreateProfileSubDeviceHelper(string profileName, ISpectrometerDevice existingProfileSubDevice)
        {
            return null;
        }

        #endregion
    }
}
