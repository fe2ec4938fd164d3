/*
 * Handles one exchange with a ZPL printer. Without a debug output path it uses a TCP connection;
 * with one, an appending file writer stands in for the printer. Send writes commands as ASCII and
 * flushes them. GetVar sends a getvar command and reads the quoted reply, or returns fixed sizes
 * in simulation. ZplPrinter disposes each instance after a single use.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.IO;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;
using System.Globalization;

namespace CALREFEN.Driver.Printer.Zpl
{
    public sealed class ZplPrinterConnection : IDisposable
    {
        private readonly bool _sim;
        private readonly TcpClient _socket;
        private readonly StreamReader _reader;
        private readonly StreamWriter _writer;

        /// <summary>
        /// Static, so replacing it affects every later connection; the default opens the file,
        /// creating it if needed, and appends.
        /// </summary>
        public static Func<string, Stream> CreateDebugOutputStream { get; set; } = DefaultCreateDebugOutputStream;
        private static Stream DefaultCreateDebugOutputStream(string path) => File.Open(path, FileMode.Append);

        public ZplPrinterConnection(string address, int port, string debugOutputPath)
        {
            _sim = !string.IsNullOrWhiteSpace(debugOutputPath);
            if (!_sim)
            {
                _socket = new TcpClient(address, port);
                // Both wrap the same network stream with leaveOpen, so only disposing the socket
                // closes it.
                _reader = new StreamReader(_socket.GetStream(), Encoding.ASCII, detectEncodingFromByteOrderMarks: false, bufferSize: -1, leaveOpen: true);
                _writer = new StreamWriter(_socket.GetStream(), Encoding.ASCII, bufferSize: -1, leaveOpen: true);
            }
            else
            {
                _writer = new StreamWriter(CreateDebugOutputStream(debugOutputPath), Encoding.ASCII);
                _reader = null;
            }
        }

        public void Dispose()
        {
            _reader?.Dispose();
            _writer?.Dispose();
            _socket?.Dispose();
        }

        public int GetLabelWidth()
        {
            return GetIntVar("ezpl.print_width");
        }
        public int GetLabelHeight()
        {
            return GetIntVar("zpl.label_length");
        }

        /// <summary>
        /// The command is sent in both modes, so simulation logs it to the file. A real reply must
        /// open with a double quote, and the characters up to the next quote are returned: "560"
        /// yields 560. End of stream before the closing quote throws. In simulation, names other
        /// than the two size variables give 0.
        /// </summary>
        public string GetVar(string name)
        {
            Send("! U1 getvar \"" + name + "\" ");
            if (_sim)
            {
                switch (name)
                {
                    case "ezpl.print_width":
                        return "560";
                    case "zpl.label_length":
                        return "400";
                    default:
                        return "0";
                }
            }
            else
            {
                // An immediate end of stream (-1) becomes a non-quote character and is reported as
                // an unexpected start.
                var first = (char)_reader.Read();
                if (first != '"')
                {
                    throw new DataServiceException("Unexpected output start.");
                }
                var sb = new StringBuilder();
                while (true)
                {
                    var read = _reader.Read();
                    if (read < 0)
                    {
                        throw new DataServiceException("Unexpected output end.");
                    }
                    var next = (char)read;
                    if (next == '"')
                    {
                        break;
                    }
                    sb.Append(next);
                }
                return sb.ToString();
            }
        }
        public int GetIntVar(string name)
        {
            return int.Parse(GetVar(name), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Flushing puts each command on the wire before any reply is read; simulation adds a
        /// newline so each command sits on its own line.
        /// </summary>
        public void Send(string command)
        {
            _writer.Write(command);
            if (_sim)
            {
                _writer.WriteLine();
            }
            _writer.Flush();
        }
    }
}
