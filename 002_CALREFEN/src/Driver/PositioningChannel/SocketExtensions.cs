using System;
using System.Net;
using System.Net.Sockets;

namespace CALREFEN.Driver.PositioningChannel
{
    /// <summary>
    /// Socket helpers of the positioning controllers.
    /// </summary>
    public static class SocketExtensions
    {
        /// <summary>
        /// Connects the socket to the end point, waiting at most timeoutMs. On timeout the socket is
        /// closed and a TimeoutException is thrown; a refused connection throws its SocketException.
        /// </summary>
        public static void ConnectWithTimeout(this Socket socket, EndPoint remoteEndPoint, int timeoutMs)
        {
            var result = socket.BeginConnect(remoteEndPoint, null, null);
            if (!result.AsyncWaitHandle.WaitOne(timeoutMs))
            {
                socket.Close();
                throw new TimeoutException($"Connecting to {remoteEndPoint} timed out after {timeoutMs} ms.");
            }

            socket.EndConnect(result);
        }
    }
}
