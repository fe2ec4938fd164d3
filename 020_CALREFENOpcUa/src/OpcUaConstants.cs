namespace CALREFEN.Opc.Ua
{
    /// <summary>
    /// Contains default constant settings for Opc UA communication.
    /// </summary>
    internal static class OpcUaConstants
    {
        public const string DefaultNamespace = "http://www.vendor.example/spectral/";

        public const OpcUaProtocol DefaultProtocol = OpcUaProtocol.OpcTcp;

        /// <summary>
        /// Loopback, so by default the client connects to a server on the same machine.
        /// </summary>
        public const string DefaultServer = "127.0.0.1";

        /// <summary>
        /// 4840 is the registered OPC UA TCP port.
        /// </summary>
        public const int DefaultPort = 4840;
    }
}
