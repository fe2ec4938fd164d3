namespace CALREFEN.Platform.Windows.Network
{
    using System;
    using System.Net;
    using System.Net.Sockets;

    /// <summary>
    /// Event args to receive discovery requests.
    /// </summary>
    public class DiscoveryRequestReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Creates a new instance of the <see cref="DiscoveryRequestReceivedEventArgs"/> class.
        /// </summary>
        /// <param name="socket">Receiving socket from.</param>
        /// <param name="data">Received data.</param>
        /// <param name="endPoint">The source endpoint from.</param>
        public DiscoveryRequestReceivedEventArgs(Socket socket, byte[] data, EndPoint endPoint)
        {
            // Socket is the one that received the datagram. Passing it to SendTo answers from the
            // same interface and port. Data is a fresh copy per datagram.
            this.Socket = socket;
            this.Data = data;
            this.EndPoint = endPoint;
        }

        /// <summary>
        /// Gets the sending socket.
        /// </summary>
        public Socket Socket { get; }

        /// <summary>
        /// Gets the received data.
        /// </summary>
        public byte[] Data { get; }

        /// <summary>
        /// Gets the source <see cref="EndPoint"/> of the data.
        /// </summary>
        public EndPoint EndPoint { get; }
    }
}
