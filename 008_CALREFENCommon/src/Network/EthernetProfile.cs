/*
 * Mutable holder for one network adapter's settings, with the addresses kept as strings.
 */
namespace CALREFEN.Common.Network
{
    public class EthernetProfile
    {
        #region Constructor(s)

        /// <summary>
        /// Every string starts empty rather than null and DHCP starts off, so a default-constructed
        /// profile has no null strings.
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

        #endregion

        #region Propertie(s)

        public string IPAddress { get; set; }

        public string Subnet { get; set; }

        public string Gateway { get; set; }

        public string Dns { get; set; }

        public string MACAddress { get; set; }

        public bool DhcpEnabled { get; set; }

        #endregion
    }
}
