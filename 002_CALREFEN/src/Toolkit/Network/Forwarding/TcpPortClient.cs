using System;
using System.Net;
using System.Net.Sockets;

namespace CALREFEN.Toolkit.Network.Forwarding
{
    /// <summary>
    /// TCP client for use with port forwarding.
    /// </summary>
    public class TcpPortClient : IPortClient
    {
        private readonly IPEndPoint _endPoint;
        private TcpClient _client;

        /// <summary>
        /// Constructs a TCP client that uses the specified endpoint to connect to remote.
        /// </summary>
        /// <param name="endPoint">The endpoint.</param>
        public TcpPortClient(IPEndPoint endPoint)
        {
            _endPoint = endPoint;
        }

        /// <summary>
        /// Constructs a TCP client based on an existing connected client.
        /// </summary>
        public TcpPortClient(TcpClient client)
        {
            // Wraps a client that is already connected. No endpoint is kept for this case.
            _client = client;
        }

        /// <see cref="IPortClient.Available"/>
        public bool Available => _client != null && _client.Available > 0;

        /// <see cref="IPortClient.Send(byte[])"/>
        public void Send(byte[] data)
        {
            _client.Client.Send(data);
        }

        /// <see cref="IPortClient.Receive"/>
        public byte[] Receive()
        {
            // Each call returns what one socket read delivers, at most 32767 bytes. Larger data
            // arrives over several calls. A zero-length result means the peer closed the
            // connection.
            var buffer = new byte[32767];
            var totalBytesReceived = _client.Client.Receive(buffer);
            var buzz = new byte[totalBytesReceived];
            Array.Copy(buffer, 0, buzz, 0, totalBytesReceived);
            return buzz;
        }

        /// <see cref="IPortClient.Open"/>
        public void Open()
        {
            _client = new TcpClient();
            _client.Connect(_endPoint);
        }

        /// <see cref="IPortClient.Close"/>
        public void Close()
        {
            // Once cleared, Available reports false, and Send and Receive need Open first.
            _client.Close();
            _client = null;
        }
    }
}
