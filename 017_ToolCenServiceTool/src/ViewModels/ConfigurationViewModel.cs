/*
 * Lets a user read, edit and write three kinds of settings on the connected device: device
 * properties, descriptors and a common network configuration. It also imports and exports the
 * first two as XML files and validates the network fields bound to it. Three independent flags
 * pick the active kind, and Load, Save, Reset, Import and Export branch on them. Device work
 * builds a command and runs it through the Centaurus server of the current connection. After a
 * descriptor or device-property load, the shown collection is cloned into a shadow copy, and
 * saving writes back only entries whose values differ from that snapshot. Device-property writes
 * follow a lock, write, update, unlock order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Input;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Reflection;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Descriptor;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants;
using CALREFEN.Driver.Spectrometer.Centaurus.UpdateService;
using Tool.CenServiceTool.Commands;

namespace Tool.CenServiceTool.ViewModels
{
    /// <summary>
    /// Implements IDataErrorInfo so that bound inputs for the network fields show the messages
    /// returned by the indexer below.
    /// </summary>
    public class ConfigurationViewModel : ViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// Lowest value the low 16 bits of the MAC part code may hold before the address hint marks
        /// it as test-only; with 16, the values 0 to 15 raise the hint.
        /// </summary>
        private const uint SpecialMacAddrMinSerialNumber = 16;

        /// <summary>
        /// Working set shown in the grid. Loads and imports fill it, each refill clears it first,
        /// and Export and both save diffs read it.
        /// </summary>
        private readonly PropertyCollection _propCollection;
        /// <summary>
        /// Snapshot cloned from the working set after each descriptor load. SaveDescriptors writes
        /// only entries named here whose values now differ.
        /// </summary>
        private PropertyCollection _descriptorPropertiesShadowCopy;
        /// <summary>
        /// Snapshot of device properties from the last load. Import can add entries with a null
        /// value so they count as changed on the next save, and it removes some keys so those are
        /// never written until a reload.
        /// </summary>
        private PropertyCollection _devicePropertiesShadowCopy;
        /// <summary>
        /// Holds the network settings; loading and saving the common configuration go through this
        /// object.
        /// </summary>
        private readonly CommonConfiguration _commonConfig;
        private DelegateCommand _resetModuleCommand;
        private DelegateCommand _loadCommand;
        private DelegateCommand _resetConfigurationCommand;
        private DelegateCommand _saveCommand;
        private DelegateCommand _clearExtendedCommand;
        private DelegateCommand _importCommand;
        private DelegateCommand _exportCommand;

        /// <summary>
        /// The three mode flags are set independently and nothing clears the others. Load and Save
        /// check device properties first, then common, else descriptors, while Reset checks
        /// descriptors first.
        /// </summary>
        private bool _isCommonConfiguration;
        private bool _isDevicePropertiesConfiguration;
        private bool _isDescriptorConfiguration;

        /// <summary>
        /// Static cache shared by all instances and filled once by GetKnownTypes; null means it has
        /// not been built yet.
        /// </summary>
        private static List<Type> _typesImExPort;

        #region ctor
        public ConfigurationViewModel()
        {
            PropertyGrid = new PropertyGridViewModel();
            _propCollection = new PropertyCollection();
            // Both shadow copies start empty, so a save before any load finds no names to compare
            // and writes nothing; common mode is the initial selection.
            _descriptorPropertiesShadowCopy = new PropertyCollection();
            _isCommonConfiguration = true;
            _devicePropertiesShadowCopy = new PropertyCollection();
            _commonConfig = new CommonConfiguration();

            // Service id sent as a ushort with every device-property command; it is 16 unless
            // changed through the property.
            ServiceId = 16;
        }
        #endregion

        #region Commands
        /// <summary>
        /// Each command is created lazily on first access and then reused from its backing field.
        /// </summary>
        public ICommand LoadCommand => _loadCommand ?? (_loadCommand = new DelegateCommand(Load));

        public ICommand ResetCommand => _resetConfigurationCommand ?? (_resetConfigurationCommand = new DelegateCommand(ResetConfiguration));

        public ICommand ModuleResetCommand => _resetModuleCommand ?? (_resetModuleCommand = new DelegateCommand(ResetModule));

        public ICommand ClearExtendedCommand => _clearExtendedCommand ?? (_clearExtendedCommand = new DelegateCommand(ClearExtendedDeviceProperties));

        public ICommand SaveCommand => _saveCommand ?? (_saveCommand = new DelegateCommand(Save));

        public ICommand ImportCommand => _importCommand ?? (_importCommand = new DelegateCommand(Import));

        public ICommand ExportCommand => _exportCommand ?? (_exportCommand = new DelegateCommand(Export));

        /// <summary>
        /// The setter raises a change notification only when the value really changes, and it does
        /// not lower the other two mode flags.
        /// </summary>
        public bool IsDevicePropertiesConfiguration
        {
            get => _isDevicePropertiesConfiguration;
            set
            {
                if (value == _isDevicePropertiesConfiguration) return;
                _isDevicePropertiesConfiguration = value;
                OnPropertyChanged("IsDevicePropertiesConfiguration");
            }
        }

        public bool IsCommonConfiguration
        {
            get => _isCommonConfiguration;
            set
            {
                if (value == _isCommonConfiguration) return;
                _isCommonConfiguration = value;
                OnPropertyChanged("IsCommonConfiguration");
            }
        }

        public bool IsDescriptorConfiguration
        {
            get => _isDescriptorConfiguration;
            set
            {
                if (value == _isDescriptorConfiguration) return;
                _isDescriptorConfiguration = value;
                OnPropertyChanged("IsDescriptorConfiguration");
            }
        }

        #endregion

        #region Properties

        public PropertyCollection PropertyCollection
        {
            get
            {
                // Builds a fresh collection on every read: a hidden string entry called "name"
                // comes first, followed by the working set, so the grid always receives a new
                // object.
                var res = new PropertyCollection() { new Property("name",typeof(string),string.Empty) };
                res["name"].IsVisible = false;
                res.AddRange(_propCollection);
                return res;
            }
        }
            
        public PropertyGridViewModel PropertyGrid { get; private set; }

        public int ServiceId { set; get; }

        /// <summary>
        /// These network fields are plain auto-properties that raise no notification on their own;
        /// code that changes them raises OnPropertyChanged itself, as LoadCommonProperties and
        /// ResetControls do.
        /// </summary>
        public string IpAddress { set; get; }
        public string SubnetMask { set; get; }
        public string Gateway { set; get; }
        public string MacAddress { set; get; }
        public bool IsUsbActive { set; get; }
        public bool IsEthernetActive { set; get; }

        #endregion //Properties

        #region command implementations
        /// <summary>
        /// Reloads only the active kind, chosen in the order device properties, common
        /// configuration, descriptors. Nothing happens while disconnected, and the info message
        /// appears only when the chosen load succeeds.
        /// </summary>
        private void Load()
        {
            if (!MainWindowViewModel.Current.Connection.ConnectionState) return;
            if (_isDevicePropertiesConfiguration)
            {
                if (LoadDeviceProperties())
                    MainWindowViewModel.Current.Messages.AddMessage("Info: Device Properties loaded from device.");
            }
            else if (_isCommonConfiguration)
            {
                if (LoadCommonProperties())
                    MainWindowViewModel.Current.Messages.AddMessage("Info: Common Configuration loaded from device.");
            }
            else
            {
                if (LoadDescriptors())
                    MainWindowViewModel.Current.Messages.AddMessage("Info: Descriptors loaded from device.");
            }
        }

        /// <summary>
        /// Load all data from device - at the moment only used once one device is connected
        /// just to load MAC-Address and IP-Address from device
        /// </summary>
        public void RefreshAll()
        {
            // Unlike Load, this always loads the common configuration as well. It first loads
            // either device properties or, in any other mode, the descriptors, and each step
            // reports its own success.
            if (!MainWindowViewModel.Current.Connection.ConnectionState) return;
            if (_isDevicePropertiesConfiguration)
            {
                if (LoadDeviceProperties())
                    MainWindowViewModel.Current.Messages.AddMessage("Info: Device Properties loaded from device.");
            }
            else if (LoadDescriptors())
                MainWindowViewModel.Current.Messages.AddMessage("Info: Descriptors loaded from device.");

            if (LoadCommonProperties())
                MainWindowViewModel.Current.Messages.AddMessage("Info: Common Configuration loaded from device.");
        }

        private void Save()
        {
            if (!MainWindowViewModel.Current.Connection.ConnectionState) return;
            // Writes only the active kind, with the same precedence as Load.
            if (_isDevicePropertiesConfiguration)
            {
                SaveDeviceProperties();
            }
            else if (_isCommonConfiguration)
            {
                _commonConfig.SaveCommonProperties();
            }
            else
            {
                SaveDescriptors();
            }
            // The MAC hint depends on MacAddress, so after any save the bindings are told to
            // re-read both hint properties.
            OnPropertyChanged("MacAddrHintVisibility");
            OnPropertyChanged("MacAddrHintText");
        }

        /// <summary>
        /// Returns the cached list when it exists. Otherwise it shows a wait cursor, initializes
        /// the framework, scans types through ReflectionCache and makes sure NamedByteData is in
        /// the list.
        /// </summary>
        private static List<Type> GetKnownTypes()
        {
            if (_typesImExPort != null) return _typesImExPort;

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                CALREFEN.Framework.Initialize();

                _typesImExPort = ReflectionCache.GetKnownTypes(ReflectionScope.AllDomains | ReflectionScope.PublicMembers | ReflectionScope.NonPublicMembers |
                                                    ReflectionScope.AllAssemblies | ReflectionScope.Global).ToList();
                if (!_typesImExPort.Contains(typeof(NamedByteData ))) _typesImExPort.Add(typeof(NamedByteData));
            }
            finally
            {
                // The default cursor comes back even when initialization or the scan throws; the
                // exception still propagates, and the cache stays null if it was never assigned.
                Mouse.OverrideCursor = null;
            }
            return _typesImExPort;
        }

        //==========================
        /// <summary>
        /// Extract all extended device properties
        /// </summary>
        /// <param name="props">Properties</param>
        /// <returns>List will all extended Properties</returns>
        private List<Property> GetExtendedDeviceProperties(PropertyCollection props)
        {
            var res = new List<Property>();
            foreach (var prop in props)
            {
                // Splits the name on ':', '[' and ']' and drops empty pieces. For example
                // "A:B[4100]" yields "A", "B" and "4100", and since 4100 >= 4096 the property
                // counts as extended. "A[5]" yields only two pieces and is skipped.
                var tmp = prop.Name.Split(new[] { ':', '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                if (tmp.Length < 3) continue;
                if (tmp[2].ToInteger() >= 4096) res.Add(prop);
            }
            return res;
        }

        /// <summary>
        /// Import all properties from xml file
        /// </summary>
        private void Import()
        {
            // Works only in device-property or descriptor mode. ChooseFile receives true here and
            // false in Export, plus whether descriptors are the target.
            if (!MainWindowViewModel.Current.Connection.ConnectionState) return;
            if (!_isDevicePropertiesConfiguration && !_isDescriptorConfiguration)
                return;

            var theFilename = MainWindowViewModel.ChooseFile(true,_isDescriptorConfiguration);
            if (string.IsNullOrWhiteSpace(theFilename))
            {
                MainWindowViewModel.Current.Messages.AddMessage("Error: Invalid file name.");
                return;
            }
            // The grid is emptied before the file is read, so a file in an unknown format leaves
            // an empty grid behind.
            _propCollection.Clear();
            PropertyGrid.ObjectToDisplay = PropertyCollection;

            var store = DescriptorStore.Load(theFilename);
            var props = store.Properties;
            // The file content, not the current mode, decides the mode. Descriptor content is
            // checked first, and the matching flag is raised without lowering the other.
            if (props.ContainsExportedDescriptor()) IsDescriptorConfiguration = true;
            else if (props.ContainsExportedDeviceProperty()) IsDevicePropertiesConfiguration = true;
            else
            {
                MainWindowViewModel.Current.Messages.AddMessage("Error: Unknown xml format.");
                return;
            }
            _propCollection.AddRange(props);
            _propCollection.TryToAddMissingCategories();
            PropertyGrid.ObjectToDisplay = PropertyCollection;

            if (_isDevicePropertiesConfiguration)
            {
                // to enable user to write extended data to the device(loaded from file)
                // add all missing extended properties to shadow-copy
                var extended = GetExtendedDeviceProperties(props);
                // Extended entries that the last load did not report get a null-valued twin in the
                // shadow copy. Because a non-null imported value differs from null, the next
                // SaveDeviceProperties includes them in the write.
                var toAdd = new PropertyCollection();
                foreach (var prop in extended)
                {
                    if (!_devicePropertiesShadowCopy.Contains(prop.Name))
                        toAdd.Add(new Property(prop.Name, prop.Type, null));
                }
                _devicePropertiesShadowCopy.AddRange(toAdd);

                // Removing these keys from the shadow copy keeps them out of saves until the next
                // load rebuilds the snapshot, because the save diff only considers names present
                // in the snapshot.
                string key = DevicePropertyDefinitions.CalibrationDataDefinitions.EntityPropertyName.Forbidden;
                if (_devicePropertiesShadowCopy.Contains(key)) _devicePropertiesShadowCopy.Remove(key);
                key = DevicePropertyDefinitions.CalibrationDataDefinitions.EntityPropertyName.Forbidden2;
                if (_devicePropertiesShadowCopy.Contains(key)) _devicePropertiesShadowCopy.Remove(key);
                key = DevicePropertyDefinitions.CalibrationDataDefinitions.EntityPropertyName.Forbidden3;
                if (_devicePropertiesShadowCopy.Contains(key)) _devicePropertiesShadowCopy.Remove(key);
            }

            MainWindowViewModel.Current.Messages.AddMessage("Info: " + (_isDevicePropertiesConfiguration ? "Device Properties" : "Descriptors") + " loaded from file.");
        }

        /// <summary>
        /// Export all properties to a xml file
        /// </summary>
        private void Export()
        {
            // Uses the same connection and mode gates as Import. The whole working set is written,
            // not only changed entries, and the store takes the file name without its extension,
            // so "cal.xml" gives "cal".
            if (!MainWindowViewModel.Current.Connection.ConnectionState) return;
            if (!_isDevicePropertiesConfiguration && !_isDescriptorConfiguration) return;

            var theFilename = MainWindowViewModel.ChooseFile(false, _isDescriptorConfiguration);
            if (string.IsNullOrWhiteSpace(theFilename))
            {
                MainWindowViewModel.Current.Messages.AddMessage("Error: Invalid file name.");
                return;
            }

            var store = new DescriptorStore
                {
                    Properties = _propCollection,
                    Name = Path.GetFileNameWithoutExtension(theFilename)
            };
            DescriptorStore.Save(store, theFilename);
          
            MainWindowViewModel.Current.Messages.AddMessage("Info: " + (_isDevicePropertiesConfiguration ? "Device Properties" : "Descriptors") + " saved to file.");
        }
        #endregion

        #region validation
        public Visibility MacAddrHintVisibility
        {
            get
            {
                // The hint is hidden for an empty address. It is visible when the converted
                // manufacturer code is not 0x20 or the high 16 bits of the part code are not
                // 0x0DFB. Otherwise it shows only when the low 16 bits are below
                // SpecialMacAddrMinSerialNumber: 0x0DFB000F has low bits 15 and shows the hint,
                // while 0x0DFB0010 gives 16 and hides it.
                if (string.IsNullOrWhiteSpace(MacAddress)) return Visibility.Hidden;
                ushort mfgCode;
                uint mfgPartCode;
                Utilities.ConvertMacStringToMacNumbers(MacAddress, out mfgCode, out mfgPartCode);
                if (mfgCode != 0x20 || (mfgPartCode & 0xffff0000) != 0x0DFB0000) return Visibility.Visible;
                return (mfgPartCode & 0x0000ffff) >= SpecialMacAddrMinSerialNumber ? Visibility.Hidden : Visibility.Visible;
            }
        }

        public string MacAddrHintText
        {
            get
            {
                // Mirrors MacAddrHintVisibility case by case, so the text is empty exactly when
                // the hint is hidden.
                if (string.IsNullOrWhiteSpace(MacAddress)) return string.Empty;
                ushort mfgCode;
                uint mfgPartCode;
                Utilities.ConvertMacStringToMacNumbers(MacAddress, out mfgCode, out mfgPartCode);
                if (mfgCode != 0x20 || (mfgPartCode & 0xffff0000) != 0x0DFB0000) return "(not supported MAC address)";
                return (mfgPartCode & 0x0000ffff) >= SpecialMacAddrMinSerialNumber ? string.Empty : "(for test devices only)";
            }
        }

        #region implementation of IDataErrorInfo
        /// <summary>
        /// N.A. because we have only one property for validation in this class
        /// but this property is used so don't remove it
        /// </summary>
        public string Error => string.Empty;

        /// <summary>
        /// This property is called always when some other Property is changed!!!
        /// if other property is not changed, this property is called only once!!!
        /// always check input horizontal -not vertical!!!             
        /// </summary>
        /// <param name="propertyName">Name of validated property</param>
        /// <returns>Returns Error message if Input is not valid otherwise return null</returns>
        public string this[string propertyName]
        {
            get
            {
                // Null or empty input is accepted for every field. A non-empty value must parse as
                // an IP address, or as a MAC address for MacAddress, or the message is returned;
                // null means valid. IPAddress.TryParse also accepts IPv6 text and shortened IPv4
                // forms. Any other property name is always valid.
                IPAddress iPAddr;
                switch (propertyName)
                {
                    case "IpAddress":
                        if (!string.IsNullOrEmpty(IpAddress) && !IPAddress.TryParse(IpAddress, out iPAddr)) return "IpAddress is invalid";
                        break;
                    case "SubnetMask":
                        if (!string.IsNullOrEmpty(SubnetMask) && !IPAddress.TryParse(SubnetMask, out iPAddr)) return "SubnetMask is invalid";
                        break;
                    case "Gateway":
                        if (!string.IsNullOrEmpty(Gateway) && !IPAddress.TryParse(Gateway, out iPAddr)) return "Gateway is invalid";
                        break;
                    case "MacAddress":
                        if (!string.IsNullOrEmpty(MacAddress) && !Utilities.ValidateMacAddress(MacAddress)) return "MacAddress is invalid";
                        break;
                }
                return null;
            }
        }
        #endregion
        #endregion // validation

        #region private Methods

        #region common configuration
        private bool LoadCommonProperties()
        {
            // On success, the bindings for all network fields and both MAC hint properties are
            // told to re-read, since the values behind them may have changed.
            if (_commonConfig.LoadCommonProperties())
            {
                OnPropertyChanged("IpAddress");
                OnPropertyChanged("SubnetMask");
                OnPropertyChanged("Gateway");
                OnPropertyChanged("MacAddress");
                OnPropertyChanged("IsUsbActive");
                OnPropertyChanged("IsEthernetActive");
                OnPropertyChanged("MacAddrHintVisibility");
                OnPropertyChanged("MacAddrHintText");
                return true;
            }
            return false;
        }
        #endregion // common configuration

        
        #region descriptor configuration
        private bool LoadDescriptors()
        {
            if (!MainWindowViewModel.Current.Connection.ConnectionState) return false;

            // Requests every descriptor and entry at once by using the broadcast ids, and allows
            // up to 5000 ms.
            var cmd = new ReadDescriptorCmd
            {
                DestAddr = ConnectionViewModel.Current.DeviceAddress,
                DeviceId = ConnectionViewModel.Current.DeviceId,
                DescriptorId = ReadDescriptorCmd.BroadcastDescriptorId,
                EntryNumber = ReadDescriptorCmd.BroadcastEntryNumber,
                TimeoutMs = 5000,
            };
            cmd.IsSetCmd = false;
            var res = ConnectionViewModel.Current.CentaurusServer.ExecuteCmd(cmd);
            var valid = Utilities.ValidateCommandStatus(cmd);

            // Any returned descriptors are accepted even if the send or the status check failed;
            // only the counts are reported. For example, 10 expected, 7 received and 1 invalid
            // gives 2 missing.
            if (cmd.Descriptors != null && cmd.Descriptors.Count > 0)
            {
                if (cmd.InvalidDescriptorCount > 0) MainWindowViewModel.Current.Messages.AddMessage($"Error: {cmd.InvalidDescriptorCount} invalid descriptor(s)");
                var missingDescriptors = cmd.ExpectedDescriptorCount - cmd.Descriptors.Count - cmd.InvalidDescriptorCount;
                if (missingDescriptors > 0) MainWindowViewModel.Current.Messages.AddMessage($"Error: Missing {missingDescriptors} descriptor(s)");
            }
            else if (!res || !valid || cmd.Descriptors == null || cmd.Descriptors.Count == 0)
            {
                MainWindowViewModel.Current.Messages.AddMessage("Error: Can not read descriptors");
                return false;
            }

            _propCollection.Clear();
            PropertyGrid.ObjectToDisplay = PropertyCollection;

            if (cmd.Descriptors == null) return false;
            _propCollection.AddRange(cmd.Descriptors);
            PropertyGrid.ObjectToDisplay = PropertyCollection;

            // The clone becomes the baseline that SaveDescriptors compares against.
            _descriptorPropertiesShadowCopy = _propCollection.Clone();
            return true;
        }

        private void SaveDescriptors()
        {
            if (!MainWindowViewModel.Current.Connection.ConnectionState) return;

            // Collects only entries whose names exist in the snapshot and whose values no longer
            // equal it, so entries that are not in the snapshot are never written from here.
            var toSet = new PropertyCollection();
            foreach (var prop in _propCollection)
            {
                if (_descriptorPropertiesShadowCopy.Contains(prop.Name) && !prop.Value.Equals(_descriptorPropertiesShadowCopy[prop.Name].Value))
                    toSet.Add(prop);
            }
            if (toSet.Count == 0)
            {
                MainWindowViewModel.Current.Messages.AddMessage("Info: No update of the descriptors necessary");
                return;
            }

            MainWindowViewModel.SaveSpecificProperties(toSet);
        }

        /// <summary>
        /// Runs lock, clear, unlock. The lock must succeed first; after that, the finally block
        /// reuses the lock command with Lock set to 0, so the unlock is sent whether the clear
        /// succeeds, fails or throws.
        /// </summary>
        private static void ResetDescriptors()
        {
            if (!MainWindowViewModel.Current.Connection.ConnectionState) return;

            MainWindowViewModel.Current.Messages.AddMessage("Restoring default descriptors...");

            var devAddress = MainWindowViewModel.Current.Connection.DeviceAddress;
            var clearCmd = new ClearAllDescriptorsCmd {DestAddr = devAddress};
            var lockCmd = new LockDescriptorCmd
            {
                IsSetCmd = true,
                DestAddr = devAddress,
                Lock = 1
            };
            if (!MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(lockCmd) || !Utilities.ValidateCommandStatus(lockCmd))
            {
                MainWindowViewModel.Current.Messages.AddMessage($"Error: {"Can not lock descriptor"}");
                return;
            }
           
            try
            {
                // A failed send or status becomes an exception so that it shares the catch block's
                // error message.
                if (!MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(clearCmd) || !Utilities.ValidateCommandStatus(clearCmd))
                    throw new Exception("Can not clear descriptor");
                MainWindowViewModel.Current.Messages.AddMessage("Info: Default descriptores restored");
            }
            catch (Exception ex)
            {
                MainWindowViewModel.Current.Messages.AddMessage($"Error: {ex.Message}");
            }
            finally
            {
                lockCmd.Lock = 0;
                if (!MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(lockCmd) || !Utilities.ValidateCommandStatus(lockCmd))
                    MainWindowViewModel.Current.Messages.AddMessage("Warning: Can not unlock descriptors");
            }
        }
        #endregion //descriptor configuration

        #region device configuration
        private void ResetConfiguration()
        {
            // Descriptor mode wins over device-property mode; common mode, or no mode at all, only
            // gets a warning.
            if (IsDescriptorConfiguration) ResetDescriptors();
            else if (IsDevicePropertiesConfiguration) ResetDeviceProperties();
            else
            {
                MainWindowViewModel.Current.Messages.AddMessage("Warning: Reset not supported");
            }
        }

        /// <summary>
        /// Reset the DUT.
        /// </summary>
        private void ResetModule()
        {
            if (!MainWindowViewModel.Current.Connection.ConnectionState) return;

            MainWindowViewModel.Current.Messages.AddMessage("Reset module...");

            var devAddress = MainWindowViewModel.Current.Connection.DeviceAddress;
            // Sends Mode 0. A failed send or status, and any exception from the call, is reported
            // as an error message instead of propagating.
            ModuleResetCmd cmd = new ModuleResetCmd() { DestAddr = devAddress , Mode = 0};

            try
            {
                if (!MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(cmd) || !Utilities.ValidateCommandStatus(cmd))
                    throw new Exception("Can not reset module");
                MainWindowViewModel.Current.Messages.AddMessage("Info: Module reset");
            }
            catch (Exception ex)
            {
                MainWindowViewModel.Current.Messages.AddMessage($"Error: {ex.Message}");
            }
        }

        /// <summary>
        /// Reset DevicePropertyCollection to default
        /// </summary>
        private void ResetDeviceProperties()
        {
            // Runs lock, reset to defaults with Hash 0, update, reload into the grid, then unlock.
            // Any failure after the lock sends an unlock before returning.
            if (!MainWindowViewModel.Current.Connection.ConnectionState) return;

            if (!LockDeviceproperties())
            {
                MainWindowViewModel.Current.Messages.AddMessage("Error: Can not lock device properties; No data reseted");
                return;
            }

            MainWindowViewModel.Current.Messages.AddMessage("Restoring default device properties...");

            DevicePropertyResetCmd cmd = new DevicePropertyResetCmd()
            {
                DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                DeviceId = MainWindowViewModel.Current.Connection.DeviceId,
                ServiceID = (ushort) ServiceId,
                Hash = 0 // Default hash value
            };

            if (!MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(cmd) || !Utilities.ValidateCommandStatus(cmd))
            {
                UnlockDeviceProperties();
                MainWindowViewModel.Current.Messages.AddMessage("Error: Can not restore default device properties device");
                return;
            }
            if (!UpdateDeviceProperties())
            {
                UnlockDeviceProperties();
                MainWindowViewModel.Current.Messages.AddMessage("Error: Can not update device properties on device");
                return;
            }
            // The reload result is not checked, so the success message follows even if the reload
            // failed. If the unlock fails, both the error and the success message are added.
            LoadDeviceProperties();
            if (!UnlockDeviceProperties())
                MainWindowViewModel.Current.Messages.AddMessage("Error: Default device properties restored; Can not unlock device properties");
            MainWindowViewModel.Current.Messages.AddMessage("Info: Default device properties restored"); 
        }

        /// <summary>
        /// Clear extended Properties on device - this properties are not beiing restored with ResetDeviceProperties()
        /// </summary>
        private void ClearExtendedDeviceProperties()
        {
            if (!MainWindowViewModel.Current.Connection.ConnectionState) return;

            // Follows the same lock, command, update, reload, unlock sequence as
            // ResetDeviceProperties, but sends a clear with ClearType 1 and reuses the reset's
            // messages.
            if (!LockDeviceproperties())
            {
                MainWindowViewModel.Current.Messages.AddMessage("Error: Can not lock device properties; No data reseted");
                return;
            }

            MainWindowViewModel.Current.Messages.AddMessage("Restoring default device properties...");

            // Remove extended Properties on Device
            DevicePropertyClearCmd cmd = new DevicePropertyClearCmd()
            {
                DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                DeviceId = MainWindowViewModel.Current.Connection.DeviceId,
                ServiceID = (ushort)ServiceId,
                Hash = 0, // Default hash value
                ClearType = 1
            };

            if (!MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(cmd) || !Utilities.ValidateCommandStatus(cmd))
            {
                UnlockDeviceProperties();
                MainWindowViewModel.Current.Messages.AddMessage("Error: Can not restore default device properties device");
                return;
            }
            if (!UpdateDeviceProperties())
            {
                UnlockDeviceProperties();
                MainWindowViewModel.Current.Messages.AddMessage("Error: Can not update device properties on device");
                return;
            }
            LoadDeviceProperties();
            if (!UnlockDeviceProperties())
                MainWindowViewModel.Current.Messages.AddMessage("Error: Default device properties restored; Can not unlock device properties");
            MainWindowViewModel.Current.Messages.AddMessage("Info: Default device properties restored");
        }

        /// <summary>
        /// Write updated properties to device
        /// </summary>
        /// <param name="updatedProperties">Properties to update on device</param>
        /// <returns>Number of properties successfully updated on device</returns>
        private int WriteDeviceProperties(PropertyCollection updatedProperties)
        {
            // One set command carries the whole collection, so the result is either its full count
            // or 0; with three changes it returns 3 or 0.
            int numberOfProperties = 0;
            DevicePropertyCmd cmd = new DevicePropertyCmd
            {
                IsSetCmd = true,
                DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                DeviceId = MainWindowViewModel.Current.Connection.DeviceId,
                ServiceID = (ushort)ServiceId,
                DeviceProperties = updatedProperties
            };
            if (MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(cmd) && Utilities.ValidateCommandStatus(cmd))
                numberOfProperties = updatedProperties.Count;
            return numberOfProperties;
        }

        /// <summary>
        /// Update device properties data with NVMEM data
        /// </summary>
        /// <returns></returns>
        private bool UpdateDeviceProperties()
        {
            // Success is judged by ExecuteCmd's return alone; the command status is not checked
            // here.
            DevicePropertyUpdateCmd cmd = new DevicePropertyUpdateCmd()
            {
                DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                DeviceId = MainWindowViewModel.Current.Connection.DeviceId,
                ServiceID = (ushort)ServiceId,
                Mode = 0,
                Hash = 0
            };
            if (MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(cmd))
                return true;
            return false;
        }

        private bool LockDeviceproperties()
        {
            return SetDevicePropertiesLockOnDevice(1);
        }

        private bool UnlockDeviceProperties()
        {
            return SetDevicePropertiesLockOnDevice(0);
        }

        /// <summary>
        /// If the send or the status check fails, the same command is sent again with Lock 0 and
        /// that result is ignored. A failed lock attempt therefore also tries to leave the device
        /// unlocked, and false is returned.
        /// </summary>
        private bool SetDevicePropertiesLockOnDevice(byte value)
        {
            DevicePropertyLockCmd cmd = new DevicePropertyLockCmd
            {
                IsSetCmd = true,
                DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                DeviceId = MainWindowViewModel.Current.Connection.DeviceId,
                ServiceID = (ushort) ServiceId,
                Lock = value
            };
            if (!MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(cmd) || !Utilities.ValidateCommandStatus(cmd))
            {
                // if it didn't work unlock it
                cmd.Lock = 0;
                MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(cmd);
                return false;
            }  
            return true;
        }


        private void SaveDeviceProperties()
        {
            if (!MainWindowViewModel.Current.Connection.ConnectionState) return;

            // Uses the same snapshot diff as SaveDescriptors; entries that Import added with null
            // values are included when their imported value is not null.
            PropertyCollection toSet = new PropertyCollection();
            foreach (var prop in _propCollection)
            {
                if (_devicePropertiesShadowCopy.Contains(prop.Name) && !prop.Value.Equals(_devicePropertiesShadowCopy[prop.Name].Value))
                    toSet.Add(prop);
            }
            if (toSet.Count == 0)
            {
                MainWindowViewModel.Current.Messages.AddMessage("Info: No update of device properties necessary");
                return;
            }

            // Writes happen only under the lock; if locking fails, nothing is written.
            if (!LockDeviceproperties())
            {
                MainWindowViewModel.Current.Messages.AddMessage("Error: Can not lock device properties; No data updated");
                return;
            }
            // The update runs whatever the write returned, even when no property was written.
            int numUpdated = WriteDeviceProperties(toSet);
            if (!UpdateDeviceProperties())
            {
                UnlockDeviceProperties();
                MainWindowViewModel.Current.Messages.AddMessage("Error: Can not update device properties on device");
                return;
            }
            if (!UnlockDeviceProperties())
                MainWindowViewModel.Current.Messages.AddMessage("Error: Calibration data updated; Can not unlock calibration data");

            // The grid is reloaded only when every changed property was written. Otherwise the
            // counts are reported, so 0 of 3 gives "0 ... updated; 3 ... not updated", and the
            // snapshot keeps its old values so the same entries are offered again.
            if (numUpdated == toSet.Count)
            {
                LoadDeviceProperties();
                MainWindowViewModel.Current.Messages.AddMessage($"Info: {numUpdated} Calibration data updated on device");
            }
            else MainWindowViewModel.Current.Messages.AddMessage($"Info: {numUpdated} Calibration data updated; {toSet.Count - numUpdated} Calibration data not updated");
        }

        private bool LoadDeviceProperties()
        {
            if (!MainWindowViewModel.Current.Connection.ConnectionState) return false;
            // Reads all entries at once, using the broadcast entry number for the current service
            // id; here the device address and id come from ConnectionViewModel.Current.
            DevicePropertyCmd cmd = new DevicePropertyCmd
            {
                DestAddr = ConnectionViewModel.Current.DeviceAddress,
                DeviceId = ConnectionViewModel.Current.DeviceId,
                ServiceID = (ushort)ServiceId,
                EntryNumber = DevicePropertyDefinitions.CalibrationDataDefinitions.Entry.BroadcastAllEntryNumber,
                IsSetCmd = false
            };
            if (!ConnectionViewModel.Current.CentaurusServer.ExecuteCmd(cmd) || !Utilities.ValidateCommandStatus(cmd))
            {
                MainWindowViewModel.Current.Messages.AddMessage("Error: Can not load device properties.");
                return false;
            } 

            // The grid is cleared only after a successful read, so a failed read leaves the
            // previous data and snapshot in place.
            _propCollection.Clear();
            PropertyGrid.ObjectToDisplay = PropertyCollection;

            _propCollection.AddRange(cmd.DeviceProperties);
            PropertyGrid.ObjectToDisplay = PropertyCollection;

            // The clone replaces the snapshot and drops any entries that Import had added to it.
            _devicePropertiesShadowCopy = _propCollection.Clone();
            return true;
        }
        #endregion //device configuration

        #endregion // private Methods



        /// <summary>
        /// Reset some control values to the default value
        /// </summary>
        public void ResetControls()
        {
            // Clears the network fields and the grid and raises a notification after each change,
            // including the two MAC hint properties that derive from MacAddress. The shadow copies
            // and mode flags stay as they are.
            IpAddress = string.Empty;
            OnPropertyChanged("IpAddress");
            SubnetMask = string.Empty;
            OnPropertyChanged("SubnetMask");
            Gateway = string.Empty;
            OnPropertyChanged("Gateway");
            MacAddress = string.Empty;
            OnPropertyChanged("MacAddress");
            OnPropertyChanged("MacAddrHintVisibility");
            OnPropertyChanged("MacAddrHintText");
            IsUsbActive = false;
            OnPropertyChanged("IsUsbActive");
            IsEthernetActive = false;
            OnPropertyChanged("IsEthernetActive");
            _propCollection.Clear();
            PropertyGrid.ObjectToDisplay = PropertyCollection;
        }
    }
}
