using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace CALREFEN.Common.Network
{
    /// <summary>
    /// Contains static methods related to network
    /// </summary>
    public class NetworkUtilities
    {
        /// <summary>
        /// Holds an instance of the platform specific implementation
        /// </summary>
        private static readonly System.Lazy<INetworkUtilitiesPlatformSpecifics> PlatformSpecifics = new System.Lazy<INetworkUtilitiesPlatformSpecifics>(CALREFEN.Framework.Create<INetworkUtilitiesPlatformSpecifics>);

        /// <summary>
        /// Enables dynamic host configuration protocol for specific network interface
        /// </summary>
        /// <param name="ifName">interface name as defined in operating system</param>
        public static void EnableDhcpForNetworkInterface(string ifName)
        {
            // Delegates to the platform implementation, which is created lazily on first use of
            // any member of this class.
            PlatformSpecifics.Value.EnableDhcpForNetworkInterface(ifName);
        }

        /// <summary>
        /// Sets an IP Address for specific network interface
        /// </summary>
        /// <param name="ifName">interface name as defined in operating system</param>
        public static void SetIPAddressForNetworkInterface(string ifName, string ipAddress, string subnetMask)
        {
            PlatformSpecifics.Value.SetIPAddressForNetworkInterface(ifName, ipAddress, subnetMask);
        }

        /// <summary>
        /// Gets the IP Addresses for a specific network interface
        /// </summary>
        /// <param name="ifName">interface name as defined in operating system</param>
        /// <param name="ip4Only">Toggles whether or not only ip4 addresses should be returned</param>
        /// <returns>Array of found addresses, might be empty</returns>
        public static string[] GetIPAddressesForNetworkInterface(string ifName, bool ip4Only)
        {
            return PlatformSpecifics.Value.GetIPAddressesForNetworkInterface(ifName, ip4Only);
        }

        /// <summary>
        /// Gets the network properties (ipadresses, subnets, dns servers, ...)
        /// </summary>
        /// <param name="ifName">interface name as defined in operating system</param>
        /// <param name="ipAdresses">All found IP Addresses</param>
        /// <param name="subnets">All found subnets</param>
        /// <param name="gateways">All found gateways</param>
        /// <param name="dnsServers">All found dnsServers</param>
        public static void GetNetworkInterfaceProperties(string ifName, out string[] ipAdresses, out string[] subnets, out string[] gateways, out string[] dnsServers)
        {
            PlatformSpecifics.Value.GetNetworkInterfaceProperties(ifName, out ipAdresses, out subnets, out gateways, out dnsServers);
        }

        /// <summary>
        /// Gets the Ethernet Profile
        /// </summary>
        public static EthernetProfile GetEthernetProfile(string ifName)
        {
            // Matches the interface name exactly and case-sensitively; an unknown name yields null
            // rather than an exception.
            NetworkInterface networkInterface = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(x => x.Name == ifName);
            if (networkInterface is null) return null;
            EthernetProfile ethernetProfile = new EthernetProfile();
            IPInterfaceProperties networkInterfaceProperties = networkInterface.GetIPProperties();
            ethernetProfile.MACAddress = networkInterface.GetPhysicalAddress().ToString();
            // Reads DHCP state from the IPv4 properties only, so the profile describes the IPv4
            // configuration.
            ethernetProfile.DhcpEnabled = networkInterfaceProperties.GetIPv4Properties().IsDhcpEnabled;
            // Only the first IPv4 unicast address is used; IPv6 addresses are skipped, and with no
            // IPv4 address the IP and subnet stay unset.
            UnicastIPAddressInformation unicastIpInfo = networkInterfaceProperties.UnicastAddresses.FirstOrDefault(x => x.Address.AddressFamily == AddressFamily.InterNetwork);
            if (unicastIpInfo is not null)
            {
                ethernetProfile.IPAddress = unicastIpInfo.Address.ToString();
                ethernetProfile.Subnet = unicastIpInfo.IPv4Mask.ToString();
            }
            // Only the first IPv4 gateway is taken; with none the gateway stays unset.
            GatewayIPAddressInformation gateway = networkInterfaceProperties.GatewayAddresses.FirstOrDefault(x => x.Address.AddressFamily == AddressFamily.InterNetwork);
            if (gateway is not null)
            {
                ethernetProfile.Gateway = gateway.Address.ToString();
            }

            return ethernetProfile;
        }
    }
}
