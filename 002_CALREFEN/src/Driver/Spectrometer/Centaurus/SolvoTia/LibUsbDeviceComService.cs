using LibUsbDotNet;
using LibUsbDotNet.Main;
using CALREFEN.Common.Logging;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia
{
    /// <summary>
    /// Implements LibUsb communication service
    /// </summary>
    public class LibUsbDeviceComService : IDeviceComService
    {
        private static byte DLE = 0x10;
        private static byte STX = 0x02;
        private static byte ETX = 0x03;
        private static byte CR = 0x0D;

        private const ushort UsbMaximumDataBytes = 127;

        /// <summary>
        /// Command classes that get no answer telegram (the same values the RS232 transport checks).
        /// </summary>
        private enum can29MsgCmdClasses : byte
        {
            CMD_CLASS_NO_RESPONSE = 0x00,
            SET_CLASS = 0x1B,
        }

        private const int _interfaceId = 0;
        private const int _configuration = 1;

        private UsbDevice _device;
        private UsbEndpointReader _reader;
        private UsbEndpointWriter _writer;

        private const int _libUsbReadBufferSize = 8 * 1024;
        private const int _readBufferSize = _libUsbReadBufferSize * 4;

        private byte[] _receiveBuffer = new byte[_readBufferSize];
        private int _receivedBytes;
        private int _readOffset;
        private int _maximumTransmissionUnit;

        /// <summary>
        /// Initializes a new instance of the <see cref="LibUsbDeviceComService"/> class.
        /// </summary>
        public LibUsbDeviceComService()
        {
            TimeoutMs = 1000;
            MaximumTransmissionUnit = UsbMaximumDataBytes;
            ProcessID = 0x0010;
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="LibUsbDeviceComService"/> class.
        /// </summary>
        ~LibUsbDeviceComService()
        {
            Dispose(false);
        }

        /// <summary>
        /// Gets or sets the timeout in milliseconds.
        /// </summary>
        public int TimeoutMs { get; set; }


        /// <summary>
        /// Gets or sets the maximum size of the transmission unit.
        /// </summary>
        /// <value>The maximum size of the transmission unit.</value>
        public int MaximumTransmissionUnit
        {
            get
            {
                return _maximumTransmissionUnit;
            }
            set
            {
                // Values above 127 are silently ignored, and the previous unit is kept.
                if (value <= UsbMaximumDataBytes)
                {
                    _maximumTransmissionUnit = value;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is open.
        /// </summary>
        /// <value><c>true</c> if this instance is open; otherwise, <c>false</c>.</value>
        public bool IsOpen
        {
            get; protected set;
        }

        protected short ProcessID
        {
            get; set;
        }

        /// <summary>
        /// Scans for connected USB spectrometers.
        /// </summary>
        /// <returns>a list of available USB names</returns>
        public static List<string> ScanConnections()
        {
            return LibUsbHelper.ScanUsbAddresses();
        }


        /// <summary>
        /// Opens the USB device.
        /// </summary>
        /// <param name="usbNameIpAddress">the FriendlyName/UsbName/IP address of the spectrometer to connect to</param>
        public bool Open(string usbNameIpAddress, int port)
        {
            _device = LibUsbHelper.FindDevice(usbNameIpAddress);
            if (_device == null)
            {
                return false;
            }
            try
            {
                if (!_device.IsOpen)
                {
                    _device.Open();

                    if (!_device.IsOpen)
                    {
                        throw new Exception(
                            $"Error {UsbDevice.LastErrorNumber} ({UsbDevice.LastErrorString}) during opening of '{usbNameIpAddress}'");
                    }
                }
                // Setting the configuration and claiming the interface are only possible on full
                // device handles. Other handle types go straight to opening the endpoints.
                if (_device is IUsbDevice wholeUsbDevice)
                {
                    // Select config #1
                    wholeUsbDevice.SetConfiguration(_configuration);
                    wholeUsbDevice.ClaimInterface(_interfaceId);
                }

                _reader = _device.OpenEndpointReader(ReadEndpointID.Ep02, _libUsbReadBufferSize, EndpointType.Bulk);
                _writer = _device.OpenEndpointWriter(WriteEndpointID.Ep02, EndpointType.Bulk);

                // Stale bytes from an earlier session are drained so the first reply starts with a
                // clean buffer.
                EmptyReadBuffer(100);

                IsOpen = true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
            return IsOpen;
        }

        /// <summary>
        /// Closes the USB device.
        /// </summary>
        public bool Close()
        {
            // Close runs under a lock on the instance, so concurrent closes are serialized.
            lock (this)
            {
                if (!IsOpen)
                {
                    return !IsOpen;
                }
                try
                {
                    // only close the port if it really is open! otherwise the program crashed (at least, when a TRS-Board has
                    // been disconnected  before closing the port)
                    if (_device.IsOpen)
                    {
                        if (_device is IUsbDevice wholeUsbDevice)
                        {
                            wholeUsbDevice.ReleaseInterface(0);
                        }
                        _device.Close();
                        Thread.Sleep(500);// wait for the driver to really close all is opened handles. 
                    }
                    _device = null;
                }
                catch (Exception)
                {
                }
                IsOpen = false;
            }
            return !IsOpen;
        }

        /// <summary>
        /// Empties the read buffer.
        /// </summary>
        /// <param name="timeoutMs">The timeout ms.</param>
        private void EmptyReadBuffer(int timeoutMs)
        {
            try
            {
                _readOffset = 0;
                // Errors while draining are not passed to the caller; the device is reset instead.
                ReadBytes(_reader, _receiveBuffer, ref _readOffset, ref _receivedBytes, _libUsbReadBufferSize, timeoutMs, false);
            }
            catch (Exception)
            {
                (_device as IUsbDevice)?.ResetDevice();
            }
            _readOffset = 0;
            _receivedBytes = 0;
            // The buffer is replaced with a fresh zeroed array of the same size.
            _receiveBuffer = new byte[_receiveBuffer.Length];
        }


        /// <summary>
        /// Reads the bytes raw.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="received">The received.</param>
        /// <param name="readOffset">The read offset.</param>
        /// <param name="receivedBytes">The received bytes.</param>
        /// <param name="requestedBytes">The requested bytes.</param>
        /// <param name="timeoutMs">The timeout ms.</param>
        /// <returns>System.Int32.</returns>
        private static int ReadBytesRaw(UsbEndpointReader reader, byte[] received, ref int readOffset, ref int receivedBytes, int requestedBytes, int timeoutMs)
        {
            // Fast path: the requested bytes are already buffered past readOffset, so no USB read
            // is needed.
            if (readOffset + requestedBytes <= receivedBytes)
            {
                return requestedBytes;
            }

            // ring buffer
            if (receivedBytes + reader.ReadBufferSize > received.Length)
            {
                if (readOffset > 0)
                {
                    receivedBytes -= readOffset;
                    Array.Copy(received, readOffset, received, 0, receivedBytes);
                    readOffset = 0;
                }
                // in the case, the buffer could not be freed up to still could not store the new data, nothing would remain
                // this situation will not occur however, since both _libUsbReadBufferSize and _readBufferSize are dividable by 512
                if (receivedBytes + reader.ReadBufferSize > received.Length)
                {
                    // -1 tells ReadBytes that nothing could be read, because it only copies when
                    // the count is positive.
                    return -1;
                }
            }

            do
            {
                // Each read asks for a whole ReadBufferSize chunk at the end of the valid data.
                // Any error, including a timeout, ends the loop with whatever has arrived.
                ErrorCode error = reader.Read(received, receivedBytes, reader.ReadBufferSize, timeoutMs, out var transferred);
                if (error != ErrorCode.None)
                {
                    break;
                }
                receivedBytes += transferred;
            } while (readOffset + requestedBytes > receivedBytes);         // read again if less than expected number of bytes received

            // The result can be smaller than requestedBytes after a read error. It can be 0 when
            // nothing new arrived.
            return System.Math.Min(requestedBytes, receivedBytes - readOffset);
        }

        /// <summary>
        /// Reads the bytes.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="received">The received.</param>
        /// <param name="readOffset">The read offset.</param>
        /// <param name="receivedBytes">The received bytes.</param>
        /// <param name="requestedBytes">The requested bytes.</param>
        /// <param name="timeoutMs">The timeout ms.</param>
        /// <param name="skipPadding">if set to <c>true</c> [skip padding].</param>
        /// <returns>System.Byte[].</returns>
        private static byte[] ReadBytes(UsbEndpointReader reader, byte[] received, ref int readOffset, ref int receivedBytes, int requestedBytes, int timeoutMs, bool skipPadding)
        {
            byte[] outArray;
            if (!skipPadding)
            {
                requestedBytes = ReadBytesRaw(reader, received, ref readOffset, ref receivedBytes, requestedBytes, timeoutMs);
                if (requestedBytes > 0)
                {
                    outArray = new byte[requestedBytes];
                    Array.Copy(received, readOffset, outArray, 0, requestedBytes);
                    readOffset += requestedBytes;
                }
                else
                {
                    outArray = new byte[] { };
                }
            }
            else
            {
                // read until required number of bytes is received
                outArray = new byte[requestedBytes];
                // This carries a DLE that ended the previous chunk over to the next read, so its
                // padded partner is not dropped a second time.
                bool dlePossible = false;//indicates whether a non-padded DLE is in the buffer at the end
                int reqBytes = requestedBytes;
                int outArrayIndex = 0;
                do
                {
                    int received2 = ReadBytesRaw(reader, received, ref readOffset, ref receivedBytes, reqBytes, timeoutMs);
                    if (received2 > 0)
                    {
                        int writeArrayIndex = 0;
                        // since this method remove padded DLEs, we have to count how many bytes we write to our output
                        // this is done here
                        for (int i = 0; i < received2; i++)
                        {
                            if (received[readOffset + i] == DLE)
                            {
                                // A DLE is treated as an escape and skipped, and the following
                                // byte is copied. The exception is a leading DLE when the previous
                                // chunk already ended on an escape DLE; then this DLE is the data
                                // byte.
                                if (i > 0 || !dlePossible)
                                {
                                    i++;
                                    if (i == received2)
                                    {
                                        dlePossible = true;
                                        break;
                                    }
                                }
                                dlePossible = false;
                            }
                            outArray[outArrayIndex++] = received[readOffset + i]; // so first copy DLE
                            writeArrayIndex++;
                        }

                        readOffset += received2;
                        // E.g. 7 requested, raw 10 10 01 02 03 04 05: 6 bytes are written, so 1
                        // more raw byte is read in the next pass.
                        reqBytes -= writeArrayIndex;
                    }
                    else
                    {
                        // if an incomplete message is received (can occur, answer CMD_INFO_VERSION)
                        byte[] outArray2 = new byte[outArrayIndex];
                        Array.Copy(outArray, 0, outArray2, 0, outArrayIndex);
                        outArray = outArray2;
                        break;
                    }
                } while (reqBytes > 0);
            }
            return outArray;
        }

        /// <summary>
        /// Receives the can29 MSG.
        /// </summary>
        /// <param name="cmd">The command.</param>
        /// <param name="timeoutMs">The timeout ms.</param>
        /// <returns><c>true</c> if the response was received without error, <c>false</c> otherwise.</returns>
        private bool ReceiveCan29Msg(IDeviceCmd cmd, int timeoutMs)
        {
            // clients requesting an CMD_CLASS_NO_RESPONSE command don't want to wait for response
            if (cmd.CmdClass == (byte)can29MsgCmdClasses.CMD_CLASS_NO_RESPONSE || (cmd.IsSetCmd && cmd.CmdClass == (byte)can29MsgCmdClasses.SET_CLASS))
            {
                cmd.MessageInPipe = false;
                return true;
            }

            // This assumes every command passed in derives from DeviceCmdBase. Otherwise the
            // member accesses below throw NullReferenceException.
            var deviceCmd = cmd as DeviceCmdBase;
            if (deviceCmd.WaitBeforeResponseCheckMs > 0)
            {
                Thread.Sleep(deviceCmd.WaitBeforeResponseCheckMs);
            }


            // Each reply is parsed from the start of the buffer, and bytes left from an earlier
            // exchange are ignored.
            _receivedBytes = 0; _readOffset = 0;
            string eMsg = null;

            bool firstRead = true;
            do // do until the command has been completed 
            {
                // skip anything received until a packet start is received (protocol demands that at least one byte of 0 comes first at a new "session", eg after "connect")
                // Note: DLE, STX and ETX are never padded
                byte[] data = ReadBytes(_reader, _receiveBuffer, ref _readOffset, ref _receivedBytes, 2, timeoutMs, false);
                if (data.Length != 2 || data[0] != DLE || data[1] != STX)
                {
                    // An empty read is only an error on the first frame. After at least one frame,
                    // or once the command reports finished, silence ends the reply normally.
                    if (data.Length == 0 && (cmd.HasFinished || !firstRead))// and cmd has finished, no further package is to be expected
                    {
                        break;
                    }
                    eMsg = data.Length == 0 ? $"LibUsb: error LTE STX (Timeout {timeoutMs} ms, {cmd}, {DateTime.Now:HH:mm:ss.fff})" : $"LibUsb: error LTE STX ({cmd}, {DateTime.Now:HH:mm:ss.fff})";
                    break;
                }
                firstRead = false;

                byte[] inBytes = ReadBytes(_reader, _receiveBuffer, ref _readOffset, ref _receivedBytes, 7, timeoutMs, true);
                if (inBytes.Length != 7)
                {
                    eMsg = $"LibUsb: invalid data length (header, {cmd}, {DateTime.Now:HH:mm:ss.fff})";
                    break;
                }

                // Header order on the wire: to, from, length, class, command, error, sub-command.
                // Byte 5 is the error number here, but on send it carries the process ID.
                byte toAdr = inBytes[0];
                byte fromAdr = inBytes[1];
                byte cmdClass = inBytes[3];
                byte cmdMainNo = inBytes[4];
                byte cmdSubNo = inBytes[6];
                byte errorNo = inBytes[5];
                int sbyteLen = inBytes[2];

                if (cmd.CmdNr != cmdMainNo || cmd.CmdSubNr != cmdSubNo)
                {
                    eMsg = $"LibUsb: error returned command type ({cmd}, {DateTime.Now:HH:mm:ss.fff})";
                    break;
                }

                // A length of 0 means no data section, so the header is followed directly by DLE
                // ETX.
                if (sbyteLen > 0) //if no data is sent, skip this part to read last 2 bytes
                {
                    // The length byte also counts the two header bytes after the class, as in
                    // SendCan29Msg (2 + data bytes). E.g. a length of 10 leaves 8 data bytes.
                    sbyteLen -= 2; // subtract ProcessID and command
                    if (sbyteLen < 0)//should not lower than -2
                    {
                        eMsg = $"LibUsb: invalid data length ({cmd}, {DateTime.Now:HH:mm:ss.fff})";
                        break;
                    }

                    byte deviceId = 0;
                    if (cmd.IsAddDeviceIDToData)
                    {
                        byte[] inBytes2 = ReadBytes(_reader, _receiveBuffer, ref _readOffset, ref _receivedBytes, 1, timeoutMs, true);
                        if (inBytes2.Length != 1)
                        {
                            eMsg = $"LibUsb: invalid data length (deviceId, {cmd}, {DateTime.Now:HH:mm:ss.fff})";
                            break;
                        }
                        deviceId = inBytes2[0];
                        // When present, the device ID and status word are part of the length, so
                        // they are subtracted before the data read.
                        sbyteLen--;
                    }

                    ushort statusWord = 0;
                    if (cmd.IsAddStatusToData)
                    {
                        byte[] inBytes2 = ReadBytes(_reader, _receiveBuffer, ref _readOffset, ref _receivedBytes, 2, timeoutMs, true);
                        if (inBytes2.Length != 2)
                        {
                            eMsg = $"LibUsb: invalid data length (status, {cmd}, {DateTime.Now:HH:mm:ss.fff})";
                            break;
                        }
                        statusWord = BitConverter.ToUInt16(inBytes2, 0);
                        sbyteLen -= 2;
                    }

                    byte[] data2 = ReadBytes(_reader, _receiveBuffer, ref _readOffset, ref _receivedBytes, sbyteLen, timeoutMs, true);
                    if (data2.Length != sbyteLen)
                    {
                        eMsg = $"LibUsb: invalid data length (data, {cmd}), {DateTime.Now:HH:mm:ss.fff}";
                        break;
                    }

                    // push out received frame to cmd object
                    var received = DeviceComProtocol.CreateFrame(toAdr, fromAdr, cmdClass, cmdMainNo, cmdSubNo, errorNo, deviceId, statusWord, data2);

                    CenCommandLogger.LogFrame(CenMessageType.Incoming, cmd, received, "");

                    cmd.FrameReceivedHandler(received);
                }

                //read end of packet
                byte[] data3 = ReadBytes(_reader, _receiveBuffer, ref _readOffset, ref _receivedBytes, 2, timeoutMs, false);
                if (data3.Length != 2 || data3[0] != DLE || data3[1] != ETX)
                {
                    eMsg = data3.Length == 0 ? $"LibUsb: error LTE ETX (Timeout {timeoutMs} ms, {cmd}, {DateTime.Now:HH:mm:ss.fff})" : $"LibUsb: error LTE ETX ({cmd}, {DateTime.Now:HH:mm:ss.fff})";
                    break;
                }

                if (cmd.HasFinished)
                {
                    if (deviceCmd.CheckForNextAnswer)
                    {
                        // Once the command has finished, further optional frames are waited for
                        // only 50 ms, so the final timeout returns quickly.
                        timeoutMs = 50;
                    }
                }

            } while (!cmd.HasFinished || deviceCmd.CheckForNextAnswer);

            if (string.IsNullOrEmpty(eMsg))
            {
                return true;
            }

            // On any protocol error, the status is set, the error is logged and the pipe is
            // drained. This discards the rest of the broken reply so it cannot be read as the next
            // command's answer.
            deviceCmd.Status = 52374;

            Logger.Error(eMsg);

            this.EmptyReadBuffer(500);
            return false;
        }

        /// <summary>
        /// Sends the can29 MSG.
        /// </summary>
        /// <param name="destAddr">The dest addr.</param>
        /// <param name="sourceAddr">The source addr.</param>
        /// <param name="cmdClass">The command class.</param>
        /// <param name="cmdNbr">The command NBR.</param>
        /// <param name="cmdSubNbr">The command sub NBR.</param>
        /// <param name="vData">The v data.</param>
        /// <param name="sPID">The s pid.</param>
        /// <param name="lTimeOut">The l time out.</param>
        /// <exception cref="System.Exception"></exception>
        private void SendCan29Msg(byte destAddr, byte sourceAddr, byte cmdClass, byte cmdNbr, byte cmdSubNbr, byte[] vData, short sPID, int lTimeOut = 0)
        {
            int dataBytes = vData?.Length ?? 0;

            byte[] payload = new byte[7 + dataBytes];
            payload[0] = destAddr;
            payload[1] = sourceAddr;
            // Convert.ToByte throws OverflowException once the data exceeds 253 bytes, so payloads
            // longer than that cannot be sent.
            payload[2] = Convert.ToByte(2 + dataBytes);
            payload[3] = cmdClass;
            payload[4] = cmdNbr;
            // Convert.ToByte throws for a process ID outside 0..255.
            payload[5] = Convert.ToByte(sPID);
            payload[6] = cmdSubNbr;
            if (vData != null)
            {
                Array.Copy(vData, 0, payload, 7, dataBytes);
            }

            // pad the telegram (count CR too)
            int addBytes = payload.Count(x => x == DLE || x == CR);
            // E.g. a 7-byte payload with one DLE gives 2 + 7 + 1 + 2 = 12 bytes.
            byte[] outBytes = new byte[2 + payload.Length + addBytes + 2];
            outBytes[0] = DLE;
            outBytes[1] = STX;
            int i = 2;
            foreach (byte b in payload)
            {
                if (b == DLE || b == CR)
                {
                    outBytes[i++] = DLE;
                }
                outBytes[i++] = b;
            }
            outBytes[outBytes.Length - 2] = DLE;
            outBytes[outBytes.Length - 1] = ETX;

            // send data

            ErrorCode ec = _writer.Write(outBytes, lTimeOut, out int iBytesWritten);
            if (ec != ErrorCode.None)
            {
                throw new Exception(UsbDevice.LastErrorString);
            }
            // A partial write leaves the device with a truncated frame, so it is treated as a
            // failure.
            if (iBytesWritten != outBytes.Length)
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Executes the Command of the Spectrometer.
        /// </summary>
        /// <param name="cmd">The command.</param>
        /// <returns>true, if all data got transfered properly</returns>
        public bool ExecuteCmd(IDeviceCmd cmd)
        {
            bool result = true;

            cmd.ResetRequest(MaximumTransmissionUnit);

            // The longer of the command's timeout and the service timeout is used for both the
            // send and the receive.
            int timeoutMs = cmd.TimeoutMs > TimeoutMs ? cmd.TimeoutMs : TimeoutMs;

            // One command can need several request/response rounds. The command clears
            // MessageInPipe when done, and any failed round stops the loop.
            while (cmd.MessageInPipe && result)
            {
                cmd.StartRequest();
                byte[] msgBuffer = cmd.BuildSolvoTiaSendData();

                CenCommandLogger.LogFrame(CenMessageType.Outgoing, cmd, ProcessID, msgBuffer);

                this.SendCan29Msg(cmd.DestAddr, cmd.SrcAddr, cmd.CmdClass, cmd.CmdNr, cmd.CmdSubNr, msgBuffer, ProcessID, timeoutMs);
                result = this.ReceiveCan29Msg(cmd, timeoutMs);
            }
            return result;
        }

        #region IDisposable Support

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
        }
        #endregion
    }
}
