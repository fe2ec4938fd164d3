/*
 * Sends and receives UDP datagrams on one port through a socket bound to all local addresses,
 * using a receive thread and a send thread. Send only enqueues a payload and an endpoint; the send
 * thread polls the queue every millisecond and transmits. The receive thread polls for available
 * data, copies each datagram out of a shared buffer and raises DataReceived on that thread. Stop
 * clears IsRunning so both loops exit, waits for the threads, closes the socket and drops unsent
 * messages.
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
    private const int JoinTimeout = 1000;

    private readonly int _port;
    private readonly byte[] _receiveBuffer;
    private readonly EndPoint _listenEndpoint;
    private readonly IPEndPoint _sendEndpoint;
    private readonly object _threadLock;
    private readonly Queue<Tuple<byte[], EndPoint>> _sendQueue;
    private Socket _socket;
    private Thread _receiveThread;
    private Thread _sendThread;

    #region Constructor(s)

    public UDPBus(int port)
    {
      _port = port;
      // This 32767-byte buffer is reused for every receive, which is why each datagram is copied
      // into a fresh array.
      _receiveBuffer = new byte[0x7fff];
      _listenEndpoint = new IPEndPoint(IPAddress.Any, _port);
      // The default destination is the broadcast address on the same port.
      _sendEndpoint = new IPEndPoint(IPAddress.Broadcast, _port);
      _threadLock = new object();
      _sendQueue = new Queue<Tuple<byte[], EndPoint>>();
    }

    #endregion

    #region Propertie(s)

    public bool IsRunning { get; private set; }

    #endregion

    #region Methoden

    public void Start()
    {
      lock (_threadLock)
      {
        _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);
        // Broadcast must be enabled for SendTo to reach the broadcast address.
        _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
        _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontRoute, 1);
        _socket.Bind(_listenEndpoint);

        // Set before the threads start so their loops do not exit at once.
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
        // Cleared first so both loops leave at their next check, before the socket is closed.
        IsRunning = false;
        StopThread(_receiveThread);
        StopThread(_sendThread);
        _socket.Close();
        _sendQueue.Clear();
      }
    }

    public void Send(byte[] message)
    {
      Send(message, _sendEndpoint);
    }

    public void Send(byte[] message, EndPoint endPoint)
    {
      // Messages queued before Start stay in the queue and are sent once the send thread runs.
      lock (_sendQueue)
      {
        _sendQueue.Enqueue(new Tuple<byte[], EndPoint>(message, endPoint));
      }
    }

    #endregion

    #region Event(s)

    public event EventHandler<EventArgs<byte[], EndPoint>> DataReceived;

    private void OnMessageReceived(byte[] message, EndPoint endPoint)
    {
      DataReceived?.Invoke(this, new EventArgs<byte[], EndPoint>(message, endPoint));
    }

    #endregion

    #region Private method(s)

    private void ReceiveThread()
    {
      while (IsRunning)
      {
        while (IsRunning && _socket != null && _socket.Available == 0)
        {
          Thread.Sleep(1);
        }

        if (!IsRunning)
          return;

        if (_socket == null)
          return;

        byte[] data = null;
        // ReceiveFrom overwrites this with the actual sender's address.
        EndPoint sender = new IPEndPoint(IPAddress.Any, _port);

        try
        {
          var count = _socket.ReceiveFrom(_receiveBuffer, ref sender);
          data = new byte[count];
          Array.Copy(_receiveBuffer, 0, data, 0, count);
        }
        catch (Exception exception)
        {
          // A failed receive is logged and the loop continues without raising the event.
          Logger.Error(exception);
        }

        if (data != null)
        {
          OnMessageReceived(data, sender);
        }
      }
    }

    private void SendThread()
    {
      while (IsRunning)
      {
        while (IsRunning && _socket != null && _sendQueue.Count == 0)
        {
          Thread.Sleep(1);
        }

        if (!IsRunning)
          return;

        if (_socket == null)
          return;

        byte[] data;
        EndPoint endPoint;

        // This lock pairs with the one in Send, so enqueue and dequeue never overlap.
        lock (_sendQueue)
        {
          var sendItem = _sendQueue.Dequeue();
          data = sendItem.Item1;
          endPoint = sendItem.Item2;
        }

        if (data != null && endPoint != null)
        {
          try
          {
            _socket.SendTo(data, endPoint);
          }
          catch (Exception exception)
          {
            Logger.Error(exception);
          }
        }
      }
    }

    private static void StopThread(Thread thread)
    {
      if (!thread.IsAlive)
        return;

      // Waits up to JoinTimeout (1000 ms). Interrupt only takes effect once the thread blocks, for
      // example in the Sleep both loops call while idle.
      if (thread.Join(UDPBus.JoinTimeout))
        return;

      try
      {
        thread.Interrupt();
      }
      catch (Exception exception)
      {
        Logger.Error(exception);
      }
    }

    #endregion
  }
}
