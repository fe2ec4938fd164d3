namespace CALREFEN.Common.Network
{
	/// <summary>
	/// Defines an interface for accessing platform specific network settings.
	/// </summary>
	public interface INetworkUtilitiesPlatformSpecifics
	{
		/// <summary>
		/// Enables dynamic ip configuration (DHCP) for a network interface.
		/// </summary>
		/// <param name="ifName">Network interface name as seen by the system. (e.g. "eth0" )</param>
		void EnableDHCPForNetworkInterface(string ifName);

		/// <summary>
		/// Sets a static IP configuration for a network interface.
		/// </summary>
		/// <param name="ifName">Network interface name as seen by the system. (e.g. "eth0" )</param>
		/// <param name="ipAddress"></param>
		/// <param name="subnetMask"></param>
		void SetIPAddressForNetworkInterface(string ifName, string ipAddress, string subnetMask);

		/// <summary>
		/// Retrieves all ip addresses for a given network interface.
		/// </summary>
		/// <param name="ifName">Network interface name as seen by the system. (e.g. "eth0" )</param>
		/// <param name="ip4Only"></param>
		/// <returns></returns>
		string[] GetIPAddressesForNetworkInterface(string ifName, bool ip4Only);

		/// <summary>
		/// Retrieves all IP settings for a certain network interface.
		/// </summary>
		/// <param name="ifName">Network interface name as seen by the system. (e.g. "eth0" )</param>
		/// <param name="ipAdresses"></param>
		/// <param name="subnets"></param>
		/// <param name="gateways"></param>
		/// <param name="dnsServers"></param>
		void GetNetworkInterfaceProperties(string ifName, out string[] ipAdresses, out string[] subnets, out string[] gateways, out string[] dnsServers);
	};
}
