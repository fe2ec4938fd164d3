/*
 * Relays raw bytes between a local TCP client and a remote port, which the settings make either a
 * TCP endpoint or the USB port client. OnInit starts a listener and a background accept loop. For
 * each incoming client, the loop opens the remote side and starts two polling copy tasks, one per
 * direction. It waits until the connection ends, then closes both sides and raises the end event,
 * so it handles one connection at a time. OnDeinit cancels the shared token source and waits a
 * bounded time for the loop.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Linq;
using System.Threading.Tasks;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Network.Forwarding
{
    /// <summary>
    /// Forwards TCP traffic between a TCP and USB connection
    /// </summary>
    public class PortForwardingService : InitializableBase
    {
        /// <summary>
        /// Milliseconds each Wait gives a task to finish after cancellation; a task still running
        /// afterwards is left running, not aborted.
        /// </summary>
        private const int TaskFinishTimeout = 5000;

        private readonly IPortForwardingSettings _settings;
       
        private CancellationTokenSource _cancellationTokenSource;
        private Task _acceptTask;
        private TcpListener _listener;

        /// <summary>
        /// Event that is fired when an incoming connection was startet
        /// </summary>
        public event EventHandler IncomingConnectionStart;

        private void InvokeIncomingConnectionStart()
        {
            IncomingConnectionStart?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Event that is fired when an incoming connection was stopped
        /// </summary>
        public event EventHandler IncomingConnectionEnd;

        private void InvokeIncomingConnectionEnd()
        {
            IncomingConnectionEnd?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Constructs a new PortForwardingService instance
        /// </summary>
        /// <param name="settings"> instance of <see cref="IPortForwardingSettings"/></param>
        public PortForwardingService(IPortForwardingSettings settings)
        {
            _settings = settings;
        }

        /// <inheritdoc />
        protected override bool OnInit()
        {
            try
            {
                _cancellationTokenSource = new CancellationTokenSource();

                // With no remote type configured, the service reports success but never listens.
                // _acceptTask then stays null, which OnDeinit checks.
                if(_settings.RemoteType == PortForwardingType.Unknown)
                    return true;

                _listener = new TcpListener(_settings.LocalEndPoint);
                // Backlog of 10 pending connections; while one connection is being forwarded,
                // further attempts beyond this may be refused.
                _listener.Start(10);

                // Any exception while starting, such as the endpoint already being in use, makes
                // OnInit return false.
                _acceptTask = Task.Factory.StartNew(AcceptTask);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <inheritdoc />
        protected override void OnDeinit()
        {
            // Null when OnInit skipped listening or failed before the task started.
            if (_acceptTask == null)
                return;

            _cancellationTokenSource.Cancel();
            _acceptTask.Wait(TaskFinishTimeout);
            _acceptTask = null;
            _listener.Stop();
        }

        private void AcceptTask()
        {
            while (!_cancellationTokenSource.IsCancellationRequested)
            {
                try
                {
                    if (!_listener.Pending())
                    {
                        Thread.Sleep(1);
                        continue;
                    }

                    // Start and end events are paired: every iteration past the Pending check
                    // reaches InvokeIncomingConnectionEnd, even after a failure.
                    InvokeIncomingConnectionStart();

                    IPortClient remotePortClient;
                    if (_settings.RemoteType == PortForwardingType.Tcp)
                        remotePortClient = new TcpPortClient(_settings.RemoteEndPoint);
                    else
                        remotePortClient = new UsbPortClient();
                    // The remote side is opened before the local client is accepted. If opening
                    // fails, the pending client is accepted and closed so it does not stay pending
                    // and retrigger the loop, and the outer catch swallows the rethrown error.
                    try { remotePortClient.Open(); }
                    catch
                    {
                        _listener.AcceptTcpClient().Close();
                        throw;
                    }

                    var localClient = _listener.AcceptTcpClient();
                    var localPortClient = new TcpPortClient(localClient);

                    var connectionTokenSource = new CancellationTokenSource();

                    // Both tasks share connectionTokenSource. The first reads from the local
                    // client and sends to the remote one, the second does the reverse, and an
                    // error in either cancels both.
                    var remote2LocalTask = Task.Factory.StartNew(() => ForwardTask(connectionTokenSource, localPortClient, remotePortClient), connectionTokenSource.Token);
                    var local2RemoteTask = Task.Factory.StartNew(() => ForwardTask(connectionTokenSource, remotePortClient, localPortClient), connectionTokenSource.Token);

                    // Waits until the service stops, a copy task fails, or the local TCP
                    // connection is no longer Established in the OS connection table.
                    while(!_cancellationTokenSource.IsCancellationRequested && !connectionTokenSource.IsCancellationRequested && IsActive(localClient))
                        Thread.Sleep(1);

                    // Cancelling here also ends the copy tasks when the wait ended through
                    // shutdown or because the local client dropped.
                    connectionTokenSource.Cancel();
                    remote2LocalTask.Wait(TaskFinishTimeout);
                    local2RemoteTask.Wait(TaskFinishTimeout);

                    // Close errors are ignored so the end event still fires.
                    try { localPortClient.Close(); }
                    catch { }
                    try { remotePortClient.Close(); }
                    catch { }
                }
                catch { }
                InvokeIncomingConnectionEnd();
            }
        }

        /// <summary>
        /// Polls receivePort every millisecond and copies each received buffer to sendPort. Any
        /// receive or send exception cancels the shared source, which stops this loop, the opposite
        /// task and the wait in AcceptTask.
        /// </summary>
        private static void ForwardTask(CancellationTokenSource cancellationTokenSource, IPortClient receivePort, IPortClient sendPort)
        {
            while (!cancellationTokenSource.IsCancellationRequested)
            {
                try
                {
                    if (!receivePort.Available)
                    {
                        Thread.Sleep(1);
                        continue;
                    }

                    var receiveBuffer = receivePort.Receive();
                    sendPort.Send(receiveBuffer);
                }
                catch { cancellationTokenSource.Cancel(); }
            }
        }

        /// <summary>
        /// Matches both endpoints of the accepted socket against the system's active TCP
        /// connections. It returns true only if at least one match is in the Established state.
        /// </summary>
        private static bool IsActive(TcpClient client)
        {
            return System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections()
                .Where(x => x.LocalEndPoint.Equals(client.Client.LocalEndPoint) && x.RemoteEndPoint.Equals(client.Client.RemoteEndPoint)).Any(x => x.State == System.Net.NetworkInformation.TcpState.Established);
        }
    }
}
