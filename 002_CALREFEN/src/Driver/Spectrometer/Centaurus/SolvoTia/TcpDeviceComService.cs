/*
 * Connects to a device over TCP and receives its data asynchronously into the base class's ring
 * buffer. OpenInternal connects with a five-second limit and, on failure, uses a ping to choose
 * the exception. It then lowers the MTU to fit the local adapter and starts a thread that posts
 * the first receive and waits for shutdown. Every completed receive advances the ring buffer's
 * write pointer, reports the number of pending bytes through IncomingDataReceived and posts the
 * next receive. These steps run under CommunicationLockObject and are gated by _isReceiving, and
 * Close signals, interrupts and joins the thread before tearing down the socket.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia
{
    public class TcpDeviceComService : DeviceComServiceBase
    {
        /// <summary>
        /// Null whenever the service is closed; IsOpen, SendData and the finalizer all key off
        /// this.
        /// </summary>
        private Socket _socket;
        
        /// <summary>
        /// Thread that posts the first receive and then stays blocked until Close sets the shutdown
        /// event.
        /// </summary>
        private Thread _beginReceiveThread;

        private readonly ManualResetEvent _beginReceiveThreadShutdownEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _beginReceiveThreadStartupEvent = new ManualResetEvent(false);

        public TcpDeviceComService()
        {
            _socket = null;
        }
        /// <summary>
        /// Closes the connection only if a socket still exists, and logs errors instead of letting
        /// them escape the finalizer.
        /// </summary>
        ~TcpDeviceComService()
        {
            try
            {
                if (_socket != null)
                {
                    Close();
                }
            }
            catch (Exception ex)
            {
                Logger.Warning(ex);
            }
        }

        public override bool IsOpen => _socket != null && _socket.Connected;

        /// <summary>
        /// Any earlier connection is closed first, and a process id is assigned before connecting
        /// and freed again if the connection fails.
        /// </summary>
        protected override bool OpenInternal(string ipAddress, int port)
        {
            Close();

            AssignProcessId();

            lock (CommunicationLockObject)
            {
                _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                try
                {
                    // BeginConnect with a wait gives a bounded connect time of 5000 ms.
                    IAsyncResult connectResult = _socket.BeginConnect(ipAddress, port, null, null);
                    if (!connectResult.AsyncWaitHandle.WaitOne(5000, true))
                    {
                        throw new Exception("Unable to connect to '" + ipAddress + "' within timeout!");
                    }
                    _socket.EndConnect(connectResult);
                }
                catch
                {
                    // The half-open socket is torn down step by step, and each step may throw on
                    // an unconnected socket, so failures are swallowed.
                    FreeProcessId();
                    try
                    {
                        _socket.Shutdown(SocketShutdown.Both);
                    }
                    catch { }
                    try
                    {
                        _socket.Disconnect(false);
                    }
                    catch { }
                    _socket.Close();
                    _socket = null;

                    PingReply pingReply = null;
                    try
                    {
                        // A 500 ms ping only picks the error: a host that answers pings but not
                        // TCP gives InitializationFailedException, anything else gives
                        // ConnectionFailedException.
                        pingReply = new Ping().Send(ipAddress, 500);
                    }
                    catch { }
                    if (pingReply?.Status == IPStatus.Success)
                    {
                        throw new InitializationFailedException("Connection timeout for IP address '" + ipAddress + "' (Ping successful, maybe spectrometer must be power cycled)");
                    }

                    throw new ConnectionFailedException("IP address '" + ipAddress + "' not reachable (Ping failed)");
                }

                // Turns off send coalescing so short command telegrams leave immediately.
                _socket.NoDelay = true;

                // Keeps 100 bytes of headroom below the adapter MTU; for example, 1500 gives 1400.
                // An unknown MTU of 0 gives -100 and is ignored.
                int mtu = GetMtu(ipAddress) - 100;
                // The MTU is only ever lowered, never raised above the configured value.
                if(mtu > 0 && mtu < _deviceComMaximumTransmissionUnit)
                {
                    _deviceComMaximumTransmissionUnit = mtu;
                    if(mtu < MaximumTransmissionUnit)
                    {
                        MaximumTransmissionUnit = mtu;
                    }
                }

                // Both events are reset, so a shutdown signal left over from an earlier Close does
                // not end the new thread at once.
                _beginReceiveThreadStartupEvent.Reset();
                _beginReceiveThreadShutdownEvent.Reset();
                _beginReceiveThread = new Thread((BeginReceiveThread)){Name = string.Format("BeginReceiveThread for {0}:{1}", ipAddress, port)};
                _beginReceiveThread.Start(this);
                // Waits at most 500 ms for the thread to report that the first receive was posted,
                // then returns true either way.
                _beginReceiveThreadStartupEvent.WaitOne(500);
            }
            return true;
        }

        /// <summary>
        /// Always returns true and always leaves the socket null, the process id freed and
        /// _isReceiving cleared, even if teardown throws.
        /// </summary>
        public override bool Close()
        {
            try
            {
                lock (CommunicationLockObject)
                {
                    if (_socket == null)
                    {
                        return true;
                    }

                    // The shutdown signal comes first so the thread can leave its wait normally;
                    // Interrupt only covers a thread that is still alive 10 ms later.
                    _beginReceiveThreadShutdownEvent.Set();
                    Thread.Sleep(10);
                    if(_beginReceiveThread != null && _beginReceiveThread.IsAlive)
                    {
                        _beginReceiveThread.Interrupt();
                    }
                    // Spins until the thread has ended, so it can no longer touch the socket once
                    // it is closed below.
                    while(_beginReceiveThread != null && _beginReceiveThread.IsAlive)
                    {
                        Thread.Sleep(0);
                    }
                    _beginReceiveThread = null;

                    try
                    {
                        _socket.Shutdown(SocketShutdown.Both);
                        _socket.Disconnect(false);
                    }
                    catch (Exception)
                    {
                        // ignored
                    }

                    _socket.Close();
                }
            }
            catch (Exception)
            {
                _socket = null;
            }
            finally
            {
                FreeProcessId();                
                _socket = null;
                _isReceiving = false;
            }
            return true;
        }

        /// <summary>
        /// Thread body: posts the first receive, reports startup and then blocks until shutdown. An
        /// interrupt or receive error is logged here, in which case the startup event is not set.
        /// </summary>
        private static void BeginReceiveThread(object dcsObject)
        {
            try
            {
                TcpDeviceComService deviceComService = (TcpDeviceComService)dcsObject;
                deviceComService.BeginReceive();
                deviceComService._beginReceiveThreadStartupEvent.Set();
                if(deviceComService._socket != null)
                {
                    deviceComService._beginReceiveThreadShutdownEvent.WaitOne();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Posts one asynchronous receive into the free part of the ring buffer. Failed posts are
        /// retried up to ten more times, and it throws when all of them fail. It is reentered from
        /// SocketDataReceived, which already holds the same lock.
        /// </summary>
        private void BeginReceive()
        {
            lock (CommunicationLockObject)
            {
                _isReceiving = true;
                SocketError socketError;
                int tries = 0;
                do
                {
                    // A disconnected socket ends receiving quietly rather than throwing.
                    if(!(_socket?.Connected ?? false))
                    {
                        Logger.Warning("CalraLin.Communication.CZCan", "Socket not connected inside BeginReceive");
                        _isReceiving = false;
                        return;
                    }
                    // The receive length stops at the read position when the write pointer is
                    // behind it, and otherwise at the buffer end. For example, with length 1000,
                    // write 900 and read 100, at most 100 bytes go to index 900.
                    _socket.BeginReceive(IncomingBuffer, IncomingBufferIncomingPointer, 
                                         (IncomingBufferIncomingPointer < IncomingBufferDataPointer ? IncomingBufferDataPointer : IncomingBuffer.Length) - IncomingBufferIncomingPointer,
                                         SocketFlags.None, out socketError, SocketCallback, this);
                    switch (socketError)
                    {
                        case SocketError.Success:
                            break;
                        case SocketError.IOPending:
                            break;
                        default:
                            {
                                Logger.Warning("CalraLin.Communication.CZCan", $"Error ({tries}) during TcpDeviceComService.BeginReceive(). Error was '{socketError}'.");
                                break;
                            }
                    }
                } while (socketError != SocketError.Success && socketError != SocketError.IOPending && tries++ < 10);

                // Success and IOPending both mean a receive is outstanding; any other result after
                // the retries clears _isReceiving and throws.
                switch (socketError)
                {
                    case SocketError.Success:
                    case SocketError.IOPending:
                        return;
                }
                _isReceiving = false;
                throw new CommunicationException(socketError.ToString());
            }

        }

        /// <summary>
        /// Callback run by the socket when a receive completes; exceptions are logged because
        /// nothing else would see them.
        /// </summary>
        private static void SocketCallback(IAsyncResult ar)
        {
            try
            {
                ((TcpDeviceComService)ar.AsyncState).SocketDataReceived(ar);
            }
            catch (Exception ex)
            {
                Logger.Error("CalraLin.Communication.CZCan", ex.ToString());
            }
        }
        /// <summary>
        /// Completes one receive, updates the ring buffer, reports the pending byte count and posts
        /// the next receive. The state is checked again inside the lock because Close may have run
        /// in the meantime.
        /// </summary>
        private void SocketDataReceived(IAsyncResult ar)
        {
            //If we are not open any more, we don't want to process any new requests
            if (!IsOpen)
            {
                return;
            }
            lock (CommunicationLockObject)
            {
                if (!IsOpen)
                {
                    Logger.Information("CalraLin.Communication.CZCan", "No TCP-Socket available. Connection seems to be closed. (Inlock)", false);
                    return;
                }
                //Spurious call. Socket not listening. Also not waiting.
                if (!_isReceiving)
                {
                    Logger.Warning("CalraLin.Communication.CZCan", "TCP-Socket not listening");
                    return;
                }
                // Clearing the flag before EndReceive makes a second completion for the same
                // receive take the not-listening branch.
                _isReceiving = false;

                try
                {
                    int bytesReceived = _socket.EndReceive(ar, out var se);
                    if (se != SocketError.Success)
                    {
                        throw new CommunicationException($"{_usbNameIpAddress}: {se}");
                    }
                    // Zero bytes means the peer closed the connection, so no further receive is
                    // posted.
                    if (bytesReceived == 0)
                    {
                        return;
                    }
                    IncomingBufferIncomingPointer += bytesReceived;
                    // The write pointer wraps to 0 when it reaches the buffer end, for example 900
                    // + 100 in a 1000-byte buffer.
                    if (IncomingBufferIncomingPointer >= IncomingBuffer.Length)
                    {
                        IncomingBufferIncomingPointer -= IncomingBuffer.Length;
                    }
                    int receivedBytes;
                    // Pending bytes are write minus read, or with wrap-around write + (length −
                    // read); with write 0 and read 100 that is 900. Equal pointers count as a full
                    // buffer.
                    if (IncomingBufferIncomingPointer > IncomingBufferDataPointer)
                    {
                        receivedBytes = IncomingBufferIncomingPointer - IncomingBufferDataPointer;
                    }
                    else
                    {
                        receivedBytes = IncomingBufferIncomingPointer + (IncomingBuffer.Length - IncomingBufferDataPointer);
                    }
                    IncomingDataReceived(receivedBytes);

                    // Once all data has been taken, both pointers go back to 0 so the next receive
                    // can use the whole buffer in one piece.
                    if(IncomingBufferDataPointer == IncomingBufferIncomingPointer)
                    {
                        IncomingBufferDataPointer = 0;
                        IncomingBufferIncomingPointer = 0;
                    }

                    // Posting the next receive here keeps exactly one receive outstanding while
                    // the connection is open.
                    BeginReceive();
                }
                catch (ArgumentException argEx)
                {
                    Logger.Warning("CalraLin.Communication.CZCan", argEx.Message);
                }
            }
        }

        /// <summary>
        /// Sends synchronously and fails unless every byte was accepted; null or empty buffers are
        /// ignored.
        /// </summary>
        public override void SendData(byte[] buffer)
        {
            if (_socket == null)
            {
                throw new CommunicationException("Communication not opened".Localize());
            }
            if (buffer.IsNullOrEmpty())
            {
                return;
            }
            if (_socket.Send(buffer) < buffer.Length)
            {
                throw new CommunicationException("Error during sending data to device".Localize());
            }
        }

        /// <summary>
        /// Two addresses share a subnet when their masked network addresses are equal; a mask of a
        /// different address family gives false.
        /// </summary>
        private static bool IsInSameSubnet(IPAddress address, IPAddress address2, IPAddress subnetMask)
        {
            IPAddress network  = GetNetworkAddress(address, subnetMask);
            IPAddress network2 = GetNetworkAddress(address2, subnetMask);

            return network != null && network2 != null && network.Equals(network2);
        }
        /// <summary>
        /// Each address byte is ANDed with the mask byte; a byte C0 under mask FF stays C0, and a
        /// byte 14 under mask 00 becomes 0.
        /// </summary>
        private static IPAddress GetNetworkAddress(IPAddress address, IPAddress subnetMask)
        {
            byte[] ipAdressBytes = address.GetAddressBytes();
            byte[] subnetMaskBytes = subnetMask.GetAddressBytes();

            if (ipAdressBytes.Length != subnetMaskBytes.Length)
            {
                return null;
            }

            byte[] broadcastAddress = new byte[ipAdressBytes.Length];
            for (int i = 0; i < broadcastAddress.Length; i++)
            {
                broadcastAddress[i] = (byte)(ipAdressBytes[i] & (subnetMaskBytes[i]));
            }
            return new IPAddress(broadcastAddress);
        }
        /// <summary>
        /// True when any active IPv4 adapter has a non-loopback IPv4 address in the same subnet as
        /// ip; an unparsable ip gives false.
        /// </summary>
        public static bool IsAvailableSubnetFitting(string ip)
        {
            if (!IPAddress.TryParse(ip, out IPAddress targetIpAddress))
            {
                return false;
            }
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.OperationalStatus == OperationalStatus.Up && adapter.Supports(NetworkInterfaceComponent.IPv4))
                {
                    foreach (UnicastIPAddressInformation unicastIpAddressInformation in adapter.GetIPProperties().UnicastAddresses)
                    {
                        if (!IPAddress.IsLoopback(unicastIpAddressInformation.Address) &&
                            unicastIpAddressInformation.Address.AddressFamily != AddressFamily.InterNetworkV6)
                        {
                            if(IsInSameSubnet(targetIpAddress, unicastIpAddressInformation.Address, unicastIpAddressInformation.IPv4Mask))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the MTU of the first active local adapter on the same subnet as destIp, or 0
        /// when destIp cannot be parsed or no adapter matches.
        /// </summary>
        private static int GetMtu(string destIp)
        {
            if(!IPAddress.TryParse(destIp, out IPAddress targetIpAddress))
            {
                return 0;
            }
            foreach(NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if(adapter.OperationalStatus == OperationalStatus.Up && adapter.Supports(NetworkInterfaceComponent.IPv4))
                {
                    IPInterfaceProperties ipInterfaceProperties = adapter.GetIPProperties();
                    foreach(UnicastIPAddressInformation adapterUnicastIPAddressInformation in ipInterfaceProperties.UnicastAddresses)
                    {
                        if(!IPAddress.IsLoopback(adapterUnicastIPAddressInformation.Address) &&
                            adapterUnicastIPAddressInformation.Address.AddressFamily != AddressFamily.InterNetworkV6)
                        {
                            if(IsInSameSubnet(targetIpAddress, 
                                              adapterUnicastIPAddressInformation.Address, 
                                              adapterUnicastIPAddressInformation.IPv4Mask))
                            {
                                // Windows command
                                if (Framework.TargetPlatform == TargetPlatform.Windows)
                                {
                                    // On Windows, the netsh interface table is read first; the
                                    // adapter's IPv4 MTU property is the fallback used when netsh
                                    // cannot be started or no row matches.
                                    System.Diagnostics.Process netsh = new System.Diagnostics.Process()
                                    {
                                        StartInfo = new System.Diagnostics.ProcessStartInfo()
                                        {
                                            FileName = @"netsh.exe",
                                            Arguments = @"interface ipv4 show interfaces",
                                            UseShellExecute = false,
                                            RedirectStandardOutput = true,
                                            CreateNoWindow = true
                                        }
                                    };
                                    if (netsh.Start())
                                    {
                                        int mtuColumnIndex = -1;
                                        string adapetrName = adapter.Name.ToUpper().Trim();
                                        while (!netsh.StandardOutput.EndOfStream)
                                        {
                                            string line = netsh.StandardOutput.ReadLine();
                                            if (!string.IsNullOrWhiteSpace(line))
                                            {
                                                line = line.ToUpper().Trim();
                                                string[] splittedLine = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                                // The first non-blank line containing an "MTU" token
                                                // fixes the column; later lines are matched against
                                                // it.
                                                if (mtuColumnIndex < 0)
                                                {
                                                    for (int i = 0; i < splittedLine.Length; i++)
                                                    {
                                                        if (string.Compare(splittedLine[i], "MTU", true) == 0)
                                                        {
                                                            mtuColumnIndex = i;
                                                            break;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // The first row whose text contains the upper-cased
                                                    // adapter name and has a number in the MTU column
                                                    // wins, so a name that is part of another adapter's
                                                    // name can match that row as well.
                                                    if (line.Contains(adapetrName) && int.TryParse(splittedLine[mtuColumnIndex], out int mtu))
                                                    {
                                                        return mtu;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                return ipInterfaceProperties.GetIPv4Properties().Mtu;
                            }
                        }
                    }
                }
            }
            return 0;
        }
    }
}
