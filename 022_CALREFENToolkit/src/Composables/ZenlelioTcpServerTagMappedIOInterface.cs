using CALREFEN.Composables;
using CALREFEN.Toolkit.Interfaces;

namespace CALREFEN.Toolkit.Composables
{
    /// <summary>
    /// Configuration for a ZENLELIO-specific TCP-Server Tag-Mapped-IO-Interface
    /// </summary>
    [ComposableType(ComposableKind.TagMappedIOInterface, "ZenlelioTcpServerTagMappedIOInterface", "ZenlelioTcpServerTagMappedIOInterface")]
    public class ZenlelioTcpServerTagMappedIOInterface : TagMappedIOInterfaceBase
    {
        #region Configuration

        /// <summary>
        /// IP-Address of the TCP-Server side, on which the IOInterface should be bound to.
        /// </summary>
        [Property("IPAddress", "IPAddress", "General", "IPAddressDescription", "")]
        public string IPAddress { get; set; }

        /// <summary>
        /// Control port of the TCP-Server.
        /// </summary>
        [Property("ControlPortNumber", "ControlPortNumber", "General", "TCPPortDescription", 3000, 1, 65535)]
        public int ControlPortNumber { get; set; }

        /// <summary>
        /// Status port of the TCP-Server.
        /// </summary>
        [Property("StatusPortNumber", "StatusPortNumber", "General", "TCPPortDescription", 3001, 1, 65535)]
        public int StatusPortNumber { get; set; }

        #endregion

        /// <summary>
        /// The service for the configured bind address and separate control and status ports is
        /// shared by all interfaces on them; the defaults are 3000 and 3001, each limited to 1..65535.
        /// </summary>
        protected override ITagMappedCommunicationService CreateCommunicationService()
        {
            return TcpTagMappedCommunicationService.GetOrCreateService(IPAddress, ControlPortNumber, StatusPortNumber);
        }
    }
}
