using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net.NetworkInformation;

using CALREFEN.Common.Logging;

namespace CALREFEN.Driver.Spectrometer.HardwareScan
{
    /// <summary>
    /// Encapsulates ethernet interface
    /// </summary>
    public class EthInterface
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public EthInterface()
            : this("192.168.1.1", "255.255.255.0", "192.168.1.1", false)
        { }

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="ipAddress">Interface IP address</param>
        /// <param name="subnetMask">Interface Subnet Mask</param>
        /// <param name="gateWay">Interface Available Gateway</param>
        /// <param name="isDhcpEnabled">Value indicating if the interface has enabled dhcp</param>
        public EthInterface(string ipAddress, string subnetMask, string gateWay, bool isDhcpEnabled)
            : this(string.Empty, ipAddress, subnetMask, gateWay, isDhcpEnabled)
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Interface name</param>
        /// <param name="ipAddress">Interface IP address</param>
        /// <param name="subnetMask">Interface Subnet Mask</param>
        /// <param name="gateWay">Interface available gateway</param>
        /// <param name="isDhcpEnabled">Value indicating if the interface has enabled dhcp</param>
        public EthInterface(string name, string ipAddress, string subnetMask, string gateWay, bool isDhcpEnabled)
        {
            this.InterfaceName = name;
            this.InterfaceIPV4Address = ipAddress;
            this.InterfaceSubnetMask = subnetMask;
            this.InterfaceGateway = gateWay;
            this.InterfaceIsDhcpEnabled = isDhcpEnabled;
            this.InterfaceOperationalStatus = OperationalStatus.Unknown;
        }

        /// <summary>
        /// Gets or sets the interface IPv4 Address
        /// </summary>
        public string InterfaceIPV4Address { get; set; }

        /// <summary>
        /// Gets or sets the interface subnet mask
        /// </summary>
        public string InterfaceSubnetMask { get; set; }

        /// <summary>
        /// Gets or sets the interface gateway
        /// </summary>
        public string InterfaceGateway { get; set; }

        /// <summary>
        /// Gets or sets the interface name
        /// </summary>
        public string InterfaceName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if the interface has activated dhcp
        /// </summary>
        public bool InterfaceIsDhcpEnabled { get; set; }

        /// <summary>
        /// Gets or sets the interface status
        /// </summary>
        public OperationalStatus InterfaceOperationalStatus { get; set; }

        /// <summary>
        /// Gets or sets the interface description
        /// </summary>
        public string InterfaceDescription { get; set; }

        /// <summary>
        /// Gets or sets the device SAP number
        /// </summary>
        public string SapNr { get; set; }

        /// <summary>
        /// Gets or sets the device Serial number
        /// </summary>
        public string SerialNr { get; set; }
        
        /// <summary>
        /// Overrides the method <see cref="Object.ToString"/>
        /// </summary>
        /// <returns>Information about the underling interface</returns>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(this.InterfaceName + " - " + this.InterfaceDescription);
            builder.Append(" [ ");
            builder.Append(string.Format(" IP Address: {0}", this.InterfaceIPV4Address));
            builder.Append(string.Format(" / Subnet Mask: {0}", this.InterfaceSubnetMask));
            builder.Append(string.Format(" / Gateway: {0}", this.InterfaceGateway));
            builder.Append(string.Format(" / Status: {0}", this.InterfaceOperationalStatus));
            builder.Append(string.Format(" / DHCP: {0}", this.InterfaceIsDhcpEnabled));
            if (!string.IsNullOrEmpty(this.SapNr))
            {
                builder.Append(string.Format(" / SAPNR: {0}", this.SapNr));
            };

            if (!string.IsNullOrEmpty(this.SerialNr))
            {
                builder.Append(string.Format(" / SERIALNR: {0}", this.SerialNr));
            };
            builder.Append(" ]");
            return builder.ToString();
        }

        /// <summary>
        /// Queries all available ethernet interfaces
        /// </summary>
        /// <returns>queried interfaces</returns>
        public static IList<EthInterface> QueryIPInterfaces()
        {
            // Never throws; on any error it logs a warning and returns an empty list.
            try
            {
                return GetIfs();
            }
            catch (NetworkInformationException w32Err)
            {
                Logger.Warning("QueryIPInterfaces", "Win32Error: " + w32Err.ErrorCode + " -> " + w32Err);
            }
            catch (Exception err)
            {
                Logger.Warning("QueryIPInterfaces", err.ToString());
            }
            return new List<EthInterface>();
        }

        /// <summary>
        /// Gets all available ethernet interfaces
        /// </summary>
        /// <returns>all available ethernet interfaces</returns>
        private static IList<EthInterface> GetIfs()
        {
            IList<EthInterface> addresseList = new List<EthInterface>();
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            int count;
            foreach (NetworkInterface ni in networkInterfaces)
            {
                // Only Ethernet adapters with IPv4 properties are included; wireless and loopback
                // adapters are skipped.
                if ((ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    && (ni.GetIPProperties() != null) && (ni.GetIPProperties().GetIPv4Properties() != null))
                {
                    count = 0;
                    foreach (UnicastIPAddressInformation ipaddress in ni.GetIPProperties().UnicastAddresses)
                    {
                        if (ipaddress.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            // One entry is created per IPv4 address, so an adapter with two
                            // addresses yields names ending in " (#1)" and " (#2)".
                            EthInterface iface = GetBasicIPInterfaceData(ni);
                            iface.InterfaceName += " (#" + (count + 1) + ")";
                            iface.InterfaceIPV4Address = ipaddress.Address.ToString();

                            // A missing mask becomes an empty string rather than null.
                            if (ipaddress.IPv4Mask == null)
                            {
                                iface.InterfaceSubnetMask = string.Empty;
                            }
                            else
                            {
                                iface.InterfaceSubnetMask = ipaddress.IPv4Mask.ToString();
                            }
                            if ((ni.GetIPProperties().GatewayAddresses != null) && (0 < ni.GetIPProperties().GatewayAddresses.Count))
                            {
                                iface.InterfaceGateway = ni.GetIPProperties().GatewayAddresses[0].Address.ToString();
                            }
                            addresseList.Add(iface);
                            count++;
                        }
                    }
                }
            }
            return addresseList;
        }

        /// <summary>
        /// Gets basic Ethernet interface Data
        /// </summary>
        /// <param name="adapter">interface to be analyzed</param>
        /// <returns>Basic Ethernet interface Data</returns>
        private static EthInterface GetBasicIPInterfaceData(NetworkInterface adapter)
        {
            EthInterface iface = new EthInterface();
            iface.InterfaceName = adapter.Name;
            iface.InterfaceDescription = adapter.Description;
            iface.InterfaceOperationalStatus = adapter.OperationalStatus;
            if ((adapter.GetIPProperties() != null) && (adapter.GetIPProperties().GetIPv4Properties() != null))
            {
                iface.InterfaceIsDhcpEnabled = adapter.GetIPProperties().GetIPv4Properties().IsDhcpEnabled;
            }
            return iface;
        }
    }
}
