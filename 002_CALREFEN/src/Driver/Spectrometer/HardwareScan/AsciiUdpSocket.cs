/*
 * Sends ASCII text as UDP datagrams and reads single text replies back without blocking. By
 * default the datagrams go to the limited broadcast address on a chosen port. Open must succeed
 * before anything else: it creates the socket, enables broadcast, sets the time-to-live to 1 and
 * can bind to a local address. Send and Receive return 0 on success or a negative code (-4 no
 * socket, -5 send failed, -6 nothing queued, -7 read failed), so callers poll IsAnswerAvailable or
 * Receive in loops of their own. AsciiUdpReply holds the fields parsed from one device's reply
 * together with the sender's endpoint.
 */
using System;
using System.Linq;
using System.Text;

using System.Net;
using System.Net.Sockets;

using CALREFEN.Common.Logging;

namespace CALREFEN.Driver.Spectrometer.HardwareScan
{
    public class AsciiUdpSocket
    {
        /// <summary>
        /// True only while a socket is open and has queued bytes, so callers can poll before
        /// calling Receive.
        /// </summary>
        public bool IsAnswerAvailable
        {
            get
            {
                if (this._socket == null)
                {
                    return false;
                }
                return this._socket.Available > 0;
            }
        }

        /// <summary>
        /// Returns 0 on success and -1 if any step throws, in which case the half-built socket is
        /// closed again. Closing first makes repeated Open calls replace the previous socket.
        /// </summary>
        public long Open(UInt16 nPort, string bindAddress)
        {
            this.Close();
            try
            {
                IPAddress ipaddr = IPAddress.Parse("255.255.255.255");
                if (ipaddr == null)
                {
                    return -1L;
                }
                this._broadcastIPEndpoint = new IPEndPoint(ipaddr, (int)nPort);
                this._socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                this._socket.EnableBroadcast = true;
                // A time-to-live of 1 keeps the datagrams from being forwarded beyond the first
                // router.
                this._socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, 1);
                // An empty bindAddress leaves the socket unbound, so the first SendTo gives it an
                // ephemeral local port. A null bindAddress throws here, and the catch below turns
                // that into -1.
                if (bindAddress.Length != 0)
                {
                    ipaddr = IPAddress.Parse(bindAddress);
                    if (ipaddr != null)
                    {
                        this._socket.Bind(new IPEndPoint(ipaddr, (int)nPort));
                    }
                }
            }
            catch (Exception)
            {
                this.Close();
                return -1L;
            }
            return 0L;
        }

        /// <summary>
        /// Shutdown errors, such as on a socket that was never connected, are swallowed; the socket
        /// is always closed and the field cleared, so Close can be called repeatedly.
        /// </summary>
        public long Close()
        {
            if (this._socket != null)
            {
                try
                {
                    this._socket.Shutdown(SocketShutdown.Both);
                }
                catch (Exception)
                {
                }
                finally
                {
                    this._socket.Close();
                    this._socket = null;
                }
            }
            return 0L;
        }

        /// <summary>
        /// A null remoteAddress sends to the broadcast endpoint built by Open. ASCII encoding turns
        /// every non-ASCII character into '?'.
        /// </summary>
        public long Send(string szRequest, EndPoint remoteAddress)
        {
            if (this._socket == null)
            {
                return -4L;
            }
            if (remoteAddress == null)
            {
                remoteAddress = this._broadcastIPEndpoint;
            }
            try
            {
                byte[] arrMsg = Encoding.ASCII.GetBytes(szRequest);
                this._socket.SendTo(arrMsg, remoteAddress);
            }
            catch (Exception)
            {
                return -5L;
            }
            return 0L;
        }

        /// <summary>
        /// Reads at most one datagram per call and only when bytes are already queued, so it never
        /// waits; -6 (empty queue) is kept apart from -7 (zero-length or failing read). On any
        /// non-zero result both out values stay null.
        /// </summary>
        public long Receive(out string szReplay, out EndPoint remoteAddress)
        {
            remoteAddress = null;
            szReplay = null;
            if (this._socket == null)
            {
                return -4L;
            }
            if (this._socket.Available <= 0)
            {
                return -6L;
            }
            int length = 0;
            try
            {
                EndPoint ep = new IPEndPoint(IPAddress.Any, 0);
                length = this._socket.ReceiveFrom(this._buffer, ref ep);
                if (length > 0)
                {
                    remoteAddress = ep;
                    this._buffer[length] = 0;
                    // Trailing NUL characters are trimmed first, then trailing whitespace, for
                    // example "UID 7 \0" becomes "UID 7".
                    szReplay = this._enc.GetString(this._buffer, 0, length).TrimEnd(new char[1]).TrimEnd(Array.Empty<char>());
                }
                else
                {
                    return -7L;
                }
            }
            catch (Exception)
            {
                return -7L;
            }
            return 0L;
        }

        /// <summary>
        /// One fixed 256-byte buffer is reused by every Receive call on this instance.
        /// </summary>
        private byte[] _buffer = new byte[256];

        private ASCIIEncoding _enc = new ASCIIEncoding();

        private IPEndPoint _broadcastIPEndpoint;

        private Socket _socket;
    }

    /// <summary>
    /// Each string field stays empty when its key was missing from the reply; _remoteAddr is the
    /// endpoint the reply came from.
    /// </summary>
    public class AsciiUdpReply
    {
        public AsciiUdpReply()
        {
        }

        public EndPoint _remoteAddr;

        public string _sUID;

        public string _ipAddress;

        public string _subnetMask;

        public string _sapNr;

        public string _serialNr;
    }
}
