/*
 * Serves tag values over two TCP listeners: a control port where clients list, query and set tags
 * with text lines, and a status port that pushes "name=value" lines to connected clients.
 * GetOrCreateService shares one instance per address and port triple. A counted OnOpen/OnClose
 * pair starts and stops the listeners, the accept loops and the output-queue worker on the first
 * open and the last close only. Registered tags keep their latest value in _currentValues. Writes
 * and tag add/remove announcements go into a bounded queue that ProcessOutputQueue drains and
 * broadcasts to every status client, while sets from the control port update the stored value,
 * raise PropertyChanged and echo the result to the sender.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CALREFEN.Common;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Toolkit.Interfaces;

namespace CALREFEN.Toolkit.Composables
{
    public sealed class TcpTagMappedCommunicationService : TagMappedCommunicationServiceBase, IDisposable
    {
        /// <summary>
        /// Pseudo-tags used only to announce registrations and removals to status clients, as lines
        /// such as "__AddTag=Speed;RW;Double" or "__RemoveTag=Speed"; they are never stored in
        /// _currentValues.
        /// </summary>
        private static readonly TagMappedCommunicationTag AddTagMetaTag = new TagMappedCommunicationTag(null, "__AddTag", typeof(string), true);
        private static readonly TagMappedCommunicationTag RemoveTagMetaTag = new TagMappedCommunicationTag(null, "__RemoveTag", typeof(string), true);

        /// <summary>
        /// Process-wide registry of shared instances, guarded by locking the list itself; entries
        /// are never removed.
        /// </summary>
        private static List<TcpTagMappedCommunicationService> Services { get; } = new List<TcpTagMappedCommunicationService>();

        /// <summary>
        /// Reuses an instance only on an exact match of the address string and both ports, so two
        /// different spellings of one address yield separate instances.
        /// </summary>
        public static TcpTagMappedCommunicationService GetOrCreateService(string ipAddress, int controlPort, int statusPort)
        {
            lock(Services)
            {
                var service = Services.FirstOrDefault(x => x._ipAddress == ipAddress && x._controlPort == controlPort && x._statusPort == statusPort);
                if(service == null)
                {
                    service = new TcpTagMappedCommunicationService(ipAddress, controlPort, statusPort);
                    Services.Add(service);
                }

                return service;
            }
        }

        /// <summary>
        /// Accepted control-port clients mapped to a label used in log lines; locked on the
        /// dictionary whenever it changes.
        /// </summary>
        private readonly Dictionary<TcpClient, string> _controlClients = new Dictionary<TcpClient, string>();
        /// <summary>
        /// Accepted status-port clients, which are the broadcast targets of ProcessOutputQueue;
        /// same locking rule as the control clients.
        /// </summary>
        private readonly Dictionary<TcpClient, string> _statusClients = new Dictionary<TcpClient, string>();
        /// <summary>
        /// Replaced with a new queue on each first open and set to null on the last close;
        /// EnqueueNewTagValue checks for null before adding.
        /// </summary>
        private BlockingCollection<TagMappedCommunicationTagValue> _outputQueue = new BlockingCollection<TagMappedCommunicationTagValue>();
        /// <summary>
        /// Last known value for each registered tag name, locked on itself. Reads, control queries
        /// and the snapshot sent to new status clients all come from here.
        /// </summary>
        private readonly Dictionary<string, TagMappedCommunicationTagValue> _currentValues = new Dictionary<string, TagMappedCommunicationTagValue>();
        private readonly string _ipAddress;
        private readonly int _statusPort;
        private readonly int _controlPort;
        private readonly TcpListener _controlPortListener;
        private readonly TcpListener _statusPortListener;
        /// <summary>
        /// Number of outstanding opens; only the change from 0 to 1 and from 1 to 0 starts or stops
        /// anything.
        /// </summary>
        private int _openCount;
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// An address that fails to parse falls back to all interfaces with a warning; the
        /// listeners are created here but not started until OnOpen.
        /// </summary>
        internal TcpTagMappedCommunicationService(string ipAddress, int controlPort, int statusPort)
        {
            _ipAddress = ipAddress;
            _statusPort = statusPort;
            _controlPort = controlPort;

            if(!IPAddress.TryParse(ipAddress, out var address))
            {
                address = IPAddress.Any;

                Logger.Warning("TcpSocketProcessCommunicationService", $"Unable to parse ip address \"{ipAddress}\" binding to \"IPAddress.Any\"! ");
            }

            _controlPortListener = new TcpListener(new IPEndPoint(address, controlPort));
            _statusPortListener = new TcpListener(new IPEndPoint(address, _statusPort));
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Starts three long-running tasks that share one cancellation token: an accept loop for
        /// each listener and the output-queue worker.
        /// </summary>
        protected override void OnOpen()
        {
            if(Interlocked.Increment(ref _openCount) > 1)
                return;

            _cancellationTokenSource = new CancellationTokenSource();

            var cancelToken = _cancellationTokenSource.Token;
            _controlPortListener.Start();
            lock(_controlClients)
            {
                Task.Factory.StartNew(() => AcceptClients(_controlPortListener, HandleControlClient, _controlClients, cancelToken),
                    TaskCreationOptions.LongRunning);
            }

            _statusPortListener.Start();
            lock(_statusClients)
            {
                Task.Factory.StartNew(() => AcceptClients(_statusPortListener, HandleStatusClient, _statusClients, cancelToken),
                    TaskCreationOptions.LongRunning);
            }

            // A fresh queue is needed because OnClose set the field to null.
            _outputQueue = new BlockingCollection<TagMappedCommunicationTagValue>();
            Task.Factory.StartNew(() => ProcessOutputQueue(cancelToken), TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Cancelling the token ends the accept loops, the client handlers and the queue worker,
        /// and fires the callbacks registered per client that close each connection. Errors from
        /// stopping the listeners are swallowed.
        /// </summary>
        protected override void OnClose()
        {
            if(Interlocked.Decrement(ref _openCount) > 0)
                return;

            _cancellationTokenSource.Cancel();
            _outputQueue = null;
            try
            {
                _controlPortListener.Stop();
                lock(_controlClients)
                    _controlClients.Clear();
            }
            catch
            {
            }

            try
            {
                _statusPortListener.Stop();
                lock(_statusClients)
                    _statusClients.Clear();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stores default(T), for example 0 for int or null for string, so a read before any write
        /// yields that default; the tag is then announced with its type.
        /// </summary>
        protected override void OnRegisterTag<T>(TagMappedCommunicationTag tag)
        {
            lock(_currentValues)
            {
                _currentValues[tag.Name] = new TagMappedCommunicationTagValue(tag, default(T));
                EnqueueNewTagValue(AddTagMetaTag, FormatTagInfo(tag, true));
            }
        }

        /// <summary>
        /// A removal is announced only when the tag was known.
        /// </summary>
        protected override void OnUnregisterTag(string tagName)
        {
            lock(_currentValues)
            {
                if(_currentValues.ContainsKey(tagName))
                {
                    _currentValues.Remove(tagName);
                    EnqueueNewTagValue(RemoveTagMetaTag, tagName);
                }
            }
        }

        /// <summary>
        /// Converts the stored value to T with the invariant culture, so a stored "3.5" read as
        /// double gives 3.5. A missing tag or a null value gives default(T), and refresh has no
        /// effect.
        /// </summary>
        protected override T OnReadTag<T>(TagMappedCommunicationTag tag, bool refresh)
        {
            lock(_currentValues)
            {
                if(_currentValues.TryGetValue(tag.Name, out var value) && value.Value != null)
                    return (T)Convert.ChangeType(value.Value, typeof (T), CultureInfo.InvariantCulture);
            }

            return default(T);
        }

        /// <summary>
        /// The value is always stored, but it is queued only while a status client is connected;
        /// clients that connect later still receive it through the snapshot in HandleStatusClient.
        /// </summary>
        protected override void OnWriteTag(TagMappedCommunicationTag tag, object value)
        {
            lock(_currentValues)
                _currentValues[tag.Name] = new TagMappedCommunicationTagValue(tag, value);

            lock(_statusClients)
            {
                if(_statusClients.Count == 0)
                    return;
            }

            EnqueueNewTagValue(tag, value);
        }

        /// <summary>
        /// If an add takes the count past 1000, one item is taken from the front, which drops the
        /// oldest pending update.
        /// </summary>
        private void EnqueueNewTagValue(TagMappedCommunicationTag tag, object value)
        {
            if(_outputQueue == null)
                return;

            _outputQueue.Add(new TagMappedCommunicationTagValue(tag, value));

            if(_outputQueue.Count > 1000)
                _outputQueue.TryTake(out _);
        }

        /// <summary>
        /// Runs until cancellation. A failed accept yields null and the loop simply re-checks the
        /// token; other errors are logged, followed by a one-second pause unless the loop is
        /// cancelling.
        /// </summary>
        private static void AcceptClients(TcpListener listener, Action<TcpClient, CancellationToken> clientHandler, Dictionary<TcpClient, string> clients,
                                          CancellationToken cancelToken)
        {
            while(!cancelToken.IsCancellationRequested)
            {
                try
                {
                    var client = TryAcceptTcpClient(listener);
                    if(client == null)
                        continue;

                    // Registering on the token makes a later cancellation remove and close this
                    // client.
                    cancelToken.Register(() => OnCancelRequest(client, clients));

                    var endPoint = client.Client.LocalEndPoint.ToString();
                    Logger.Information($"Client connected: {endPoint}");

                    lock(clients)
                        clients.Add(client, endPoint);

                    // Each client gets its own handler task, started with the shared token.
                    Task.Factory.StartNew(() => clientHandler(client, cancelToken), cancelToken);
                }
                catch(Exception exception)
                {
                    if(!cancelToken.IsCancellationRequested)
                    {
                        Logger.Error($"Error while accepting TCP client: {exception}");
                        Thread.Sleep(1000);
                    }
                }
            }
        }

        /// <summary>
        /// Turns any accept failure, including the one raised when the listener is stopped, into
        /// null; the attribute stops the debugger from stepping into it.
        /// </summary>
        [DebuggerStepThrough]
        private static TcpClient TryAcceptTcpClient(TcpListener listener)
        {
            TcpClient client;
            try
            {
                client = listener.AcceptTcpClient();
            }
            catch
            {
                client = null;
            }

            return client;
        }

        /// <summary>
        /// Looks up the label before removing the client; the label is "?" when the client was
        /// already removed, for example by a failed send followed by cancellation. Errors while
        /// closing are logged as warnings.
        /// </summary>
        private static void OnCancelRequest(TcpClient client, Dictionary<TcpClient, string> clients)
        {
            // Close the TCP client
            try
            {
                string endPoint;
                lock(clients)
                {
                    endPoint = clients.ContainsKey(client) ? clients[client] : "?";
                    clients.Remove(client);
                }

                Logger.Information("TcpSocketProcessCommunicationService", $"Client was disconnected: {endPoint}");

                client.Close();
                client.Dispose();
            }
            catch(Exception exception)
            {
                Logger.Warning("TcpSocketProcessCommunicationService", $"Error while closing client: {exception.Message}");
            }
        }

        /// <summary>
        /// Reads lines until cancellation or disconnect. A line that parses as "name=value" for a
        /// known tag is a set; any other line is handled as a command.
        /// </summary>
        private void HandleControlClient(TcpClient client, CancellationToken cancelToken)
        {
            using(var reader = new StreamReader(client.GetStream()))
            {
                try
                {
                    while(!cancelToken.IsCancellationRequested)
                    {
                        var line = reader.ReadLine();
                        // ReadLine returns null at end of stream; the IsConnected extension
                        // decides whether to keep reading or to leave the loop.
                        if(line == null)
                        {
                            if(client.Client.IsConnected())
                                continue;

                            break;
                        }

                        Logger.Trace($"TcpSocketProcessCommunicationService ({_controlPort})", $"RECV << \"{line}\"");

                        var input = ParseInput(line);
                        if(input == null)
                            HandleControlCommand(line, client);
                        else
                            HandleSetTagCommand(input, client);
                    }
                }
                catch(Exception exception)
                {
                    if(!cancelToken.IsCancellationRequested)
                    {
                        Logger.Error("TcpSocketProcessCommunicationService", $"Error while handling TCP control client on local port {_controlPort}: {exception}");
                        Thread.Sleep(1000);
                    }
                }
            }

            // After the loop ends for any reason, the client is removed from the control list and
            // closed.
            OnCancelRequest(client, _controlClients);
        }

        /// <summary>
        /// Read-only tags are refused. For a writable tag the value is stored, PropertyChanged is
        /// raised with the tag name, and "name=value\r\n" is echoed to the sender; nothing is
        /// queued for status clients here.
        /// </summary>
        private void HandleSetTagCommand(TagMappedCommunicationTagValue input, TcpClient client)
        {
            if(input.Tag.IsWriteable)
            {
                lock(_currentValues)
                    _currentValues[input.Tag.Name] = input;
                OnPropertyChanged(input.Tag.Name);

                var line = GetFormattedLineOutput(input);
                SendToClient(client, _controlClients, line);
            }
            else
                SendToClient(client, _controlClients, $"FAILED: Tag is not writable{Environment.NewLine}");
        }

        /// <summary>
        /// For example, "LIST --withTypes -withHeader" splits on spaces and tabs, and trimming the
        /// leading '-' and '/' yields "withTypes" and "withHeader". The reply is "-LIST-", an
        /// optional header row, one line per tag and "-END-".
        /// </summary>
        private void HandleControlCommand(string line, TcpClient client)
        {
            if(line.StartsWith("LIST", StringComparison.Ordinal))
            {
                var options = line.Substring("LIST".Length).Split(' ', '\t').Select(x => x.TrimStart('-', '/')).ToList();
                var hasTypes = options.Contains("withTypes");
                var hasHeader = options.Contains("withHeader");

                if(options.Contains("help") || options.Contains("?"))
                {
                    SendToClient(client, _controlClients, $"Following options for LIST command are available:{Environment.NewLine}");
                    SendToClient(client, _controlClients, $"-withHeader - Header row for tag list{Environment.NewLine}");
                    SendToClient(client, _controlClients, $"-withTypes  - Type column in tag list{Environment.NewLine}");
                    SendToClient(client, _controlClients, $"-help or -? - Show this help{Environment.NewLine}");

                    SendToClient(client, _controlClients, $"Options can be preceeded alternatively with / or --.{Environment.NewLine}");
                }
                else
                {
                    SendToClient(client, _controlClients, $"-LIST-{Environment.NewLine}");

                    if(hasHeader)
                        SendToClient(client, _controlClients, $"Name;ReadWrite{(hasTypes ? ";Type" : string.Empty)}{Environment.NewLine}");

                    foreach(var tagInfo in Tags)
                    {
                        var formattedTagInfo = FormatTagInfo(tagInfo.Value, hasTypes);
                        SendToClient(client, _controlClients, $"{formattedTagInfo}{Environment.NewLine}");
                    }

                    SendToClient(client, _controlClients, $"-END-{Environment.NewLine}");
                }

                return;
            }

            // Any other line is treated as a query: the text before the first '?' is the tag name,
            // so "Speed?" and "Speed" both answer "Speed=value". An unknown name falls through to
            // the FAILED reply.
            try
            {
                var tagName = line.Split('?').First();
                lock(_currentValues)
                {
                    if(_currentValues.TryGetValue(tagName, out var value))
                    {
                        var output = GetFormattedLineOutput(value);
                        SendToClient(client, _controlClients, output);
                        return;
                    }
                }
            }
            catch(Exception exception)
            {
                Logger.Trace("TcpSocketProcessCommunicationService", $"Unable to parse input to command: {exception.GetWellFormatedExceptionTree()}");
            }

            SendToClient(client, _controlClients, $"FAILED: Command not supported{Environment.NewLine}");
        }

        /// <summary>
        /// For example, a writable double[] tag "Pos" with types gives "Pos;RW;Double[]", and a
        /// read-only int tag "Count" gives "Count;R" without types or "Count;R;Int32" with them.
        /// </summary>
        private static string FormatTagInfo(TagMappedCommunicationTag tag, bool withType)
        {
            var typeName = tag.Type.IsArray ? $"{tag.Type.GetElementType().Name}[]" : tag.Type.Name;
            var formattedTagInfo = $"{tag.Name};{(tag.IsWriteable ? "RW" : "R")}{(withType ? $";{typeName}" : string.Empty)}";
            return formattedTagInfo;
        }

        /// <summary>
        /// Splits at the first '=', so "Mode=\"a=b\"" gives the name Mode and the value a=b once
        /// the surrounding quotes are removed. Arrays are read as JSON, such as "[1,2]", and
        /// scalars go through Convert.ChangeType with the invariant culture. An unknown name or any
        /// conversion error returns null, so the line is then handled as a command.
        /// </summary>
        private TagMappedCommunicationTagValue ParseInput(string line)
        {
            if(line == null)
                return null;

            try
            {
                var parts = line.Split('=');
                if(parts.Length < 2)
                    return null;

                var tagName = parts.First();
                var valueText = line.Substring(tagName.Length + 1);
                if(Tags.TryGetValue(tagName, out var tag))
                {
                    if(valueText.StartsWith("\"", StringComparison.Ordinal) && valueText.EndsWith("\"", StringComparison.Ordinal))
                        valueText = valueText.Substring(1, valueText.Length - 2);

                    object value;
                    if(tag.Type.IsArray)
                        value = JsonConvert.DeserializeObject(valueText, tag.Type);
                    else
                        value = Convert.ChangeType(valueText, tag.Type, CultureInfo.InvariantCulture);

                    return new TagMappedCommunicationTagValue(tag, value);
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Sends one snapshot of all current values when the client connects; later updates reach
        /// it only through ProcessOutputQueue, because this handler never reads from the client.
        /// </summary>
        private void HandleStatusClient(TcpClient client, CancellationToken cancelToken)
        {
            try
            {
                lock(_currentValues)
                {
                    foreach(var valueItem in _currentValues)
                    {
                        var output = GetFormattedLineOutput(valueItem.Value);
                        SendToClient(client, _statusClients, output);
                    }
                }
            }
            catch(Exception exception)
            {
                if(!cancelToken.IsCancellationRequested)
                {
                    Logger.Error("TcpSocketProcessCommunicationService", $"Error while handling TCP status client on local port {_statusPort}: {exception}");
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Ends when TakeStatusOutputItem returns null on cancellation. The client list is copied
        /// under the lock, because a failed send removes clients from _statusClients while the loop
        /// is running.
        /// </summary>
        private void ProcessOutputQueue(CancellationToken cancelToken)
        {
            while(!cancelToken.IsCancellationRequested)
            {
                var output = TakeStatusOutputItem(cancelToken);
                if(output == null)
                    break;

                var statusOutput = GetFormattedLineOutput(output);
                List<TcpClient> clients;
                lock(_statusClients)
                    clients = _statusClients.Keys.ToList();

                foreach(var client in clients)
                    SendToClient(client, _statusClients, statusOutput);
            }
        }

        /// <summary>
        /// Blocks with no timeout (-1) until an item arrives or the token is cancelled;
        /// cancellation is logged and returns null.
        /// </summary>
        [DebuggerStepThrough]
        private TagMappedCommunicationTagValue TakeStatusOutputItem(CancellationToken cancelToken)
        {
            try
            {
                if(_outputQueue.TryTake(out var item, -1, cancelToken))
                    return item;
            }
            catch(OperationCanceledException)
            {
                Logger.Information($"{GetType().Name} Task canceled.");
            }

            return null;
        }

        /// <summary>
        /// Locking on the client keeps writes from the queue worker and the handlers from
        /// interleaving on one socket. A short send or a SocketException removes and closes the
        /// client.
        /// </summary>
        private static void SendToClient(TcpClient client, Dictionary<TcpClient, string> clients, string line)
        {
            lock(client)
            {
                clients.TryGetValue(client, out var endPoint);

                Logger.Trace("TcpSocketProcessCommunicationService (" + endPoint + ")", "SEND >> \"" + line.TrimEnd() + "\"");

                var bytes = System.Text.Encoding.UTF8.GetBytes(line);
                try
                {
                    if(client.Client.Send(bytes) != bytes.Length)
                    {
                        Logger.Error("TcpSocketProcessCommunicationService", $"Could not send all bytes to client {endPoint}, aborting connection! Content was \"{line}\"");
                        OnCancelRequest(client, clients);
                    }
                }
                catch(SocketException)
                {
                    Logger.Error("TcpSocketProcessCommunicationService", $"Could not send all bytes to client {endPoint}, aborting connection! Content was \"{line}\"");
                    OnCancelRequest(client, clients);
                }
            }
        }

        /// <summary>
        /// Lines end with CRLF on every platform, and a null value prints as "name=".
        /// </summary>
        private static string GetFormattedLineOutput(TagMappedCommunicationTagValue statusOutput)
        {
            var value = statusOutput.Value;
            if(value?.GetType().IsEnum == true)
            {
                // type cast enums to their underlying type, to prevent string serialization
                var valueType = value.GetType().GetEnumUnderlyingType();
                // An enum value with an int underlying type and numeric value 2 therefore prints
                // as "Mode=2".
                if(valueType == typeof (byte))
                    value = (byte)value;
                else if(valueType == typeof(sbyte))
                    value = (sbyte)value;
                else if(valueType == typeof(short))
                    value = (short)value;
                else if(valueType == typeof (ushort))
                    value = (ushort)value;
                else if(valueType == typeof (int))
                    value = (int)value;
                else if(valueType == typeof (uint))
                    value = (uint)value;
                else if(valueType == typeof (long))
                    value = (long)value;
                else if(valueType == typeof (ulong))
                    value = (ulong)value;
            }

            // An array becomes JSON, so new[] { 1.5, 2.0 } is sent as "[1.5,2.0]".
            if(value?.GetType().IsArray == true)
                value = JsonConvert.SerializeObject(value);

            return string.Format(CultureInfo.InvariantCulture, "{0}={1}\r\n", statusOutput.Tag.Name, value);
        }
    }
}
