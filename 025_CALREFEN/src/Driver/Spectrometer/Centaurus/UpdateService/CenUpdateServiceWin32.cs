/*
 * Finds the COM port names of USB devices with a given vendor and product ID. It walks the Enum
 * tree of the local machine registry three levels deep and reads PortName from each instance's
 * Device Parameters key. Only ports also listed under HARDWARE\DEVICEMAP\SERIALCOMM are kept. A
 * missing key at any level skips that branch instead of failing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using CALREFEN.Common;

namespace CALREFEN.Driver.Spectrometer.Centaurus.UpdateService
{
#pragma warning disable CS0618 // Type or member is obsolete
    [TargetPlatform(TargetPlatform.Windows)]
#pragma warning restore CS0618 // Type or member is obsolete
    public class CenUpdateServiceWin32 : IComportHelper
    {
        public string[] GetCOMPortNames(string VID, string PID)
        {
            // VID and PID are inserted into the pattern as given; the match is a case-insensitive
            // prefix and '.' accepts any separator, so "0403" and "6001" match the key
            // "VID_0403&PID_6001".
            Regex rxDeviceName = new Regex($"^VID_{VID}.PID_{PID}", RegexOptions.IgnoreCase);

            List<string> comPorts = new List<string>();
            RegistryKey rkEnumUsb = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum");
            if (rkEnumUsb is null)
            {
                return new string[0];
            }

            var availableComports = GetAvailableCOMPortNames();
            foreach (string subkeyname in rkEnumUsb.GetSubKeyNames())
            {
                RegistryKey devicekey = rkEnumUsb.OpenSubKey(subkeyname);
                if (devicekey is null)
                {
                    continue;
                }

                // Device keys sit under each enumerator key, and instance keys under each device
                // key.
                foreach (string device in devicekey.GetSubKeyNames())
                {
                    if (!rxDeviceName.Match(device).Success)
                    {
                        continue;
                    }

                    RegistryKey deviceInstanceKey = devicekey.OpenSubKey(device);
                    if (deviceInstanceKey is null)
                    {
                        continue;
                    }

                    foreach (string deviceInstance in deviceInstanceKey.GetSubKeyNames())
                    {
                        RegistryKey deviceParamPath = deviceInstanceKey.OpenSubKey(deviceInstance);
                        if (deviceParamPath == null)
                        {
                            continue;
                        }

                        if (!deviceParamPath.GetSubKeyNames().Contains("Device Parameters"))
                        {
                            continue;
                        }

                        RegistryKey deviceParameters = deviceParamPath.OpenSubKey("Device Parameters");
                        if (deviceParameters == null)
                        {
                            continue;
                        }

                        var comPort = deviceParameters.GetValue("PortName") as string;
                        // A missing or non-string PortName gives null, which never matches because
                        // GetAvailableCOMPortNames skips null values; ports are not de-duplicated
                        // across instances.
                        if (availableComports.Contains(comPort))
                        {
                            comPorts.Add(comPort);
                        }
                    }
                }
            }

            return comPorts.ToArray();
        }

        /// <summary>
        /// Returns the string values under SERIALCOMM, the serial ports registered there, or an
        /// empty array if the key is absent; non-string values are skipped.
        /// </summary>
        public string[] GetAvailableCOMPortNames()
        {
            RegistryKey rkCOMMap = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM");
            if (rkCOMMap is null)
            {
                return new string[0];
            }

            var comPorts = new List<string>();
            foreach (var valueName in rkCOMMap.GetValueNames())
            {
                var comPort = rkCOMMap.GetValue(valueName) as string;
                if (comPort is null)
                {
                    continue;
                }
                comPorts.Add(comPort);
            }

            return comPorts.ToArray();
        }
    }
}
