/*
 * Provides a tag-mapped IO interface, registered as a hardware link composable, whose OPC UA
 * server endpoint settings are configurable properties: protocol, IP address, port and server
 * name. Its CreateCommunicationService override passes these settings to
 * OpcUaServerTagMappedProcessCommunicationService.GetOrCreateService, together with an application
 * name and a fixed URI.
 */
using CALREFEN.Composables;
using CALREFEN.Opc.UA;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Composables;
using CALREFEN.Toolkit.Interfaces;

namespace CALREFEN.Opc.Ua
{
    [ComposableType(
        ComposableKind.HardwareLink,
        "OpcUaServerTagMappedIOInterface",
        "OpcUaServerTagMappedIOInterface")]
    public class OpcUaServerTagMappedIOInterface : TagMappedIOInterfaceBase
    {
        /// <summary>
        /// The property is hidden and OpcTcp is its only allowed value, so opc.tcp is the only
        /// protocol offered.
        /// </summary>
        [Property("Protocol",
            "Protocol",
            "General",
            "The protocol to be used.",
            OpcUaProtocol.OpcTcp,
            AvailableValues = new object[] { OpcUaProtocol.OpcTcp },
            SortOrder = 1001,
            IsVisible = false)]
        public OpcUaProtocol Protocol { get; set; }

        [Property("IpAddress",
            "IP address",
            "General",
            "The IP address to be used for opening the port.",
            "127.0.0.1",
            SortOrder = 1002)]
        public string IpAddress { get; set; }

        /// <summary>
        /// 4840 is the registered default port for OPC UA over TCP.
        /// </summary>
        [Property("Port",
            "Port number",
            "General",
            "The port to be opened.",
            4840,
            SortOrder = 1003)]
        public int Port { get; set; }

        [Property("Servername",
            "Servername",
            "General",
            "The name of the OPC UA server.",
            "ZENLELIO",
            SortOrder = 1004)]
        public string ServerName { get; set; }

        protected override ITagMappedCommunicationService CreateCommunicationService()
        {
            // The application name comes from the root composable when that composable is an
            // IApplicationController with a named ApplicationInfo. Otherwise the fixed fallback
            // literal is used.
            return OpcUaServerTagMappedProcessCommunicationService.GetOrCreateService(this.Protocol, this.IpAddress,
                this.Port, this.ServerName,
                (this.GetRootComposable() as IApplicationController)?.ApplicationInfo?.Name ?? "ZENLELIO",
                "http://www.zenlelio.com/spectral/");
        }
    }
}
