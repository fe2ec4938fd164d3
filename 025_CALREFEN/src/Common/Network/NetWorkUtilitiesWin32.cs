/*
 * Reads and changes the IP settings of a named Windows network adapter. It goes through the
 * Win32_NetworkAdapterConfiguration WMI class, whose instances are matched by Caption, or by
 * Description when the adapter is looked up by interface name. Reads only consider adapters with
 * IP enabled. When no adapter matches, the setters do nothing and the getters return empty or null
 * results.
 */
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using CALREFEN.Common;

namespace CALREFEN.Common.Network
{
	[TargetPlatform(TargetPlatform.Windows)]
	public class NetWorkUtilitiesWin32 : INetworkUtilitiesPlatformSpecifics
	{
		public void EnableDhcpForNetworkInterface(string ifName)
		{
			ManagementClass mgmtClass = new ManagementClass("Win32_NetworkAdapterConfiguration");
			ManagementObjectCollection instances = mgmtClass.GetInstances();
			foreach (ManagementObject mo in instances)
			{
				// The exact Caption match means every IP-enabled adapter with that caption is
				// switched to DHCP.
				if ((bool)mo["IPEnabled"] == true)
				{
					if (mo["Caption"].Equals(ifName))
					{
						ManagementBaseObject newDNS = mo.GetMethodParameters("SetDNSServerSearchOrder");
						// The parameter object is filled with a null DNS search order and is sent
						// only after EnableDHCP has run.
						newDNS["DNSServerSearchOrder"] = null;
						ManagementBaseObject enableDHCP = mo.InvokeMethod("EnableDHCP", null, null);
						ManagementBaseObject setDNS = mo.InvokeMethod("SetDNSServerSearchOrder", newDNS, null);
					}
				}
			}
		}

		public void SetIPAddressForNetworkInterface(string ifName, string ipAddress, string subnetMask)
		{
			// NetworkInterface.Name is not a WMI property, so the interface's Description links it
			// to the matching WMI instance; an unknown name returns without changes.
			NetworkInterface nic = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(x => x.Name.Equals(ifName));
			if (nic == null)
				return;
			using (ManagementClass mcMgt = new ManagementClass("Win32_NetworkAdapterConfiguration"))
			using (ManagementObjectCollection mocCollection = mcMgt.GetInstances())
			{
				foreach (ManagementObject mo in mocCollection.Cast<ManagementObject>())
				{
					string nicDesc = mo["Description"] as string;
					if (nicDesc != null && nicDesc.Equals(nic.Description))
					{
						using (ManagementBaseObject mboAddress = mo.GetMethodParameters("EnableStatic"))
						{
							// WMI's EnableStatic takes arrays, so exactly one address and mask are
							// set and any other static addresses are replaced.
							mboAddress["IPAddress"] = new[] { ipAddress };
							mboAddress["SubnetMask"] = new[] { subnetMask };
							mo.InvokeMethod("EnableStatic", mboAddress, null);
						}
					}
				}
			}
		}

		public string[] GetIPAddressesForNetworkInterface(string ifName, bool ip4Only)
		{
			List<string> addresses = new List<string>();
			ManagementClass mgmt = new ManagementClass("Win32_NetworkAdapterConfiguration");

			// Only the first IP-enabled adapter whose Caption equals ifName supplies addresses;
			// null means no match, which yields an empty array.
			var adapterAddresses = mgmt.GetInstances()
				.Cast<ManagementObject>()
				.Where(mo => (bool) mo["ipEnabled"])
				.Where(mo => mo["Caption"].Equals(ifName))
				.Select(mo => (string[]) mo["IPAddress"])
				.FirstOrDefault();

			if (adapterAddresses != null)
			{
				if (ip4Only)
				{
					addresses.AddRange(
						from address in adapterAddresses
							select new
							{
								address, ip4Address = System.Net.IPAddress.Parse(address)
							}
						into a where a.ip4Address.AddressFamily == AddressFamily.InterNetwork
						select a.address);
				}
				else
				{
					addresses.AddRange(adapterAddresses);
				}
			}

			return addresses.ToArray();
		}

		public void GetNetworkInterfaceProperties(string ifName, out string[] ipAdresses, out string[] subnets, out string[] gateways, out string[] dnsServers)
		{
			ipAdresses = null;
			subnets = null;
			gateways = null;
			dnsServers = null;

			ManagementClass mgmt = new ManagementClass("Win32_NetworkAdapterConfiguration");
			// Only the first matching adapter is read; with no match, all four outputs stay null.
			foreach (var mo in mgmt.GetInstances().Cast<ManagementObject>().Where(mo => (bool)mo["ipEnabled"]).Where(mo => mo["Caption"].Equals(ifName)))
			{
				ipAdresses = (string[]) mo["IPAddress"];
				subnets = (string[]) mo["IPSubnet"];
				gateways = (string[]) mo["DefaultIPGateway"];
				dnsServers = (string[]) mo["DNSServerSearchOrder"];
				break;
			}
		}
	}
}
