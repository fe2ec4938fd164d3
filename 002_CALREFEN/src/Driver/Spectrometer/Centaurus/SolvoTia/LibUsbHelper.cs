using System;
using System.Collections.Generic;
using System.Linq;
using LibUsbDotNet;
using LibUsbDotNet.Main;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia
{
    /// <summary>
    /// Class LibUsbHelper.
    /// </summary>
    public static class LibUsbHelper
    {
        private static readonly int _pid = 16384;
        private static readonly int _vid = 1880;

        /// <summary>
        /// Fill list with usb devices (name/identifier)
        /// </summary>
        /// <returns>Dictionary&lt;UsbDevice, System.String&gt;.</returns>
        /// <exception cref="System.Exception">Found not accessable spectrometer(s)</exception>
        public static Dictionary<UsbDevice, string> GetDeviceList()
        {
            var devices = new Dictionary<UsbDevice, string>();
            // Only devices with this vendor and product ID are listed.
            foreach (var device in UsbDevice.AllLibUsbDevices.Where(x => x.Pid == _pid && x.Vid == _vid).Select(x => x.Device))
            {
                if (device == null)
                {
                    // A matching entry that cannot be opened aborts the whole scan, instead of
                    // being skipped.
                    throw new Exception("Found not accessable spectrometer(s)");
                }
                // This throws ArgumentException if the same device object appears twice.
                devices.Add(device, device.Info.ProductString);
            }
            return devices;
        }

        /// <summary>
        /// Scans the usb addresses.
        /// </summary>
        /// <returns>List&lt;System.String&gt;.</returns>
        public static List<string> ScanUsbAddresses()
        {
            var devices = GetDeviceList();
            var names = devices.Values.ToList();
            foreach (var device in devices.Keys)
            {
                device.Close();
            }
            return names;
        }

        /// <summary>
        /// Finds the device.
        /// </summary>
        /// <param name="usbAddress">The usb address.</param>
        /// <returns>UsbDevice.</returns>
        public static UsbDevice FindDevice(string usbAddress)
        {
            var devices = GetDeviceList();
            if (devices == null || devices.Count == 0)
            {
                return null;
            }
            // With no name given, the first spectrometer found is used. Names are compared
            // exactly, case included. With no match, Key is null, so Open returns false.
            var found = string.IsNullOrWhiteSpace(usbAddress)
                            ? devices.Keys.FirstOrDefault()
                            : devices.FirstOrDefault(x => string.Compare(x.Value, usbAddress, StringComparison.InvariantCulture) == 0).Key;
            // The other devices the scan opened are closed again.
            foreach (var device in devices.Keys.Where(x => x != found))
            {
                device.Close();
            }
            return found;
        }
    }
}
