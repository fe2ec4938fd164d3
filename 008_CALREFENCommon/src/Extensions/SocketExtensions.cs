using System.Net.Sockets;

namespace CALREFEN.Common.Extensions
{
    /// <summary>
    /// Extension methods for sockets.
    /// </summary>
    public static class SocketExtensions
    {
        /// <summary>
        /// True while the peer has not closed the connection: a socket that polls readable with
        /// no data available has been closed by the other side.
        /// </summary>
        public static bool IsConnected(this Socket socket)
        {
            try
            {
                return socket.Connected && !(socket.Poll(1000, SelectMode.SelectRead) && socket.Available == 0);
            }
            catch (SocketException)
            {
                return false;
            }
            catch (System.ObjectDisposedException)
            {
                return false;
            }
        }
    }
}
