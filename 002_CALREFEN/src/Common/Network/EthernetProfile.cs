/*
 * Plain holder for one Ethernet interface's addressing: IP address, subnet, gateway, DNS and MAC
 * as strings, plus whether DHCP is on.
 */
namespace CALREFEN.Common.Network
{
    public class EthernetProfile
    {
        #region Constructor

        /// <summary>
        /// Every string starts empty rather than null, and DHCP starts off.
        /// </summary>
        public EthernetProfile()
        {
            Dns = string.Empty;
            Gateway = string.Empty;
            Subnet = string.Empty;
            IPAddress = string.Empty;
            MACAddress = string.Empty;
            DhcpEnabled = false;
        }

        #endregion Constructor

        #region Public Properties

        public string IPAddress { get; set; }

        public string Subnet { get; set; }

        public string Gateway { get; set; }

        public string Dns { get; set; }

        public string MACAddress { get; set; }

        public bool DhcpEnabled { get; set; }

        #endregion Public Properties
    }
}
