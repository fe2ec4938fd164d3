/*
 * Finds attached spectrometers and returns them as IDevice objects. Centaurus-based devices are
 * found by asking CenServer for connection strings over USB, LibUsb, Ethernet and RS232. Each
 * connection string is then opened to build a device, either from a module's stored profile or
 * through a factory fed with the SAP numbers read from it. That device may get its connection
 * interface replaced to match the type it was found on. MCS600 devices are found by an Ethernet
 * hardware scan and built by a type loaded through reflection. The class keeps no state: failures
 * on one connection or in the MCS600 scan are caught and give fewer devices rather than an error.
 */
using CALREFEN.Composables;
using CALREFEN.Driver.Spectrometer;
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Driver.Spectrometer.Centaurus;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement;
using CALREFEN.Driver.Spectrometer.Centaurus.Devices;
using CALREFEN.Driver.Spectrometer.Centaurus.Interfaces;
using CALREFEN.Driver.Spectrometer.Centaurus.UpdateService;
using CALREFEN.Driver.Spectrometer.HardwareScan;
using CALREFEN.Extensions;

namespace CALREFEN.Driver.DeviceHandling
{
    public static class DeviceScanner
    {
        /// <summary>
        /// Turns every DeviceClass enum value into the filter, so this behaves as Scan(filter) with
        /// all classes.
        /// </summary>
        public static List<IDevice> Scan()
        {
            var enumValues = Enum.GetValues(typeof (DeviceClass));
            var lst = new List<DeviceClass>();
            foreach (var en in enumValues)
            {
                lst.Add((DeviceClass)en);
            }
            return Scan(lst.ToArray());
        }

        /// <summary>
        /// The filter chooses which scans run: CentaurusBased starts the Centaurus scan,
        /// Mcs600Based the MCS600 scan, and any other class adds nothing, so an empty filter gives
        /// an empty list.
        /// </summary>
        public static List<IDevice> Scan(DeviceClass[] filter)
        {
            // The filter must not be null; only devices whose class is in the filter are
            // returned.
            if (filter == null)
                throw new ArgumentNullException("filter".Localize());

            var deviceList = new List<IDevice>();

            // Centaurus results come first in the list; MCS600 results are appended after them.
            var scannedDevices = filter.Contains(DeviceClass.CentaurusBased) ? ScanForCentaurusDevices() : new List<IDevice>();
            if (filter.Contains(DeviceClass.Mcs600Based))
                scannedDevices.AddRange(ScanForMcs6xxDevices());

            if (scannedDevices?.Count > 0)
            {
                // Each device is cast to IComposable and detached from all its parent components
                // before being returned; the hard cast throws InvalidCastException for a device
                // that is not IComposable.
                foreach (var device in scannedDevices)
                {
                    ((IComposable)device)?.ParentComponents.Clear();
                }

                deviceList.AddRange(scannedDevices);
            }

            return deviceList;
        }

        /// <summary>
        /// Gets a <see cref="IDevice"/>. This method takes some time if the connection string is 
        /// incorrect or it receives a timeout.
        /// </summary>
        /// <param name="connectionType"><see cref="DeviceConnectionType"/> of the device that should be read.</param>
        /// <param name="connectionString">The connection string to use for device access.</param>
        /// <param name="useAvailableConfigFromDevice">Specifies whether to load available configuration from
        /// device if a new device is to be created.</param>
        /// <returns>A <see cref="IDevice"/> if the connection was succesfull. <c>null</c> otherwise.</returns>
        public static IDevice GetCentaurusDevice(
            DeviceConnectionType connectionType,
            string connectionString, bool useAvailableConfigFromDevice)
        {
            // Declared outside the try, so a device assigned before a later exception is still
            // returned while the catch swallows that exception.
            IDevice device = null;
            try
            {
                // SAP numbers of every address read so far; they are used only when no stored
                // profile produced a device.
                var sapNumbers = new List<string>();
                // CenServer
                using (var cenServer = new CenServer(connectionType, connectionString, true, 0))
                {
                    // List of available devices
                    var getCanAddr = new GetCanAddressesCmd();
                    getCanAddr.DestAddr = 255;
                    // If the address query fails, no address is read and the factory gets an empty
                    // SAP list.
                    if (cenServer.ExecuteCmd(getCanAddr))
                    {
                        // Extract the SAP numbers.
                        Array.Sort(getCanAddr.Addresses);
                        // Addresses are sorted ascending, so with profile loading on, the lowest
                        // module address that yields a device wins.
                        foreach (var addr in getCanAddr.Addresses)
                        {
                            var sapNo = cenServer.ReadSapNo(addr);
                            if (!string.IsNullOrEmpty(sapNo))
                            {
                                sapNumbers.Add(sapNo);
                            }

                            // A module address builds the device from its stored profile; the
                            // licence flag returned through isLicensed is not used here.
                            if (useAvailableConfigFromDevice && DescriptorStore.IsModule(addr))
                            {
                                var isLicensed = false;
                                device = cenServer.GetDeviceProfile(addr).
                                    GetDeviceFromDeviceProfile(null, out isLicensed);

                                if (device != null)
                                {
                                    ((IConnection)device).DeviceAddress = connectionString;
                                    // Breaking ends the loop, so higher addresses are not read for
                                    // SAP numbers; the factory is then skipped because device is
                                    // set.
                                    break;
                                }
                            }
                        }
                    }
                    if (device == null)
                    {
                        device = CentaurusDeviceFactory.CreateCentaurusDevice(sapNumbers, connectionType, connectionString);
                    }
                    // Runs while the CenServer is still open; leaving the using block disposes it
                    // on every path, including when this step throws.
                    EnsureDetectedCentaurusInterface(connectionType, device);
                }
            }
            catch (Exception)
            {
                // device cannot be retrieved
            }

            // Null if the server could not be opened or the factory threw before a device was
            // assigned.
            return device;
        }

        #region private helper methods

        /// <summary>
        /// Scans for centaurus devices and adds the detected devices to the given list.
        /// </summary>
        /// <param name="scannedDevices">The list where the detected devices shall be added.</param>
        /// <param name="connectionType">The type of scan service to use.</param>
        private static void ScanForCentaurusDevices(List<IDevice> scannedDevices, DeviceConnectionType connectionType)
        {
            List<string> connectionStrings;

            try
            {
                // A COMException here is logged as a warning and ends only this connection type;
                // any other exception reaches the caller.
                connectionStrings = CenServer.ScanConnections(connectionType);
                if (connectionStrings == null || connectionStrings.Count == 0)
                {
                    return;
                }
            }
            catch (System.Runtime.InteropServices.COMException comException)
            {
                Common.Logging.Logger.Warning(comException);
                return;
            }
            
            foreach (var connectionString in connectionStrings)
            {
                // Each connection string gets its own attempt with profile loading on; null
                // results are dropped, so one unreachable device does not stop the rest.
                var device = GetCentaurusDevice(connectionType, connectionString, true);
                if (device != null)
                {
                    scannedDevices.Add(device);
                }
            }
        }

        /// <summary>
        /// Replaces the device's connection interface when the type it was found on differs from
        /// the interface it was built with, e.g. a device found over Tcp but built with a USB
        /// interface gets a CenSpectrometerInterfaceEthernet.
        /// </summary>
        private static void EnsureDetectedCentaurusInterface(DeviceConnectionType connectionType, IDevice device)
        {
            var scDevice = device as SpectrometerDeviceBase;
            if (scDevice == null)
            {
                return;
            }
            // Only Centaurus, Corona process and Corona extreme profiled devices take part; any
            // other device keeps its interface.
            if (!(scDevice is CentaurusDeviceBase) &&
                !(scDevice is CoronaProcessDevice) &&
                !(scDevice is CoronaExtremeProfiledDeviceBase))
            {
                return;
            }
            var deviceInterface = scDevice.GetSupportedConnectionComposable(null);
            // No interface, or one already of the detected type, needs no swap.
            if (deviceInterface == null || connectionType == deviceInterface.ConnectionType)
            {
                return;
            }
            // Captured before the swap and written back through the device at the end, so the old
            // interface's address carries over.
            var deviceAddress = deviceInterface.DeviceAddress;
            IComposable newInterface = null;
            if (connectionType == DeviceConnectionType.Tcp)
            {
                newInterface = new CenSpectrometerInterfaceEthernet();
            }
            else if (connectionType == DeviceConnectionType.LibUsb)
            {
                newInterface = new CenSpectrometerInterfaceLibUsb();
            }
            else if (connectionType == DeviceConnectionType.Usb)
            {
                newInterface = new CenSpectrometerInterfaceUsb();
            }
            else if (connectionType == DeviceConnectionType.RS232 ||
                     connectionType == DeviceConnectionType.SolvoTiaRS232)
            {
                newInterface = new LcsSpectrometerInterfaceRs232();
            }
            // Connection types with no mapping above leave the device unchanged.
            if (newInterface == null)
            {
                return;
            }
            var oldInterface = deviceInterface as IComposable;
            if (oldInterface == null)
            {
                return;
            }
            // ToList copies the parents first, so the loop is unaffected if ReplaceLink changes
            // the old interface's parent list.
            foreach (var parentDevice in oldInterface.ParentComponents.Values.ToList())
            {
                parentDevice.ReplaceLink(oldInterface, newInterface);
            }
            scDevice.DeviceAddress = deviceAddress;
        }

        /// <summary>
        /// Scans for the supported Centaurus devices on all connection types.
        /// </summary>
        /// <returns>The devices found.</returns>
        private static List<IDevice> ScanForCentaurusDevices()
        {
            // All four connection types add to one shared list in this order; SolvoTiaRS232 is not
            // scanned here even though the interface swap handles it.
            var scannedDevices = new List<IDevice>();

            // USB
            ScanForCentaurusDevices(scannedDevices, DeviceConnectionType.Usb);

            // Libusb
            ScanForCentaurusDevices(scannedDevices, DeviceConnectionType.LibUsb);

            // Ethernet
            ScanForCentaurusDevices(scannedDevices, DeviceConnectionType.Tcp);

            // RS232
            ScanForCentaurusDevices(scannedDevices, DeviceConnectionType.RS232);
            
            return scannedDevices;
        }
        
        private static List<IDevice> ScanForMcs6xxDevices()
        {
            try
            {
                return ScanForMcs6xxDevicesInternal();
            }
            catch (Exception)
            {
                // Any exception from the MCS600 scan, including a missing factory type, ends in an
                // empty list.
                return new List<IDevice>();
            }
        }

        private static List<IDevice> ScanForMcs6xxDevicesInternal()
        {
            var foundDevices = new List<IDevice>();

            // Only assemblies already loaded in the current AppDomain are searched; if no name
            // contains the MCS600 driver name, no scan runs.
            var foundAssembly =
                AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => x.GetName().Name.Contains("CALREFEN.Driver.MCS600"));

            if (foundAssembly != null)
            {
                //
                // Scan for ethernet connections...
                //

                var detectedDevices = HardwareAutoScan.ScanInterfaces(CALREFEN.Driver.Spectrometer.SpectrometerDeviceBase.HardwareUidPatternMcs600, true);

                if (detectedDevices != null && detectedDevices.Count > 0)
                {
                    // Only the IP addresses of the detected devices are used to build devices.
                    var ipAddresses = detectedDevices.Select(dev => dev.DeviceIPAddress).ToList();

                    // The instance serves only as a factory; a missing type makes CreateInstance
                    // throw, and an instance that is not an ISpectrometerDevice builds nothing.
                    var deviceFactory = Activator.CreateInstance(foundAssembly.GetType("CALREFEN.Driver.MCS600.Devices.CoronaPlus45Device")) as ISpectrometerDevice;
                    if (deviceFactory != null)
                    {
                        // building mcs600 ethernet devices ...
                        foreach (var ip in ipAddresses.ToList())
                        {
                            // Each IP gets a Tcp device; results that are null or not an IDevice
                            // are skipped.
                            var device = deviceFactory.CreateDevice(DeviceConnectionType.Tcp, ip, true) as IDevice;
                            if (device != null)
                            {
                                foundDevices.Add(device);
                            }
                        }
                    }
                }
            }

            return foundDevices;
        }
        #endregion        
    }
}
