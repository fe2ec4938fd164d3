/*
 * Sends and receives UDP datagrams on the WS-Discovery port, using every IPv4 address of each up,
 * multicast-capable interface. Start opens one socket per address and launches a receive thread
 * and a send thread that loop while IsRunning is set. SendBroadCast and SendTo only queue messages
 * for the send thread, so sending is asynchronous and failures go unreported. Received datagrams
 * are raised through DataReceived on the receive thread. Start must run before sending or Stop,
 * because both use the socket array it creates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace Update.UpdateApi
{
    public class DiscoveryBus
    {
        /// <summary>
        /// Standard WS-Discovery UDP port; servers bind to it, and broadcasts are sent to it.
        /// </summary>
        public const int Port = 3702;

        /// <summary>
        /// Milliseconds StopThread waits for each thread to end before aborting it.
        /// </summary>
        private const int JoinTimeout = 1000;

        /// <summary>
        /// Reused for every receive and touched only by the receive thread; each datagram is copied
        /// into its own array before handlers see it.
        /// </summary>
        private readonly byte[] _receiveBuffer;
        private readonly IPEndPoint _broadCastEndpoint;
        /// <summary>
        /// Guards Start, Stop and enqueueing so the socket array and thread fields are not swapped
        /// while another call uses them.
        /// </summary>
        private readonly object _threadLock;
        /// <summary>
        /// Each entry holds the socket to send on, the payload and the destination; the queue
        /// itself is locked on its own instance.
        /// </summary>
        private readonly Queue<Tuple<Socket, byte[], EndPoint>> _sendQueue;

        private Socket[] _sockets;
        private Thread _receiveThread;
        private Thread _sendThread;

        public DiscoveryBus()
        {
            _receiveBuffer = new byte[32767];

            _broadCastEndpoint = new IPEndPoint(IPAddress.Parse("239.255.255.250"), Port);

            _threadLock = new object();
            _sendQueue = new Queue<Tuple<Socket, byte[], EndPoint>>();
        }

        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Methode nach außen ok.")]
        public bool IsRunning { get; private set; }

        public void Start(bool forClient)
        {
            lock (_threadLock)
            {
                List<Socket> sockets = new List<Socket>();
                foreach (IPAddress ipAddress in NetworkInterface.GetAllNetworkInterfaces()
                    .Where(x => x.OperationalStatus == OperationalStatus.Up)
                    .Where(x => x.SupportsMulticast)
                    .Select(i => i.GetIPProperties().UnicastAddresses)
                    .SelectMany(u => u)
                    .Where(u => u.Address.AddressFamily == AddressFamily.InterNetwork)
                    .Select(i => i.Address).ToArray())
                {
                    // Clients bind to port 0 so the system picks a free port for replies; servers
                    // bind to the well-known port to hear probes.
                    EndPoint localEndPoint = new IPEndPoint(ipAddress, forClient ? 0 : Port);
                    Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);

                    if (forClient)
                    {
                        socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                    }

                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontRoute, 1);

                    socket.Bind(localEndPoint);
                    if (!forClient)
                    {
                        // Servers join the discovery multicast group on this interface so probes
                        // sent to the group reach this socket.
                        socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership,
                            new MulticastOption(IPAddress.Parse("239.255.255.250"), ipAddress));
                    }

                    sockets.Add(socket);
                }

                _sockets = sockets.ToArray();

                IsRunning = true;

                _receiveThread = new Thread(ReceiveThread);
                _sendThread = new Thread(SendThread);

                _receiveThread.Start();
                _sendThread.Start();
            }
        }

        public void Stop()
        {
            lock (_threadLock)
            {
                // Cleared first so both loops leave on their next check, letting the joins below
                // usually finish well inside the timeout.
                IsRunning = false;

                StopThread(_receiveThread);
                StopThread(_sendThread);

                foreach (Socket socket in _sockets)
                {
                    socket.Close();
                }

                _sendQueue.Clear();
            }
        }

        public void SendBroadCast(byte[] message)
        {
            lock (_threadLock)
            {
                foreach (Socket socket in _sockets)
                {
                    lock (_sendQueue)
                    {
                        _sendQueue.Enqueue(new Tuple<Socket, byte[], EndPoint>(socket, message, _broadCastEndpoint));
                    }
                }
            }
        }

        /// <summary>
        /// Passing the Socket from DiscoveryRequestReceivedEventArgs makes a reply leave on the
        /// interface the request arrived on.
        /// </summary>
        public void SendTo(Socket socket, byte[] message, EndPoint endPoint)
        {
            lock (_threadLock)
            {
                lock (_sendQueue)
                {
                    _sendQueue.Enqueue(new Tuple<Socket, byte[], EndPoint>(socket, message, endPoint));
                }
            }
        }

        public event EventHandler<DiscoveryRequestReceivedEventArgs> DataReceived;

        private void OnMessageReceived(Socket socket, byte[] message, EndPoint endPoint)
        {
            DataReceived?.Invoke(this, new DiscoveryRequestReceivedEventArgs(socket, message, endPoint));
        }

        /// <summary>
        /// Polls the sockets for pending data, sleeping 1 ms between passes, because the sockets
        /// are blocking and a single ReceiveFrom would stall the others.
        /// </summary>
        private void ReceiveThread()
        {
            while (IsRunning)
            {
                Socket socket = null;
                while (IsRunning)
                {
                    // Takes the first socket with data, so earlier sockets in the array are served
                    // first on each pass.
                    foreach (Socket s in _sockets)
                    {
                        if (s.Available != 0)
                        {
                            socket = s;
                            break;
                        }
                    }

                    if (socket != null)
                    {
                        break;
                    }

                    Thread.Sleep(1);
                }

                if (!IsRunning)
                {
                    return;
                }

                if (socket != null)
                {
                    byte[] message = null;
                    EndPoint endPoint = new IPEndPoint(IPAddress.Any, 0);
                    try
                    {
                        int length = socket.ReceiveFrom(_receiveBuffer, ref endPoint);

                        message = new byte[length];
                        Array.Copy(_receiveBuffer, 0, message, 0, length);
                    }
                        // ReSharper disable once EmptyGeneralCatchClause
                    catch
                    {
                    }

                    // A failed receive leaves message null, so nothing is raised and the loop goes
                    // on; handlers run on this thread and delay further receives while they work.
                    if (message != null)
                    {
                        // ReSharper disable once PossibleNullReferenceException
                        OnMessageReceived(socket, message, endPoint);
                    }
                }
            }
        }

        private void SendThread()
        {
            while (IsRunning)
            {
                while (IsRunning && _sendQueue.Count == 0)
                {
                    Thread.Sleep(1);
                }

                if (!IsRunning)
                {
                    return;
                }

                Socket socket;
                byte[] message;
                EndPoint endPoint;

                // The queue is filled and drained under _sendQueue, so the two paths exclude
                // each other.
                lock (_sendQueue)
                {
                    Tuple<Socket, byte[], EndPoint> tuple = _sendQueue.Dequeue();
                    socket = tuple.Item1;
                    message = tuple.Item2;
                    endPoint = tuple.Item3;
                }

                if (socket != null && message != null && endPoint != null)
                {
                    // Sending happens outside the lock so enqueuers are not held up by socket I/O;
                    // errors are swallowed so one bad send does not end the thread.
                    try
                    {
                        socket.SendTo(message, endPoint);
                    }
                        // ReSharper disable once EmptyGeneralCatchClause
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Returns at once for a thread that has already finished, otherwise waits up to
        /// JoinTimeout and aborts a thread that is still alive; any exception from Abort is ignored
        /// so Stop can go on to close the sockets.
        /// </summary>
        private static void StopThread(Thread thread)
        {
            if (!thread.IsAlive)
            {
                return;
            }

            if (thread.Join(JoinTimeout))
            {
                return;
            }

            try
            {
                // ReSharper disable once MethodSupportsCancellation
                thread.Abort();
            }
                // ReSharper disable once EmptyGeneralCatchClause
            catch
            {
            }
        }
    }
}
