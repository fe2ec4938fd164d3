/*
 * Talks to a device over a serial port with a framed binary protocol. Each command goes out as a
 * DLE STX … DLE ETX telegram in which every DLE and CR byte is escaped by a leading DLE. Answer
 * telegrams are read back, unescaped, checked against the command's numbers and handed to the
 * command. ExecuteCmd is the entry point: it alternates SendCan29Msg and ReceiveCan29Msg until the
 * command has nothing left to send or a receive fails. Both read helpers share one receive buffer,
 * a read offset and a fill count, and each answer resets them. Open must come first, and Close
 * restores the initial baud rate before the port is released.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using CALREFEN.Common.Logging;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia
{
    /// <summary>
    /// Serial counterpart to the other device communication services; it keeps its own receive
    /// buffer and does no background reading, so data only arrives while ReceiveCan29Msg is waiting
    /// for an answer.
    /// </summary>
    public class Rs232DeviceComService : IDeviceComService
    {
        private const int _libUsbReadBufferSize = 8192;
        private const int _readBufferSize = 32768;
        /// <summary>
        /// Framing bytes: a telegram starts with DLE STX and ends with DLE ETX, and inside it a DLE
        /// marks the following byte as literal data.
        /// </summary>
        private static byte DLE = 0x10;
        private static byte STX = 0x02;
        private static byte ETX = 0x03;
        /// <summary>
        /// CR is escaped like DLE when sending, so a raw CR never appears inside the payload on the
        /// line.
        /// </summary>
        private static byte CR = 0x0D;
        /// <summary>
        /// Destination address used by the commands this class builds itself: the scan probe and
        /// the baud rate switch.
        /// </summary>
        private static byte _destAddr = 0X80;

        private SerialPort _serialPort;
        /// <summary>
        /// Raw bytes taken from the port, still with their escape DLEs; _readOffset is the next
        /// unread index and _receivedBytes is how far the buffer is filled.
        /// </summary>
        private byte[] _receiveBuffer;
        private int _receivedBytes;
        private int _readOffset;
        /// <summary>
        /// Timeout in ms 
        /// </summary>
        public int TimeoutMs { get; set; }

        /// <summary>
        /// Max. size of a packet in bytes 
        /// </summary>
        public int MaximumTransmissionUnit { get; set; }

        /// <summary>
        /// Written into the PID byte of every outgoing header.
        /// </summary>
        private short ProcessID => 0x11;
        public int BaudrateWork { get; set; }
        public int BaudrateInitial { get; set; }

        public bool IsOpen => _serialPort.IsOpen;

        /// <summary>
        /// The defaults make a new instance open at 115200 baud and then switch to 921600 with
        /// 64-byte packets until the caller changes them.
        /// </summary>
        public Rs232DeviceComService()
        {
            TimeoutMs = 1000;
            _serialPort = new SerialPort();
            _receiveBuffer = new byte[_readBufferSize];
            MaximumTransmissionUnit = 64;
            BaudrateInitial = 115200;
            BaudrateWork = 921600;
        }
        /// <summary>
        /// Dispose(false) does nothing, so the finalizer leaves the port alone; only Dispose()
        /// closes it.
        /// </summary>
        ~Rs232DeviceComService()
        {
            Dispose(false);
        }

        /// <summary>
        /// Probes every serial port name known to the system and returns those where a time query
        /// gets a valid answer; any failure on a port simply drops that port.
        /// </summary>
        public static List<string> ScanConnections()
        {
            List<string> foundCom = new List<string>();

            byte currentDestAddr = _destAddr;

            //Get a list of serial port names.
            string[] ports = SerialPort.GetPortNames();
            // One read-only time query is built once and reused for every port, because ExecuteCmd
            // resets its request state before each use.
            TimeCmd cmd = new TimeCmd { IsSetCmd = false, DeviceId = 1, DestAddr = currentDestAddr };

            foreach (string port in ports)
            {
                Rs232DeviceComService commService = new Rs232DeviceComService();
                // Making the working rate equal the initial rate stops Open and Close from sending
                // baud rate switch commands during the probe.
                commService.BaudrateWork = commService.BaudrateInitial;

                try
                {
                    Logger.Information("Scan " + port + " ...");
                    // The name is non-empty here, so the port number 0 is never used to build a
                    // COM name.
                    if (commService.Open(port, 0))
                    {
                        try
                    {
                            if (commService.ExecuteCmd(cmd))
                            {
                                Logger.Information("... " + port + " compatible");
                                foundCom.Add(port);
                            }
                        }
                        catch (Exception)
                        {
                        }
                        commService.Close();
                    }
                }
                catch (Exception) { }

            }
            return foundCom;
        }

        /// <summary>
        /// Opens the port at BaudrateInitial and, when BaudrateWork differs, asks the device to
        /// switch and reopens at the new rate; errors are logged and rethrown rather than returned
        /// as false.
        /// </summary>
        public bool Open(string usbNameIpAddress, int port)
        {
            // An empty name falls back to a COM name built from the number, so Open(null, 3) opens
            // "COM3".
            _serialPort.PortName = string.IsNullOrEmpty(usbNameIpAddress) ? string.Format("COM{0}", port) : usbNameIpAddress;

            _serialPort.BaudRate = BaudrateInitial;
            _serialPort.Parity = Parity.None;
            _serialPort.DataBits = 8;
            _serialPort.StopBits = StopBits.One;
            _serialPort.Handshake = Handshake.None;

            _serialPort.ReadTimeout = TimeoutMs;
            _serialPort.WriteTimeout = TimeoutMs;

            try
            {
                if (!_serialPort.IsOpen)
            {
                _serialPort.Open();

                if (!_serialPort.IsOpen)
                {
                    throw new Exception("Error during opening of '" + _serialPort.PortName + "'");
                }

                // The switch is only done on a fresh open; if the port was already open, the
                // settings above are assigned but no switch command is sent.
                if (BaudrateWork != BaudrateInitial)
                {
                    // Packet size 96 becomes the new MaximumTransmissionUnit once the device
                    // accepts the switch.
                    SwitchBaudrate(BaudrateWork, 96);
                }
            }
            }
            catch(Exception ex)
            {
                Logger.Error(ex);
                throw;
            }

            return _serialPort.IsOpen;
        }

        /// <summary>
        /// Returns true when the port ends up closed, including when it was never open.
        /// </summary>
        public bool Close()
        {
            lock(this)
            {
                // The do … while(false) block only gives the body a single exit through break.
                do
            {
                if (!IsOpen)
                {
                    break;
                }

                try
                {
                    if (IsOpen)
                    {
                        try
                        {
                            // Switching the device back to its initial rate lets the next Open
                            // talk to it at BaudrateInitial; a failure here is ignored so the port
                            // still gets closed.
                            if (BaudrateWork != BaudrateInitial)
                            {
                                SwitchBaudrate(BaudrateInitial, 64);
                            }
                        }
                        catch (Exception)
                        {                            
                        }

                        _serialPort.Close();
                        _serialPort.Dispose();

                        // The pause keeps a following Open from reaching the port immediately
                        // after it is released.
                        Thread.Sleep(500);
                    }

                    break;
                }
                catch (Exception)
                {
                    break;
                }
            }
            while (false);

                return !IsOpen;
            }
        }

        /// <summary>
        /// The switch command is sent at the current rate, and the local port only changes rate
        /// after the device has answered. Otherwise the two sides would disagree on the rate and
        /// the answer could not be read.
        /// </summary>
        private void SwitchBaudrate(int baudrate, int packetSize)
        {
            ConfigSerialInterfaceCmd cmd = new ConfigSerialInterfaceCmd {Baudrate = baudrate, PacketSize = packetSize, DeviceId = 1, DestAddr = _destAddr };

            if ( ExecuteCmd(cmd))
            {
                _serialPort.Close();
                // Gives the device time to apply the new rate before the port is reopened.
                Thread.Sleep(500);
                _serialPort.BaudRate = baudrate;
                _serialPort.Open();
                if (!_serialPort.IsOpen)
                {
                    throw new Exception("Error during opening of '" + _serialPort.PortName + "'");
                }
            }
            else
            {
                throw new Exception("Error switching baudrate of '" + _serialPort.PortName + "'");
                
            }

            // Only reached after a successful reopen; the packet size sent to the device becomes
            // the MTU used by later ExecuteCmd calls.
            MaximumTransmissionUnit = packetSize;

        }
        /// <summary>
        /// Drops everything still queued in both directions and forgets the buffered bytes, so the
        /// next answer starts from a clean stream after a failed exchange.
        /// </summary>
        private void EmptyReadBuffer()
        {
            _serialPort.DiscardInBuffer();
            _serialPort.DiscardOutBuffer();
            _readOffset = 0;
            _receivedBytes = 0;
            _receiveBuffer = new byte[_receiveBuffer.Length];
        }
        /// <summary>
        /// Makes sure requestedBytes raw bytes are available from readOffset on and returns how
        /// many are. It returns at once when they are already buffered, returns -1 when even after
        /// compaction the buffer cannot hold another ReadBufferSize chunk, and otherwise blocks
        /// reading.
        /// </summary>
        private static int ReadBytesRaw(SerialPort reader, byte[] received, ref int readOffset, ref int receivedBytes, int requestedBytes, int timeoutMs)
        {
            if(readOffset + requestedBytes <= receivedBytes)
            {
                return requestedBytes;
            }
            // Compaction moves the unread tail to index 0; for example, 40 bytes filled with an
            // offset of 30 leaves 10 bytes at the start and an offset of 0.
            if(receivedBytes + reader.ReadBufferSize > received.Length)
            {
                //Move remaining bytes
                if(readOffset > 0)
                {
                    receivedBytes = receivedBytes - readOffset;
                    Array.Copy(received, readOffset, received, 0, receivedBytes);
                    readOffset = 0;
                }
                if(receivedBytes + reader.ReadBufferSize > received.Length)
                {
                    return -1;
                }
            }

            // The stopwatch is only checked when Read throws, which happens when the port's
            // ReadTimeout expires without data, so one call can wait somewhat longer than
            // timeoutMs.
            Stopwatch myWatch = new Stopwatch();
            myWatch.Start();
            do
            {
                try
                {
                    int toRead = requestedBytes;
                    // Each call appends at the current fill position and may return fewer bytes
                    // than asked, so the loop repeats until enough unread bytes are present.
                    int haveRead = reader.Read(received, receivedBytes, toRead);

                    receivedBytes += haveRead;
                }
                catch (Exception)
                {
                    if (myWatch.ElapsedMilliseconds > timeoutMs)
                    {
                        break;
                    }
                }
            }
            while (readOffset + requestedBytes > receivedBytes);

            // After a timeout this is the partial count, which can be 0 when nothing arrived.
            return System.Math.Min(requestedBytes, receivedBytes - readOffset);
        }
        /// <summary>
        /// Returns up to requestedBytes bytes and advances readOffset past what was consumed. With
        /// skipPadding, escape DLEs are removed and requestedBytes counts the unescaped bytes, so
        /// more raw bytes may be consumed than returned. A short or empty array signals a timeout.
        /// </summary>
        private static byte[] ReadBytes(SerialPort reader, byte[] received, ref int readOffset, ref int receivedBytes, int requestedBytes, int timeoutMs, bool skipPadding)
        {
            byte[] res = null;
            if(!skipPadding)
            {
                requestedBytes = ReadBytesRaw(reader, received, ref readOffset, ref receivedBytes, requestedBytes, timeoutMs);
                if (requestedBytes > 0)
                {
                    res = new byte[requestedBytes];
                    Array.Copy(received, readOffset, res, 0, requestedBytes);
                    readOffset += requestedBytes;
                }
                else
                {
                    res = new byte[0];
                }
            }
            else
            {
                // dlePassed carries the state "the previous chunk ended on an escape DLE" into the
                // next chunk.
                bool dlePassed = false;
                int toRead = requestedBytes;
                int readSum = 0;
                res = new byte[requestedBytes];
                do
                {
                    // Each pass only asks for as many raw bytes as unescaped bytes are still
                    // missing, since the escapes found can only be known after reading.
                    int read = ReadBytesRaw(reader, received, ref readOffset, ref receivedBytes, toRead, timeoutMs);
                    if(read > 0)
                    {
                        int readValid = 0;
                        for (int i = 0; i < read; i++)
                        {
                            // Example: raw 10 10 05 with 2 requested gives 10 in the first pass
                            // (the first DLE escapes the second), then 05 in a second pass of one
                            // byte.
                            if (received[readOffset + i] == DLE)
                            {
                                // A DLE at index 0 right after a chunk that ended on an escape is
                                // the escaped byte itself and is kept; any other DLE is skipped
                                // and the next byte taken.
                                if (i > 0 || !dlePassed)
                                {
                                    i++;
                                    // The escape DLE was the last byte of this chunk, so the
                                    // literal byte is read as the first byte of the next pass.
                                    if (i == read)
                                    {
                                        dlePassed = true;
                                        break;
                                    }
                                }
                                dlePassed = false;
                            }

                            res[readSum++] = received[readOffset + i];
                            readValid++;
                        }
                        // readOffset moves over every raw byte, escapes included, while toRead
                        // shrinks only by the bytes actually stored.
                        readOffset += read;
                        toRead -= readValid;
                    }
                    else
                    {
                        // On timeout the result is cut to what was unescaped so far, so callers
                        // detect the failure by comparing the length.
                        byte[] tmp = new byte[readSum];
                        Array.Copy(res, 0, tmp, 0, readSum);
                        res = tmp;
                        break;
                    }
                } while (toRead > 0);
            }
            return res;
        }
        /// <summary>
        /// Reads the answer telegrams for cmd and passes each rebuilt frame to
        /// cmd.FrameReceivedHandler. It returns false after logging any framing, length or command
        /// mismatch, and on failure it also sets cmd's Status and flushes the port.
        /// </summary>
        private bool ReceiveCan29Msg(IDeviceCmd cmd, int timeoutMs)
        {
            // Commands without answer telegram
            if(cmd.CmdClass == 0x00 || (cmd.IsSetCmd && cmd.CmdClass == 0x1B))
            {
                // Clearing MessageInPipe makes ExecuteCmd's loop end right after sending.
                cmd.MessageInPipe = false;
                return true;
            }

            DeviceCmdBase cmdBase = cmd as DeviceCmdBase;
            if (cmdBase.WaitBeforeResponseCheckMs > 0)
            {
                System.Threading.Thread.Sleep(cmdBase.WaitBeforeResponseCheckMs);
            }

            // Leftover bytes from an earlier exchange are discarded, so each answer is parsed from
            // the start of the buffer.
            _receivedBytes = 0;
            _readOffset = 0;
            int decodedBytes = 0;
            string error = null;

            // isFirstRead allows a silent end only after at least one telegram has been read, or
            // when the command has already finished.
            bool isFirstRead = true;
            do
            {
                // The start and end markers are read with skipPadding off, because their DLE is a
                // marker and not an escape.
                byte[] stx = ReadBytes(_serialPort, _receiveBuffer, ref _readOffset, ref _receivedBytes, 2, timeoutMs, false);

                if (stx.Length != 2 || stx[0] != DLE || stx[1] != STX)
                {
                    // A timeout while looking for the next telegram ends the loop without error
                    // once an answer has already been received; this is how an optional follow-up
                    // answer that never comes ends the sequence.
                    if (stx.Length == 0 && (cmd.HasFinished || !isFirstRead))
                    {
                        break;
                    }
                    error = stx.Length == 0 ? string.Format("Rs232: error LTE STX (Timeout {0} ms, {1}, {2:HH:mm:ss.fff})", timeoutMs, cmd, DateTime.Now) : string.Format("Rs232: error LTE STX ({0}, {1:HH:mm:ss.fff})", cmd, DateTime.Now);
                    break;
                }
                isFirstRead = false;
                
                // The header is the same seven bytes SendCan29Msg writes: destination, source,
                // length, class, command number, PID and sub number.
                byte[] header = ReadBytes(_serialPort, _receiveBuffer, ref _readOffset, ref _receivedBytes, 7, timeoutMs, true);

                if (header.Length != 7)
                {
                    error = string.Format("Rs232: invalid data length (header, {0}, {1:HH:mm:ss.fff})", cmd, DateTime.Now);
                    break;
                }

                byte destAddr = header[0];
                byte srcAddr = header[1];
                byte cmdClass = header[3];
                byte cmdNb = header[4];
                byte sSubNr = header[6];
                byte sPID = header[5];
                int dataLength = header[2];

                // Only the command and sub numbers have to match; the addresses, class and PID are
                // just copied into the frame.
                if (cmd.CmdNr != cmdNb || cmd.CmdSubNr != sSubNr)
                {
                    error = string.Format("Rs232: error returned command type ({0}, {1:HH:mm:ss.fff})", cmd, DateTime.Now);
                    break;
                }

                if (dataLength > 0)
                {
                    // The length byte counts 2 more than the payload, matching SendCan29Msg, which
                    // writes 2 + dataLen; for example, 5 means 3 bytes follow, or 0 after a device
                    // id byte and a status word.
                    dataLength -= 2;
                    if (dataLength < 0)
                    {
                        error = string.Format("Rs232: invalid data length ({0}, {1:HH:mm:ss.fff})", cmd, DateTime.Now);
                        break;
                    }

                    byte deviceId = 0;
                    if (cmd.IsAddDeviceIDToData)
                    {
                        byte[] deviceIdData = ReadBytes(_serialPort, _receiveBuffer, ref _readOffset, ref _receivedBytes, 1, timeoutMs, true);
                        if (deviceIdData.Length != 1)
                        {
                            error = string.Format("Rs232: invalid data length (deviceId, {0}, {1:HH:mm:ss.fff})", cmd, DateTime.Now);
                            break;
                        }
                        deviceId = deviceIdData[0];
                        dataLength -= 1;
                    }

                    ushort status = 0;
                    if (cmd.IsAddStatusToData)
                    {
                        byte[] statusData = ReadBytes(_serialPort, _receiveBuffer, ref _readOffset, ref _receivedBytes, 2, timeoutMs, true);
                        if (statusData.Length != 2)
                        {
                            error = string.Format("Rs232: invalid data length (status, {0}, {1:HH:mm:ss.fff})", cmd, DateTime.Now);
                            break;
                        }
                        // The status word is read in the host's byte order.
                        status = BitConverter.ToUInt16(statusData, 0);
                        dataLength -= 2;
                    }

                    // dataLength can be 0 here, in which case ReadBytes returns an empty array and
                    // the check passes.
                    byte[] data = ReadBytes(_serialPort, _receiveBuffer, ref _readOffset, ref _receivedBytes, dataLength, timeoutMs, true);
                    if (data.Length != dataLength)
                    {
                        error = string.Format("Rs232: invalid data length (data, {0}), {1:HH:mm:ss.fff}", cmd, DateTime.Now);
                        break;
                    }

                    // The parts are reassembled into one frame for the command, so the handler
                    // never sees the escaping or the markers.
                    byte[] from1To7 = DeviceComProtocol.CreateFrame(destAddr, srcAddr, cmdClass, cmdNb, sSubNr, sPID, deviceId, status, data);
                    CenCommandLogger.LogFrameIncomingCzCan(cmd, header, data);
                    cmd.FrameReceivedHandler(from1To7);
                }

                // The end marker is also expected after a telegram whose length byte is 0, which
                // skips the payload block.
                byte[] etx = ReadBytes(_serialPort, _receiveBuffer, ref _readOffset, ref _receivedBytes, 2, timeoutMs, false);

                if (etx.Length != 2 || etx[0] != DLE || etx[1] != ETX)
                {
                    error = etx.Length == 0 ?
                    string.Format("Rs232: error LTE ETX (Timeout {0} ms, {1}, {2:HH:mm:ss.fff})", timeoutMs, cmd, DateTime.Now) : string.Format("Rs232: error LTE ETX ({0}, {1:HH:mm:ss.fff})", cmd, DateTime.Now);
                    break;
                }

                ++decodedBytes;
                // CheckForNextAnswer keeps the loop going after the command has finished, until a
                // read finds no further telegram.
                if (cmd.HasFinished && cmdBase.CheckForNextAnswer)
                {
                    // Once the command has finished, further optional answers are waited for
                    // only 50 ms, so the end of the sequence is reached quickly.
                    timeoutMs = 50;
                }
            } while (!cmd.HasFinished || cmdBase.CheckForNextAnswer);

            if (string.IsNullOrEmpty(error))
            {
                return true;
            }
            // Marks the command as failed; the value is only set here.
            cmdBase.Status = 52374;
            Logger.Error(error);
            // Waiting before the flush lets the rest of a broken telegram arrive, so it is
            // discarded too and does not corrupt the next answer.
            System.Threading.Thread.Sleep(500);
            EmptyReadBuffer();
            return false;
        }
        /// <summary>
        /// Builds the seven-byte header plus payload, escapes it and writes it in a single Write
        /// call.
        /// </summary>
        private void SendCan29Msg(byte DestAddr, byte SourceAddr, byte CmdClass, byte CmdNbr, byte sSubNr, byte[] vData, 
                                   short sPID, int lTimeOut = 0)
        {
            int dataLen = (vData == null) ? 0 : vData.Length;

            byte[] buffer = new byte[7 + dataLen];
            buffer[0] = DestAddr;
            buffer[1] = SourceAddr;
            // Convert.ToByte throws an OverflowException for payloads over 253 bytes, so callers
            // must keep telegrams within that size.
            buffer[2] = Convert.ToByte(2 + dataLen);
            buffer[3] = CmdClass;
            buffer[4] = CmdNbr;
            buffer[5] = Convert.ToByte(sPID);
            buffer[6] = sSubNr;

            if (vData != null)
            {
                Array.Copy(vData, 0, buffer, 7, dataLen);
            }

            // Each DLE or CR needs one extra byte, so the output size is known before the copy.
            int numOfDle = buffer.Count(x => x == DLE || x == CR);
            byte[] fullBuffer = new byte[2 /*DLE,STX*/ + buffer.Length + numOfDle /*pad every DLE and CR*/+ 2 /*DLE,ETX*/];
            fullBuffer[0] = DLE;
            fullBuffer[1] = STX;
            int pos = 2;
            // Example: a header byte 0D is written as 10 0D, and a data byte 10 as 10 10.
            for (int i = 0; i < buffer.Length; i++)
            {
                if (buffer[i] == DLE || buffer[i] == CR)
                {
                    fullBuffer[pos++] = DLE;   //DLE-Padding
                }
                fullBuffer[pos++] = buffer[i];
            }
            // The trailer is written at the fixed end, which the size computed above makes right
            // after the last escaped byte.
            fullBuffer[fullBuffer.Length - 2] = DLE;
            fullBuffer[fullBuffer.Length - 1] = ETX;

            _serialPort.Write(fullBuffer, 0, fullBuffer.Length);
        }

        /// <summary>
        /// Sends the command and reads its answers in turn, repeating while the command reports
        /// more to send, and returns false as soon as one exchange fails.
        /// </summary>
        public bool ExecuteCmd(IDeviceCmd cmd)
        {
            bool result = true;
            // ResetRequest receives the current MTU, which lets the command split its data into
            // telegrams that fit the negotiated packet size.
            cmd.ResetRequest(MaximumTransmissionUnit);

            // The longer of the command's own timeout and the service timeout is used; for
            // example, 3000 against 1000 gives 3000.
            int Timeout = cmd.TimeoutMs > TimeoutMs ? cmd.TimeoutMs : TimeoutMs;

            while (cmd.MessageInPipe && result)
            {
                cmd.StartRequest();
                byte[] czCanSendData = cmd.BuildSolvoTiaSendData();
                CenCommandLogger.LogFrameOutgoingCzCan(cmd, ProcessID, czCanSendData);
                SendCan29Msg(cmd.DestAddr, cmd.SrcAddr, cmd.CmdClass, cmd.CmdNr, cmd.CmdSubNr, czCanSendData, ProcessID, Timeout);

                result = ReceiveCan29Msg(cmd, Timeout);
            }
            return result;
        }
        /// <summary>
        /// Closing through Dispose also switches the device back to the initial baud rate.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);         
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {                
                Close();
            }
        }
    }
}
