/*
 * Sends and receives UDP datagrams on one port, with broadcast as the default destination. Start
 * creates a socket bound to all local addresses on the port and starts two threads. The receive
 * thread polls for data and raises DataReceived with a copy of each datagram and its sender, and
 * the send thread drains the queue that Send fills. Both loops run while IsRunning is set; Stop
 * clears it, stops the threads, closes the socket and empties the queue. Stop uses the socket and
 * threads that Start creates, so Start must be called first.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;

namespace CALREFEN.Common.Network.UdpTransport
{
    public class UDPBus
    {
        /// <summary>
        /// Milliseconds StopThread waits for a thread before aborting it.
        /// </summary>
        const int JoinTimeout = 1000;

        readonly int _port;
        /// <summary>
        /// Shared by every receive; each datagram is copied out into its own array before the event
        /// is raised, so handlers can keep that array.
        /// </summary>
        readonly byte[] _receiveBuffer;
        readonly EndPoint _listenEndpoint;
        readonly IPEndPoint _sendEndpoint;
        readonly object _threadLock;
        readonly Queue<Tuple<byte[], EndPoint>> _sendQueue;
        Socket _socket;
        Thread _receiveThread;
        Thread _sendThread;

        #region Constructor

        public UDPBus(int port)
        {
            _port = port;
            _receiveBuffer = new byte[32767];
            _listenEndpoint = new IPEndPoint(IPAddress.Any, _port);
            _sendEndpoint = new IPEndPoint(IPAddress.Broadcast, _port);
            _threadLock = new object();
            _sendQueue = new Queue<Tuple<byte[], EndPoint>>();
        }

        #endregion Constructor

        #region Events

        public event EventHandler<EventArgs<Byte[], EndPoint>> DataReceived;

        #endregion Events

        #region Public Properties

        public Boolean IsRunning { get; private set; }

        #endregion Public Properties

        #region Public Methods

        public void Start()
        {
            lock (_threadLock)
            {
                _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);
                _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontRoute, 1);
                _socket.Bind(_listenEndpoint);

                IsRunning = true;

                _receiveThread = new Thread(ReceiveThread);
                _sendThread = new Thread(SendThread);
                _receiveThread.Start();
                _sendThread.Start();
            }
        }

        /// <summary>
        /// IsRunning is cleared first so both polling loops exit within about a millisecond; the
        /// socket is closed only after both threads have ended or been aborted, and unsent
        /// datagrams are discarded.
        /// </summary>
        public void Stop()
        {
            lock (_threadLock)
            {
                IsRunning = false;
                StopThread(_receiveThread);
                StopThread(_sendThread);
                _socket.Close();
                _sendQueue.Clear();
            }
        }

        public void Send(Byte[] message)
        {
            Send(message, _sendEndpoint);
        }

        /// <summary>
        /// Only enqueues under the queue lock; the send thread transmits the queued datagrams in
        /// FIFO order while the bus is running.
        /// </summary>
        public void Send(Byte[] message, EndPoint endPoint)
        {
            lock (_sendQueue)
            {
                _sendQueue.Enqueue(new Tuple<byte[], EndPoint>(message, endPoint));
            }
        }

        void OnMessageReceived(Byte[] message, EndPoint endPoint)
        {
            DataReceived?.Invoke(this, new EventArgs<byte[], EndPoint>(message, endPoint));
        }

        /// <summary>
        /// Polls Available with one-millisecond sleeps rather than blocking in ReceiveFrom, so a
        /// cleared IsRunning is seen quickly. A failed receive is logged and the loop goes on;
        /// DataReceived runs on this thread, so a slow handler delays the next receive.
        /// </summary>
        void ReceiveThread()
        {
            while (IsRunning)
            {
                while (IsRunning && _socket != null && _socket.Available  == 0)
                {
                    Thread.Sleep(1);
                }

                if (!IsRunning)
                {
                    return;
                }

                if (_socket == null)
                {
                    return;
                }
                
                Byte[] receivedMessage = null;
                EndPoint receivingEndPoint = new IPEndPoint(IPAddress.Any, _port);
                try
                {
                    var receivedBytes = _socket.ReceiveFrom(_receiveBuffer, ref receivingEndPoint);
                    receivedMessage = new byte[receivedBytes];
                    Array.Copy(_receiveBuffer, 0, receivedMessage, 0, receivedBytes);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }

                if (receivedMessage != null)
                {
                    OnMessageReceived(receivedMessage, receivingEndPoint);
                }
            }
        }

        /// <summary>
        /// Waits in one-millisecond sleeps while the queue is empty, then sends one datagram per
        /// pass.
        /// </summary>
        void SendThread()
        {
            while (IsRunning)
            {
                while (IsRunning && _socket != null && _sendQueue.Count == 0)
                {
                    Thread.Sleep(1);
                }

                if (!IsRunning)
                {
                    return;
                }

                if (_socket == null)
                {
                    return;
                }

                byte[] sendBytes;
                EndPoint sendEndPoint;
                
                lock (_sendQueue)
                {
                    var dequeued = _sendQueue.Dequeue();
                    sendBytes = dequeued.Item1;
                    sendEndPoint = dequeued.Item2;
                }
                
                // A null array or endpoint given to Send is skipped.
                if (sendBytes != null && sendEndPoint != null)
                {
                    // An exception here is logged and the message is dropped.
                    try
                    {
                        _socket.SendTo(sendBytes, sendEndPoint);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                    }
                }
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Returns at once for a thread that has already ended; otherwise it waits up to
        /// JoinTimeout and then aborts the thread. An exception from Abort, such as
        /// PlatformNotSupportedException on .NET Core and later, is logged.
        /// </summary>
        static void StopThread(Thread thread)
        {
            if (!thread.IsAlive)
            {
                return;
            }

            if (thread.Join(JoinTimeout))
            {
                return;
            }

            // Abort
            try
            {
                thread.Abort();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        #endregion Private Methods
    }
}
