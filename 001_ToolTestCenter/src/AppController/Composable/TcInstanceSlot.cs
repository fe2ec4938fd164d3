/*
 * Declares a composable interface slot that holds an Ethernet device address and a monitor index
 * as editable properties, and fulfils the device-address handling contract. Addresses can be found
 * by a hardware scan but cannot be changed on the device. The init and de-init hooks do nothing,
 * and post-init returns true, so the slot carries configuration only.
 */
using System;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.Spectrometer.HardwareScan;
using CALREFEN.Driver;
using System.Runtime.CompilerServices;
using System.Linq;

namespace Tool.TestCenter.AppController.Composable
{
    /// <summary>
    /// Defines a 'TestCenter' Slot
    /// </summary>
    [ComposableType(ComposableKind.Interface, "TcSlot", "TcSlot")]
    public class TcInstanceSlot : SpectralInterfaceBase, IDeviceAddressHandling
    {
        /// <summary>
        /// IP address for EthernetSpectrometer (McS601)
        /// </summary>
        [Property(name: nameof(DeviceAddress),
                  displayName: "IP address",
                  category: "Hardware Settings",
                  description: "DeviceNameEthernet_Description",
                  defaultValue: "192.168.0.100",
                  EditorType = CALREFEN.Common.Constants.EditorType.String)]
        public string DeviceAddress { get; set; }

        /// <summary>
        /// Shown as a combo box limited to 1, 2 or 3, starting at 1.
        /// </summary>
        [Property(name: "MonitorIndex",
                   displayName: "MonitorIndex",
                   category: "Hardware Settings",
                   description: "MonitorIndex_Description",
                   defaultValue: 1, AvailableValues = new object[] { 1, 2, 3 },
                   EditorType = CALREFEN.Common.Constants.EditorType.ComboBox)]
        public int MonitorIndex { get; set; }

        public DeviceConnectionType ConnectionType => DeviceConnectionType.Ethernet;

        public bool CanScanForDeviceAddress => true;

        /// <summary>
        /// Kept false because ChangeDeviceAddress below only throws NotSupportedException, so
        /// callers have to check this flag before calling it.
        /// </summary>
        public bool CanChangeDeviceAddress => false;

        public TcInstanceSlot()
        {
        }

        public void ChangeDeviceAddress(string newIpAddress)
        {
            throw new NotSupportedException();
        }

        public override bool PostSubcomponentsInit()
        {
            return true;
        }
        public override void PreSubcomponentsDeInit()
        {
        }

        public override void PreSubcomponentsInit()
        {
        }

        /// <summary>
        /// Scans the interfaces that match the spectrometer hardware UID pattern and returns only
        /// each hit's IP address, in the order the scan yields them. A scan that finds nothing
        /// gives an empty array.
        /// </summary>
        public string[] GetAvailableDeviceAdresses()
        {
            return HardwareAutoScan.ScanInterfaces(SpectrometerDeviceBase.HardwareUidPatternMcs600, false).Select(n => n.DeviceIPAddress).ToArray();
        }

    }
}
