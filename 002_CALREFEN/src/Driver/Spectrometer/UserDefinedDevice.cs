/*
 * User-configurable spectrometer device whose channels and measurement units come only from
 * configured links, since CreateChildComponents creates nothing. Address reads, writes, scanning
 * and address changes go through the connection returned by GetSupportedConnectionComposable.
 * Centaurus connections list addresses through their own interface, and other connections use the
 * MCS600 hardware scan. The display name falls back to the first measurement unit's name or a
 * placeholder while no explicit name is set. RefreshConfigurationProperties shows or hides the
 * address-related properties and labels them for USB or Ethernet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer.Centaurus;
using CALREFEN.Driver.Spectrometer.HardwareScan;

namespace CALREFEN.Driver.Spectrometer
{
    /// <inheritdoc />
    /// <summary>
    /// Custom Spectrometer Device, user configurable
    /// </summary>
    [ComposableType(ComposableKind.Device, "Spectrometer.Customized", "Spectrometer.User defined.Device")]
    public class UserDefinedDevice : SpectrometerDeviceBase
    {
        #region base overrides

        /// <summary>
        /// _name is the user-set name, _dummyName remembers a name set while no measurement unit
        /// was linked, and _defaultName is the localized fallback.
        /// </summary>
        protected string _name;
        protected string _dummyName;
        protected string _defaultName = "Custom device".Localize();

        public UserDefinedDevice()
        {
            // Slot properties are shown by default for this device.
            _showSlotProperties = true;
        }

        [Property("DeviceInfo", "DeviceInfo", "General", "DeviceInfo_Description", IsPersisted = false,
            IsReadonly = true)]
        public override string DeviceInfo
        {
            // Shows the connection's address as device info; this is null without a connection.
            get { return DeviceAddress; }
        }

        public bool ShowSlotProperties
        {
            get
            {
                return _showSlotProperties;
            }
            set
            {
                _showSlotProperties = value;
            }
        }

        /// <summary>
        /// A collection of Digital Input Channels that will be created in a loop according to the given properties.
        /// </summary>
        [ComposableLink(ComposableKind.DigitalInputChannel, 30, 0, 20)]
        public override IComposableCollection<IDigitalInputChannel> DigitalInputChannels
        {
            get { return base.DigitalInputChannels; }
            set { base.DigitalInputChannels = value; }
        }

        /// <summary>
        /// A collection of Digital Output Channels that will be created in a loop according to the given properties.
        /// </summary>
        [ComposableLink(ComposableKind.DigitalOutputChannel, 40, 0, 10)]
        public override IComposableCollection<IDigitalOutputChannel> DigitalOutputChannels
        {
            get { return base.DigitalOutputChannels; }
            set { base.DigitalOutputChannels = value; }
        }

        [Property("Name", "Name", "General", "Name_Description", "", SortOrder = 1, IsPersisted = true,
            MayAffectOtherProperties = true)]
        public override string Name
        {
            get
            {
                // A blank name, or one equal to the default or dummy name ignoring case, counts as
                // unset and the name is derived instead. Example: when _name equals _defaultName
                // and a linked unit is named "MU1", the getter returns "MU1".
                if (string.IsNullOrWhiteSpace(_name) || 
                    string.Compare(_name, _defaultName, StringComparison.CurrentCultureIgnoreCase) == 0 ||
                    string.Compare(_name, _dummyName, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    if (MeasurementUnits != null && MeasurementUnits.Count > 0)
                        return MeasurementUnits.First().Name;

                    if (string.IsNullOrEmpty(_dummyName))
                        return _defaultName;

                    return _dummyName;
                }

                return _name;
            }
            set
            {
                _name = value;
                // The dummy name is remembered only while no unit is linked, so renames made with
                // units present don't replace it.
                if (MeasurementUnits == null || MeasurementUnits.Count == 0)
                    _dummyName = value;
            }
        }

        /// <summary>
        /// A collection of Measurement Units attached to this device.
        /// </summary>
        [ComposableLink(ComposableKind.MeasurementUnit, 10, 1, 8)]
        public override IComposableCollection<IMeasurementUnit> MeasurementUnits { get; set; }
        
        [Property("DeviceAddress", "IP address", "Hardware Settings", "DeviceNameEthernet_Description", IsPersisted = false, EditorType = EditorType.IPAddress, SortOrder = 3)]
        public override string DeviceAddress
        {
            get
            {
                // Without a connection the getter returns null and the setter does nothing.
                var conn = GetSupportedConnectionComposable();
                return conn?.DeviceAddress;
            }
            set
            {
                var conn = GetSupportedConnectionComposable();
                if (conn != null)
                    conn.DeviceAddress = value;
            }
        }

        #endregion

        #region create child components

        public override void CreateChildComponents()
        {
        }

        #endregion

        #region configuration properties

        /// <summary>
        /// Refreshes availability of composable properties according to device capabilities.
        /// </summary>
        /// <returns>True if the properties have changed</returns>
        public override bool RefreshConfigurationProperties()
        {
            var configurationProperties = ((IComposable)this).ComposableProperties;
            var conn = GetSupportedConnectionComposable();

            // The address appears only when both a connection and a spectral unit exist; for USB
            // connections it is labelled as a device name.
            bool showAddress = conn != null && this.SpectralUnit != null;
            bool isUsb = conn?.ConnectionType == DeviceConnectionType.Usb;
            ShowConfigurationProperty(configurationProperties, "DeviceAddress", showAddress, 
                isUsb ? "Device name" : "IP address",
                isUsb ? "DeviceNameUsb_Description" : "DeviceNameEthernet_Description");

            // Stream acceleration is offered only when the address is shown and the connection is
            // an MCS6xx or Centaurus component.
            if (showAddress)
            {
                IComposable comp = conn as IComposable;
                showAddress = DriverComposableFactory.IsMcs6xxComponent(comp) ||
                         DriverComposableFactory.IsCentaurusComponent(comp);
            }
            ShowConfigurationProperty(configurationProperties, "StreamIsAcceleratedByHw", showAddress);

            base.RefreshConfigurationProperties();

            // Reports a change every time, whatever the base call did.
            return true;
        }

        protected override List<PropertyAttribute> UpdateComposableProperties(List<PropertyAttribute> properties)
        {
            var result = base.UpdateComposableProperties(properties);

            var children = IntersectionOfChildComposables();
            // A true result marks the property set for another refresh.
            if(AppendMcsSlotProperties(result, children, "index", "slotindex"))
                _refreshRequired = true;

            return result;
        }

        #endregion

        #region IScanForDeviceAddress Members

        /// <summary>
        /// Returns true if 'GetAvailableDeviceAdresses' is available
        /// </summary>
        public override bool CanScanForDeviceAddress
        {
            get
            {
                // False when no supported connection exists.
                return GetSupportedConnectionComposable()?.CanScanForDeviceAddress ?? false;
            }
        }

        /// <summary>
        /// returns true if 'DeviceIPAddress' is editable
        /// </summary>
        public override bool CanChangeDeviceAddress
        {
            get
            {
                return GetSupportedConnectionComposable()?.CanChangeDeviceAddress ?? false;
            }
        }

        /// <summary>
        /// Only used for Mcs6xx compliant hardware
        /// </summary>
        /// <returns>Hardware addresses</returns>
        public override string[] GetAvailableDeviceAdresses()
        {
            var conn = GetSupportedConnectionComposable();

            // Centaurus interfaces list their own connections; other connections use the MCS600
            // scan, which runs only when the connection allows scanning.
            if (conn is CenSpectrometerInterfaceBase centaurus)
                return centaurus.ScanConnections().ToArray();

            var devices = conn.CanScanForDeviceAddress
                ? HardwareAutoScan.ScanInterfaces(HardwareUidPatternMcs600, true)
                : null;
            // Without a scan the result is an empty array rather than null.
            return devices?.Select(n => n.DeviceIPAddress).ToArray() ?? new string[0];
        }

        /// <summary>
        /// Only used for Mcs6xx compliant hardware
        /// </summary>
        /// <param name="newIpAddress">New address</param>
        public override void ChangeDeviceAddress(string newIpAddress)
        {
            var interfaces = GetSupportedConnectionComposable().CanScanForDeviceAddress
                ? HardwareAutoScan.ScanInterfaces(HardwareUidPatternMcs600, false)
                : null;

            // GetDeviceToModify picks the scanned entry for the current address; when none is
            // found, nothing is changed.
            EthDevice deviceToModify = GetDeviceToModify(interfaces, this.DeviceAddress, newIpAddress);
            if (deviceToModify != null)
            {
                deviceToModify.DeviceIPAddress = newIpAddress;
                HardwareAutoScan.ModifyIP(deviceToModify);
                // The stored address changes only after the hardware call returns.
                DeviceAddress = newIpAddress;
            }
        }

        #endregion

        #region get detector and interface info

        /// <summary>
        /// to provide info about the spectrometer interface board to HardwareObserver
        /// </summary>
        /// <param name="ini"></param>
        public override void GetFrameInterfaceInfo(IIniFileWrapper ini)
        {
            var mcs = GetSupportedSpectrometerFrame();
            // Without a supported frame nothing is written to the ini.
            if (mcs == null)
                return;

            string iniSectionName = "Interface";
            mcs.WriteHardwareInfoToIni(ini, iniSectionName);
        }

        #endregion
    }
}
