/*
 * Hands one received datagram to DataReceived handlers: its bytes, its sender, and the socket it
 * arrived on, which SendTo can reuse for a reply.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Update.UpdateApi
{
    public class DiscoveryRequestReceivedEventArgs : EventArgs
    {
        public DiscoveryRequestReceivedEventArgs(Socket socket, byte[] data, EndPoint endPoint)
        {
            Socket = socket;
            Data = data;
            EndPoint = endPoint;
        }

        public Socket Socket { get; }
        public byte[] Data { get; }
        public EndPoint EndPoint { get; }
    }
}
