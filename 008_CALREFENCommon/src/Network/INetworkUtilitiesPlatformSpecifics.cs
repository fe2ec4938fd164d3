/*
 * Declares the per-platform network operations, each addressed by interface name: switching to
 * DHCP, setting a static address and mask, and reading addresses and settings back.
 */
namespace CALREFEN.Common.Network
{
    public interface INetworkUtilitiesPlatformSpecifics
    {
        void EnableDhcpForNetworkInterface(string ifName);
        void SetIPAddressForNetworkInterface(string ifName, string ipAddress, string subnetMask);
        string[] GetIPAddressesForNetworkInterface(string ifName, bool ip4Only);
        void GetNetworkInterfaceProperties(string ifName, out string[] ipAdresses, out string[] subnets, out string[] gateways, out string[] dnsServers);
    }
}
