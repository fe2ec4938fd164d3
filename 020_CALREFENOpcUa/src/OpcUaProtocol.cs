namespace CALREFEN.Opc.Ua
{
    /// <summary>
    /// Specifies the possible protocols to connect with OPC UA server.
    /// </summary>
    public enum OpcUaProtocol
    {
        /// <summary>
        /// The http protocol.
        /// </summary>
        Http = 1,

        /// <summary>
        /// The https protocol.
        /// </summary>
        Https = 2,

        /// <summary>
        /// The OPC protocol over a TCP connection.
        /// </summary>
        OpcTcp,

        /// <summary>
        /// The .NET protocol over a TCP connection.
        /// </summary>
        NetTcp,

        /// <summary>
        /// The .NET protocol over a named pipe.
        /// </summary>
        NetPipe
    }
}
