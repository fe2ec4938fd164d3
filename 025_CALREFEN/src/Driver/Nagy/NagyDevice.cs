/*
 * Defines the Ethernet variants of the NAGY device. Their address settings are not stored on the
 * device itself; they are forwarded to the NagyEthernetHardwareInterface found under the first
 * resistance measurement unit and its first NAGYSerialChannel. CreateChildComponents builds that
 * child tree, so until it exists the address properties return an empty string and ignore writes.
 * ChangeDeviceAddress searches the network through CcuEthAccess and picks the unit that currently
 * holds the configured address. It asks that unit to take the new address, then mirrors the new
 * address into the interface. The second variant passes true instead of false to CreateChildren
 * and sets the same two capability flags again there.
 */
using System;
using System.Linq;
using System.Net;
using CALREFEN.Babel;
using CALREFEN.Composables;
using CALREFEN.Driver.Collections;
using CALREFEN.Driver.Constants;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Hilscher;
using CALREFEN.Driver.Nagy;

namespace CALREFEN.Driver.Nagy
{
    [ComposableType(ComposableKind.Device, "Resistance.NAGY.NAGYEthernet")]
    public class NagyEthernetDevice : NagySerialDeviceBase
    {
        /// <summary>
        /// Shows the current IP address as the device information, so it is empty while no Ethernet
        /// interface exists.
        /// </summary>
        [Property("DeviceInfo", "DeviceInfo", DeviceConstants.Category.General,
            "DeviceInfo_Description", IsReadonly = true, IsPersisted = false)]
        public override string DeviceInfo => DeviceAddress;

        /// <summary>
        /// Enables both changing the address and scanning for addresses for this device type; the
        /// second variant gets the same flags through its implicit base constructor call.
        /// </summary>
        public NagyEthernetDevice() : base()
        {
            _canChangeDeviceAddress = true;
            _canScanForDeviceAddress = true;
        }

        /// <summary>
        /// Gets and sets the IP address.
        /// </summary>
        [Property("ipaddress", "IP address", "Hardware Settings", "The IP Address of the NAGY CCU",
            IsPersisted = false, EditorType = Common.Constants.EditorType.IPAddress)]
        public override string DeviceAddress
        {
            // Walks unit, channel and interface, each time taking the first match, and returns an
            // empty string as soon as one link is missing.
            get
            {
                var device = MeasurementUnits.OfType<IResistanceMeasurementUnit>().FirstOrDefault();
                if (device == null) return "";
                var channel = device.NumericalChannels.OfType<NAGYSerialChannel>().FirstOrDefault();
                if (channel == null) return "";
                var inter = channel.SerialInterfaces.OfType<NagyEthernetHardwareInterface>().FirstOrDefault();
                return inter == null ? "" : inter.IpAddress;
            }
            // Writes go to the same interface the getter reads; when any link is missing the value
            // is silently dropped.
            set
            {
                var device = MeasurementUnits.OfType<IResistanceMeasurementUnit>().FirstOrDefault();
                if (device == null) return;
                var channel = device.NumericalChannels.OfType<NAGYSerialChannel>().FirstOrDefault();
                if (channel == null) return;
                var inter = channel.SerialInterfaces.OfType<NagyEthernetHardwareInterface>().FirstOrDefault();
                if (inter != null) inter.IpAddress = value;
            }
        }

        public override void CreateChildComponents()
        {
            CreateChildren(new NagyEthernetHardwareInterface(), false);
        }

        /// <summary>
        /// Needs at least one unit answering the CcuEthAccess search; with exactly one, that unit
        /// is used without comparing its current address.
        /// </summary>
        public override void ChangeDeviceAddress(string newIpAddress)
        {
            // we have to get the mac address by IP
            var devices = CcuEthAccess.Search();
            if (devices == null || devices.Count == 0)
                throw new ComposableException(UniqueID, "No compatible Device found".Localize(), Name);

            var dev = devices[0];
            if (devices.Count > 1)
            {
                // With several units, the one whose current IP equals the configured DeviceAddress
                // is chosen.
                IPAddress.TryParse(DeviceAddress, out var old);
                var fCount = 0;
                // check which device matches the old ip
                foreach (var device in devices)
                {
                    if (IPAddress.TryParse(device.Ip, out var ip))
                    {
                        if (old.Equals(ip))
                        {
                            // count the first match and every further match whose mac differs from the current found device
                            if (fCount <= 0 ||
                                string.Compare(dev.MacAsString(), device.MacAsString(),
                                    StringComparison.OrdinalIgnoreCase) != 0)
                            {
                                // Example: if units A and B both report the old IP with the same
                                // MAC, the count stays 1 and A is used; if B has a different MAC,
                                // the count becomes 2 and the change is refused.
                                fCount++;
                                dev = device;
                            }
                        }
                    }
                }

                if (fCount == 0)
                    throw new ComposableException(UniqueID,
                        string.Format("All found devices do not match configured old IP address {0}".Localize(),
                            DeviceAddress), Name);
                // Two or more matching devices with different MACs are rejected as ambiguous.
                if (fCount > 1)
                    throw new ComposableException(UniqueID,
                        string.Format("Too much devices with old IP address {0}".Localize(), DeviceAddress), Name);
            }

            // If the chosen unit already holds the requested address, nothing is sent to it.
            IPAddress.TryParse(dev.Ip, out var currentAddress);
            IPAddress.TryParse(newIpAddress, out var targetAddress);
            if (currentAddress.Equals(targetAddress)) // no changes
                return;

            // The unit keeps its netmask and gateway; only the IP is replaced, and a refusal
            // raises an exception before the interface address is touched.
            var success = CcuEthAccess.ChangeIP(dev, newIpAddress, dev.Netmask, dev.Gateway);
            if (!success)
            {
                throw new ComposableException(UniqueID, "Changes were not accepted", Name);
            }
            // Update old IP
            DeviceAddress = newIpAddress;
        }

        /// <summary>
        /// Lists the IP of every unit the search returns, in search order.
        /// </summary>
        public override string[] GetAvailableDeviceAdresses()
        {
            return CcuEthAccess.Search().Select(dev => dev.Ip.ToString()).ToArray();
        }

        public override void UpdateAvailability()
        {
            // Passes the interface-held address, which is empty while no Ethernet interface
            // exists.
            IsAvailable = UpdateEthernetAvailability(DeviceAddress);
        }
    }

    [ComposableType(ComposableKind.Device, "Resistance.NAGY.NAGYEthernet2")]
    public class NagyEthernetDevice2 : NagyEthernetDevice
    {
        public NagyEthernetDevice2()
        {
        }

        /// <summary>
        /// Passes true to CreateChildren, unlike the base class, and sets the address-change and
        /// scan flags again after the children are created.
        /// </summary>
        public override void CreateChildComponents()
        {
            CreateChildren(new NagyEthernetHardwareInterface(), true);
            _canChangeDeviceAddress = true;
            _canScanForDeviceAddress = true;
        }
    }
}
