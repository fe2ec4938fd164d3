/*
 * Runs WS-Discovery over UDP. StartAsync opens one socket per IPv4 address on interfaces that are
 * up and support multicast; a receive thread then polls those sockets while a send thread drains a
 * shared queue. In server mode each socket binds port 3702 and joins the multicast group, and any
 * datagram naming a published contract's namespace gets a ProbeMatches reply queued back to its
 * sender. In client mode (ForClient set before StartAsync) sockets bind ephemeral ports, and
 * callers see replies only through DataReceived. StartAsync must run before SendBroadCast, and
 * StopAsync clears IsRunning so both loops end before the sockets close.
 */
namespace CALREFEN.Platform.Windows.Network
{
    using Microsoft.Extensions.Hosting;
    using Microsoft.Extensions.Options;
    using CALREFEN.Common.Extensions;
    using CALREFEN.Common.Logging;
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Discovery bus to broadcast WCF services within network.
    /// </summary>
    public sealed class DiscoveryBus : IHostedService
    {
        #region Public Fields

        /// <summary>
        /// The default WS-Discovery port.
        /// </summary>
        public const int Port = 3702;

        #endregion Public Fields

        #region Private Fields

        /// <summary>
        /// Default joining timeout before threads forcefully terminated.
        /// </summary>
        private const int JoinTimeout = 1000;

        /// <summary>
        /// Scratch buffer reused for every receive; only the receive thread touches it, and each
        /// datagram is copied out so handlers never see later data.
        /// </summary>
        private readonly byte[] _receiveBuffer;
        /// <summary>
        /// Multicast destination for SendBroadCast; server sockets join this same group in
        /// StartAsync, which is how probes reach them.
        /// </summary>
        private readonly IPEndPoint _broadCastEndpoint;
        /// <summary>
        /// Work items of socket, payload and destination, queued by SendBroadCast, SendTo and
        /// OnMessageReceived and removed only by the send thread.
        /// </summary>
        private readonly ConcurrentQueue<Tuple<Socket, byte[], EndPoint>> _sendQueue;
        /// <summary>
        /// One socket per qualifying local address; null until StartAsync runs, so sending before
        /// then throws.
        /// </summary>
        private Socket[] _sockets;
        private Thread _receiveThread;
        private Thread _sendThread;
        /// <summary>
        /// Stays null when the internal constructor is used, which turns off probe replies in
        /// OnMessageReceived.
        /// </summary>
        private DiscoveryBusOptions _options;
        /// <summary>
        /// Message ID of the last probe answered, paired with _lastReplyID so repeats of one probe
        /// get the same reply ID.
        /// </summary>
        private string _lastMessageID;
        private string _lastReplyID;

        #endregion Private Fields

        #region Internal Constructors

        /// <summary>
        /// Creates a new instancce of the <see cref="DiscoveryBus"/> class.
        /// </summary>
        internal DiscoveryBus()
        {
            _receiveBuffer = new byte[32767];
            _broadCastEndpoint = new IPEndPoint(IPAddress.Parse("239.255.255.250"), Port);
            _sendQueue = new ConcurrentQueue<Tuple<Socket, byte[], EndPoint>>();
        }

        #endregion Internal Constructors

        #region Public Constructors

        /// <summary>
        /// Creates a new instancce of the <see cref="DiscoveryBus"/> class.
        /// </summary>
        /// <param name="options">Discovery options passed by dependency injection.</param>
        public DiscoveryBus(IOptions<DiscoveryBusOptions> options)
            : this()
        {
            _options = options.Value;
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Gets if the bus is currently running.
        /// </summary>
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Defines if the bus is for client or server.
        /// </summary>
        public bool ForClient { get; set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Starts the discovery bus.
        /// </summary>
        /// <returns><see cref="Task.CompletedTask"/>.</returns>
        public Task StartAsync(CancellationToken cancellationToken)
        {
            var sockets = new System.Collections.Generic.List<Socket>();

            // Takes every IPv4 unicast address of the matching interfaces, so an interface with
            // two such addresses gets two sockets, and with no match _sockets ends up empty and
            // the bus neither sends nor receives.
            foreach (var address in NetworkInterface.GetAllNetworkInterfaces()
                .Where(x => x.OperationalStatus == OperationalStatus.Up)
                .Where(x => x.SupportsMulticast)
                .Select(i => i.GetIPProperties().UnicastAddresses)
                .SelectMany(u => u)
                .Where(u => u.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(i => i.Address)
                .ToArray())
            {
                // Servers listen on the discovery port on each address; clients use port 0 so the
                // system picks a free port, and replies sent to the probe's source reach that
                // socket.
                var endPoint = new IPEndPoint(address, ForClient ? 0 : Port);

                //It is listening on one endpoint, for an announcements and responses from multiple endpoints.
                var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                //Set TTL = 1 : it means that the multicasts won't go further than the 1st router.
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);

                if (ForClient)
                {
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                }

                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontRoute, 1);
                socket.Bind(endPoint);

                // Only servers join the group on this address; client sockets, not being members,
                // receive only datagrams sent straight to their own port.
                if (!ForClient)
                {
                    socket.SetSocketOption(
                        SocketOptionLevel.IP,
                        SocketOptionName.AddMembership,
                        new MulticastOption(IPAddress.Parse("239.255.255.250"), address));
                }

                sockets.Add(socket);
            }

            _sockets = sockets.ToArray();

            // Set before the threads start, because both loops exit at once when they see it
            // false.
            IsRunning = true;

            //Start receiving.
            _receiveThread = new Thread(ReceiveThread);
            _sendThread = new Thread(SendThread);

            _receiveThread.Start();
            _sendThread.Start();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Stops the discovery bus.
        /// </summary>
        /// <returns><see cref="Task.CompletedTask"/>.</returns>
        public Task StopAsync(CancellationToken cancellationToken)
        {
            // Cleared first so both polling loops fall through; StopThread then waits for each
            // thread, and the sockets are closed only after that.
            IsRunning = false;

            //Stop receive thread.
            StopThread(_receiveThread);

            //Stop send thread.
            StopThread(_sendThread);

            foreach (Socket socket in _sockets)
            {
                socket.Close();
            }

            // Drops sends still waiting, so messages queued just before stopping may never go out.
            _sendQueue.Clear();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Sends a broadcast to all local addresses.
        /// </summary>
        /// <param name="message">Message buffer.</param>
        public void SendBroadCast(byte[] message)
        {
            // One queue entry per socket, so the same message leaves from every local address; the
            // actual send happens later on the send thread.
            foreach (Socket socket in _sockets)
            {
                _sendQueue.Enqueue(new Tuple<Socket, byte[], EndPoint>(socket, message, _broadCastEndpoint));
            }
        }

        /// <summary>
        /// Sends a message to a specific <see cref="EndPoint"/>.
        /// </summary>
        /// <param name="socket">The socket to send from.</param>
        /// <param name="message">Message buffer.</param>
        /// <param name="endPoint">Destination <see cref="EndPoint"/>.</param>
        public void SendTo(Socket socket, byte[] message, EndPoint endPoint)
        {
            // Only queues the datagram; a failing send shows up as a logged warning on the send
            // thread, not as an exception here.
            _sendQueue.Enqueue(new Tuple<Socket, byte[], EndPoint>(socket, message, endPoint));
        }

        #endregion Public Methods

        #region Public Events

        /// <summary>
        /// Raised when data is received from other units.
        /// </summary>
        public event EventHandler<DiscoveryRequestReceivedEventArgs> DataReceived;

        #endregion Public Events

        #region Private Methods

        /// <summary>
        /// Runs on the receive thread, so event handlers and reply building delay the next receive
        /// until they return.
        /// </summary>
        private void OnMessageReceived(Socket socket, byte[] rawMessage, EndPoint endPoint)
        {
            // Subscribers get every datagram before any filtering, including ones that match no
            // published contract.
            this.DataReceived?.Invoke(this, new DiscoveryRequestReceivedEventArgs(socket, rawMessage, endPoint));

            if (_options == null)
            {
                return;
            }

            // Each published contract is checked on its own, so one probe can produce several
            // ProbeMatches replies.
            foreach ((Type type, string address) in _options.PublishedEndpoints)
            {
                // First throws when the contract type lacks ServiceContractAttribute, and that
                // exception is raised on the receive thread.
                var binding = type.GetCustomAttributes(true).OfType<System.ServiceModel.ServiceContractAttribute>().First();
                var serviceNamespace = binding.Namespace;

                var message = Encoding.ASCII.GetString(rawMessage);

                if (!message.Contains(serviceNamespace, StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }

                // Pulls out the probe's urn:uuid MessageID, which the reply echoes in RelatesTo so
                // the prober can pair it with its request.
                var messageIDRegex = new Regex(@"<a:MessageID>(urn:uuid:[a-z0-9]{8}-[a-z0-9]{4}-[a-z0-9]{4}-[a-z0-9]{4}-[a-z0-9]{12})</a:MessageID>");
                var messageMatch = messageIDRegex.Match(message);

                if (messageMatch.Groups.Count != 2)
                {
                    continue;
                }

                var messageID = messageMatch.Groups[1].Value;

                // Captures the prefix the prober declared for the service namespace, requires the
                // type name to use that prefix through the backreference, and takes the rest as
                // the endpoint name; for example xmlns:dp0="ns">dp0:IFoo</d:Types> yields dp0 and
                // IFoo.
                var typesRegex = new Regex(@"<d:Types xmlns:d=""http://docs.oasis-open.org/ws-dd/ns/discovery/2009/01"" xmlns:(.*)=""" + serviceNamespace + @""">(\1):(.*)</d:Types>");

                var typesMatch = typesRegex.Match(message);

                if (typesMatch.Groups.Count != 4)
                {
                    continue;
                }

                if (typesMatch.Groups[1].Value != typesMatch.Groups[2].Value)
                {
                    continue;
                }

                var serviceNamespacePrefix = typesMatch.Groups[1].Value;
                var endpointName = typesMatch.Groups[3].Value;

                // DiscoveryHelper sends each probe twice with one MessageID; keeping the reply ID
                // until a different MessageID arrives gives both answers the same reply ID, while
                // a new probe gets a fresh GUID.
                if (messageID != _lastMessageID)
                {
                    _lastMessageID = messageID;
                    _lastReplyID = Guid.NewGuid().ToString();
                }

                // The reply advertises the configured address with a slash appended, both as
                // endpoint reference and XAddrs, and repeats the prober's own prefix and name in
                // Types.
                var messageTemplate =
                    "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://www.w3.org/2005/08/addressing\"><s:Header>" +
                    $"<a:Action s:mustUnderstand=\"1\">http://docs.oasis-open.org/ws-dd/ns/discovery/2009/01/ProbeMatches</a:Action>" +
                    "<h:AppSequence InstanceId=\"1\" MessageNumber=\"1\" xmlns:h=\"http://docs.oasis-open.org/ws-dd/ns/discovery/2009/01\"/>" +
                    $"<a:RelatesTo>{messageID}</a:RelatesTo>" +
                    $"<a:MessageID>urn:uuid:{_lastReplyID}</a:MessageID>" +
                    "</s:Header><s:Body>" +
                    "<ProbeMatches xmlns=\"http://docs.oasis-open.org/ws-dd/ns/discovery/2009/01\" xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\">" +
                    $"<ProbeMatch><a:EndpointReference><a:Address>{address}/</a:Address></a:EndpointReference>" +
                    $"<d:Types xmlns:d=\"http://docs.oasis-open.org/ws-dd/ns/discovery/2009/01\" xmlns:{serviceNamespacePrefix}=\"{serviceNamespace}\">{serviceNamespacePrefix}:{endpointName}</d:Types>" +
                    $"<XAddrs>{address}/</XAddrs>" +
                    "<MetadataVersion>0</MetadataVersion></ProbeMatch></ProbeMatches></s:Body></s:Envelope>";

                // Sent from the socket that received the probe to the probe's source endpoint,
                // which for a client-mode bus is its ephemeral port.
                this.SendTo(socket, Encoding.ASCII.GetBytes(messageTemplate), endPoint);
            }
        }

        /// <summary>
        /// Polls rather than blocking, so the loop notices IsRunning turning false within about a
        /// millisecond; sockets are scanned in order and the first one with pending data is read.
        /// </summary>
        private void ReceiveThread()
        {
            while (IsRunning)
            {
                Socket socket = null;

                while (IsRunning)
                {
                    foreach (Socket detectSocket in _sockets)
                    {
                        if (detectSocket.Available != 0)
                        {
                            socket = detectSocket;
                            break;
                        }
                    }

                    if (socket != null)
                    {
                        break;
                    }

                    // Sleeps when no socket has data, so the loop doesn't spin at full speed.
                    Thread.Sleep(1);
                }

                if (!IsRunning)
                {
                    return;
                }

                if (socket != null)
                {
                    byte[] buffer = null;

                    // Placeholder that ReceiveFrom overwrites with the sender's address and port.
                    EndPoint endPoint = new IPEndPoint(IPAddress.Any, 0);

                    try
                    {
                        // Reads one datagram per call; any error, such as a socket closed
                        // underneath it, is swallowed and leaves buffer null so no event is
                        // raised.
                        var bufferLength = socket.ReceiveFrom(_receiveBuffer, ref endPoint);

                        buffer = new byte[bufferLength];

                        Array.Copy(_receiveBuffer, 0, buffer, 0, bufferLength);
                    }
                    catch
                    {
                        // ignored
                    }

                    if (buffer != null)
                    {
                        OnMessageReceived(socket, buffer, endPoint);
                    }
                }
            }
        }

        /// <summary>
        /// Sole consumer of _sendQueue, so datagrams go out one at a time in queue order.
        /// </summary>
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

                Socket socket = null;
                byte[] message = null;
                EndPoint endPoint = null;

                if (_sendQueue.TryDequeue(out Tuple<Socket, byte[], EndPoint> output))
                {
                    socket = output.Item1;
                    message = output.Item2;
                    endPoint = output.Item3;
                }

                // An entry with a null socket, payload or destination is dropped without sending.
                if (socket != null && message != null && endPoint != null)
                {
                    try
                    {
                        socket.SendTo(message, endPoint);
                    }
                    catch (Exception exception)
                    {
                        // After a failed send the loop pauses for JoinTimeout, which holds back
                        // every queued message for that second.
                        Logger.Warning(nameof(DiscoveryBus), "Exception while sending: " + exception.GetWellFormatedExceptionTree());

                        Thread.Sleep(JoinTimeout);
                    }
                }
            }
        }

        /// <summary>
        /// Waits up to JoinTimeout for the thread to leave its loop; if it is still running,
        /// Interrupt only takes effect once the thread sleeps, waits or joins.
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
                thread.Interrupt();
            }
            catch
            {
                // ignored
            }
        }

        #endregion Private Methods
    }
}
