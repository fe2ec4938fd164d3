/*
 * Reads and changes adapter IP settings through the WMI Win32_NetworkAdapterConfiguration class.
 * EnableDHCP, GetIPAddresses and GetNetworkInterfaceProperties match the configuration whose
 * Caption equals ifName, and only among IP-enabled entries. SetIPAddressForNetworkInterface
 * instead finds the .NET NetworkInterface by Name and matches its Description against the WMI
 * Description. Enabling DHCP is followed by a DNS call with a null server list. The static setter
 * assigns exactly one address and one mask.
 */
namespace CALREFEN.Win32.PlatformSpecifics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Management;
    using System.Net;
    using System.Net.NetworkInformation;
    using CALREFEN.Common.Extensions;
    using CALREFEN.Common.Logging;
    using CALREFEN.Common.Network;

    [TargetPlatform(TargetPlatform.Windows)]
    public class NetWorkUtilitiesWin32 : INetworkUtilitiesPlatformSpecifics
    {
        /// <summary>
        /// Every matching IP-enabled configuration is changed, not just the first.
        /// </summary>
        public void EnableDHCPForNetworkInterface(String ifName)
        {
            var mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
            foreach (ManagementObject mo in mc.GetInstances())
            {
                if ((bool)mo["IPEnabled"] && mo["Caption"].Equals(ifName))
                {
                    // The DNS parameters are prepared first, but EnableDHCP is invoked before
                    // SetDNSServerSearchOrder receives the null server list.
                    ManagementBaseObject newDNS = mo.GetMethodParameters("SetDNSServerSearchOrder");

                    newDNS["DNSServerSearchOrder"] = null;

                    mo.InvokeMethod("EnableDHCP", null, null);
                    mo.InvokeMethod("SetDNSServerSearchOrder", newDNS, null);
                }
            }
        }

        public void SetIPAddressForNetworkInterface(String ifName, string ipAddress, string subnetMask)
        {
            // When no interface has this Name, the method returns without changing anything.
            var networkInterface = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(x => x.Name.Equals(ifName));
            if (networkInterface == null) return;

            using (var networkAdapterConfigurationClass = new ManagementClass("Win32_NetworkAdapterConfiguration"))
            {
                using (var objMoc = networkAdapterConfigurationClass.GetInstances())
                {
                    foreach (var objMo in objMoc.Cast<ManagementObject>())
                    {
                        string description = objMo["Description"] as string;
                        // Configurations without a Description string are skipped.
                        if (description != null && description.Equals(networkInterface.Description))
                        {
                            using (var newIP = objMo.GetMethodParameters("EnableStatic"))
                            {
                                // EnableStatic takes arrays; one-element arrays assign a single
                                // address and its mask.
                                newIP["IPAddress"] = new[] { ipAddress };
                                newIP["SubnetMask"] = new[] { subnetMask };

                                objMo.InvokeMethod("EnableStatic", newIP, null);
                            }
                        }
                    }
                }
            }
        }

        public string[] GetIPAddressesForNetworkInterface(string ifName, bool ip4Only)
        {
            var result = new List<string>();

            var mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
            // Only the first IP-enabled configuration whose Caption matches is used; when none
            // matches, ipAddrs stays null.
            var ipAddrs = mc.GetInstances()
                .Cast<ManagementObject>()
                .Where(mo => (bool)mo["ipEnabled"])
                .Where(mo => mo["Caption"].Equals(ifName))
                .Select(mo => (string[])mo["IPAddress"])
                .FirstOrDefault();

            if (ipAddrs != null)
            {
                if (ip4Only)
                {
                    // Each address is parsed and only InterNetwork (IPv4) entries are kept, so a
                    // list holding one IPv4 and one IPv6 entry yields only the IPv4 one; an
                    // unparsable string throws FormatException.
                    result.AddRange(ipAddrs.Select(address => new { address, ip4Address = IPAddress.Parse(address) }).Where(a => a.ip4Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).Select(a => a.address));
                }
                else
                {
                    result.AddRange(ipAddrs);
                }
            }

            // When nothing matched, the result is an empty array, not null.
            return result.ToArray();
        }

        /// <summary>
        /// All four outputs stay null when no configuration matches; the break stops after the
        /// first match.
        /// </summary>
        public void GetNetworkInterfaceProperties(String ifName, out string[] ipAdresses, out string[] subnets, out string[] gateways, out string[] dnsServers)
        {
            ipAdresses = null;
            subnets = null;
            gateways = null;
            dnsServers = null;
            var mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
            foreach (ManagementObject mo in mc.GetInstances().Cast<ManagementObject>().Where(mo => (bool)mo["ipEnabled"]).Where(mo => mo["Caption"].Equals(ifName)))
            {
                ipAdresses = (string[])mo["IPAddress"];
                subnets = (string[])mo["IPSubnet"];
                gateways = (string[])mo["DefaultIPGateway"];
                dnsServers = (string[])mo["DNSServerSearchOrder"];
                break;
            }
        }
    }
}
