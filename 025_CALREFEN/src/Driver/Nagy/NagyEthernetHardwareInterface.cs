/*
 * Carries NAGY command traffic over one TCP connection as ASCII text lines. PostSubcomponentsInit
 * opens the connection to IpAddress and PortNumber and creates the reader and writer;
 * PreSubcomponentsDeInit closes them, and the other methods need an open connection. Send writes a
 * command, and the read methods consume responses: one line, one line to discard, every line until
 * a quiet period, whatever is buffered, or characters up to an echo. Send, SkipLine and
 * WaitForEcho return the interface itself, so calls can be chained in protocol order. All reads
 * and writes on the streams happen under _syncLock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using CALREFEN.Babel;
using CALREFEN.Composables;
using CALREFEN.Driver.Collections;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver;

namespace CALREFEN.Driver.Nagy
{
    [ComposableType(ComposableKind.HardwareInterface, "NAGY Ethernet Interface")]
    public class NagyEthernetHardwareInterface : ParameterizableBase, INagySerialHardwareInterface
    {
        /// <summary>
        /// Created anew on each PostSubcomponentsInit; both streams below wrap its network stream.
        /// </summary>
        private TcpClient _tcpClient;
        private StreamReader _inputStream;
        private StreamWriter _outputStream;

        /// <summary>
        /// Gets and sets the IP address.
        /// </summary>
        [Property("ipaddress", "IP address", "Hardware Reference", "NagyEthernetHardwareInterface.IPAddress.Description", "192.168.0.22")]
        public string IpAddress { get; set; }

        /// <summary>
        /// Gets and sets the port number.
        /// </summary>
        [Property("NagyEthernetHardwareInterface.PortNumber", "Port number", "Hardware Reference", "NagyEthernetHardwareInterface.PortNumber.Description", 5000u)]
        public uint PortNumber { get; set; }


        /// <summary>
        /// Serializes connect, close and stream operations, so a send and a read from different
        /// threads do not interleave on the stream.
        /// </summary>
        private readonly object _syncLock = new object();

       
        public NagyEthernetHardwareInterface()
        {
            Name = "NAGY Hardware Interface";
        }

        public override void PreSubcomponentsInit()
        {
        }

        public override bool PostSubcomponentsInit()
        {
            try
            {
                lock (_syncLock)
                {
                    // IPv4 only; IPAddress.Parse throws on a malformed address, which ends in the
                    // NotInitializedException below.
                    _tcpClient = new TcpClient(AddressFamily.InterNetwork);
                    _tcpClient.Connect(new IPEndPoint(IPAddress.Parse(IpAddress), (int)PortNumber));
                    _tcpClient.NoDelay = true;
                    // Reads wait at most 5000 ms; ReceiveMultipleLines swaps this value
                    // temporarily.
                    _tcpClient.ReceiveTimeout = 5000;
                    _inputStream = new StreamReader(_tcpClient.GetStream(), Encoding.ASCII);
                    // AutoFlush pushes each WriteLine onto the socket at once, so a command is not
                    // held back in the writer's buffer.
                    _outputStream = new StreamWriter(_tcpClient.GetStream(), Encoding.ASCII) { AutoFlush = true };
                    return true;
                }
            }
            catch (Exception f)
            {
                var s = f as System.Net.Sockets.SocketException;
                // A refused connection gets its own localizable message; any other failure,
                // including a bad address, is reported with the endpoint and the original message.
                if (s != null && s.SocketErrorCode == SocketError.ConnectionRefused)
                {
                    throw new LocalizableException(s, "ERR_NAGY_CONNECTION_REFUSED {0}", new object[]{Name});
                }

                throw new NotInitializedException(string.Format("Could not open connection to '{0}:{1}' for communication: {2}", IpAddress, PortNumber, f.Message), UniqueID);
            }
        }

        public override void PreSubcomponentsDeInit()
        {
            try
            {
                lock (_syncLock)
                {
                    // The null checks let this run after a failed or missing init; failures are
                    // only logged, so deinitialization goes on.
                    _tcpClient?.Close();
                    _inputStream?.Dispose();
                    _outputStream?.Dispose();
                }
            }
            catch (Exception e)
            {
                Logger.Error(Name, $"Error while closing client connection: {e.Message}");
            }
        }
        
        public string ReceiveSingle()
        {
            // A TimeoutException becomes a timeout DataServiceException without an inner
            // exception; any other failure is wrapped together with its cause.
            try
            {
                lock (_syncLock)
                {
                    return _inputStream.ReadLineWithSingleBreak();
                }
            }
                catch (TimeoutException)
                {
                    throw new DataServiceException(UniqueID, string.Format("Timeout while reading on interface!", new object[0]), this.Name, null);
                }
                catch (Exception e)
                {
                    throw new DataServiceException(UniqueID, string.Format("Error while reading on interface!", new object[0]), this.Name, e);
                }
            
        }

        public INagySerialHardwareInterface Send(string command)
        {
            try
            {
                lock (_syncLock)
                {
                    // WriteLine appends the writer's newline to the command before it is flushed.
                    _outputStream.WriteLine(command);
                    return this;
                }
            }
            catch (Exception ee)
            {
                throw new DataServiceException(UniqueID, string.Format("Error while sending command '{0}' to interface!", command), this.Name, ee);
            }
        }

        /// <summary>
        /// Skip one response
        /// </summary>
        public INagySerialHardwareInterface SkipLine()
        {
            try
            {
                lock (_syncLock)
                {
                    // Reads and drops one response line, leaving the next line for the following
                    // read.
                    _inputStream.ReadLineWithSingleBreak();
                    return this;
                }
            }
                catch (TimeoutException)
                {
                    throw new DataServiceException(UniqueID, string.Format("Timeout while reading on interface!", new object[0]), this.Name, null);
                }
                catch (Exception e)
                {
                    throw new DataServiceException(UniqueID, string.Format("Error while reading on interface!", new object[0]), this.Name, e);
                }
            
        }

        /// <summary>
        /// Reads a multiple lines response until the given timeout elapses.
        /// </summary>
        public IEnumerable<string> ReceiveMultipleLines(int timeoutMs)
        {
            var ret = new List<string>();

            // The normal timeout is saved here and restored in finally, so later reads wait the
            // usual time again.
            var to = _tcpClient.ReceiveTimeout;
            try
            {
                lock (_syncLock)
                {
                    _tcpClient.ReceiveTimeout = timeoutMs;
                    // The loop only ends by an exception. A timeout or IOException means the
                    // device has stopped sending, and the lines gathered so far are returned; any
                    // other error is rethrown wrapped. Example: with timeoutMs 500, three lines
                    // followed by 500 ms of silence return those three lines.
                    while (true)
                        ret.Add(_inputStream.ReadLineWithSingleBreak());
                }
            }
            catch (TimeoutException)
            {
                // done
            }
            catch (IOException)
            {
                // done
            }
            catch (Exception e)
            {
                throw new DataServiceException(UniqueID, string.Format("Error while reading on interface!", new object[0]), this.Name, e);

            }
            finally
            {
                _tcpClient.ReceiveTimeout = to;
            }

            return ret;
        }

        public void DiscardBufferedData()
        {
            lock (_syncLock)
            {
                StringBuilder dump = new StringBuilder();
                // Reads and drops characters as long as Peek reports more input.
                while (_inputStream.Peek() >= 0)
                {
                    dump.Append((char)_inputStream.Read());
                }
            }
        }

        public INagySerialHardwareInterface WaitForEcho(string echo)
        {
            lock (_syncLock)
            {
                var dump = new StringBuilder();
                // Example: for echo "SET" the loop reads until the text so far ends in "SET\r", so
                // anything received before the echo is dropped as well.
                while (!dump.ToString().EndsWith(echo + "\r"))
                {
                    var c = _inputStream.Read();
                    // Read returns -1 only at end of stream, that is when the connection has
                    // closed.
                    if (c < 0)
                    {
                        throw new DataServiceException(UniqueID, string.Format("Connection closed while waiting for echo '{0}'!", echo), this.Name, null);
                    }
                    dump.Append((char)c);
                }
                return this;
            }
        }
    }
}
