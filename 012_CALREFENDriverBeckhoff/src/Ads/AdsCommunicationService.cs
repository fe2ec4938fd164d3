using System;
using System.Net.Sockets;
using System.ServiceModel;
using CALREFEN.Common;
using CALREFEN.Common.Logging;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Driver.Beckhoff.Ads
{
    /// <summary>
    /// Provides ADS-communication used by Beckhoff CX501x type PCs.
    /// </summary>
    public class AdsCommunicationService
    {
        /// <summary>
        /// The IP-Address used for communication.
        /// </summary>
        public string IpAddress { get; private set; }

        /// <summary>
        /// The used TCP/IP-Port. The Port number is 48898. 
        /// </summary>
        public const int TcpIpPortNumber = 48898;

        /// <summary>
        /// Every socket use, including reconnects, goes through _socketAccessLock; the lock is
        /// reentrant, so nested calls on the same thread do not deadlock.
        /// </summary>
        private Socket _socket;
        private readonly object _socketAccessLock = new object();
        private readonly AdsWriteProtocol _writeProcessDataAdsProtocol;
        private readonly AdsReadProtocol _readProcessDataAdsProtocol;
        /// <summary>
        /// One shared receive buffer, filled only under the lock and copied out by CreateFromFrame
        /// before the lock is released.
        /// </summary>
        private readonly byte[] _responseFrame = new byte[AdsProtocolBase.MaxAdsFrameLength];

        /// <summary>
        /// Generates a new instance with the given Ip-Address.
        /// </summary>
        /// <param name="ipAddress">Ip-Address of the Cv501 module.</param>
        public AdsCommunicationService(string ipAddress)
        {
            IpAddress = ipAddress;

            _writeProcessDataAdsProtocol = new AdsWriteProtocol
            {
                AmsTargetNetId = IpAddress + ".1.1",
                AmsTargetPort = AmsPort.ProcessData,
                AmsSourceNetId = "0.0.0.0.1.1",
                AmsSourcePort = AmsPort.Host
            };

            _readProcessDataAdsProtocol = new AdsReadProtocol
            {
                AmsTargetNetId = IpAddress + ".1.1",
                AmsTargetPort = AmsPort.ProcessData,
                AmsSourceNetId = "0.0.0.0.1.1",
                AmsSourcePort = AmsPort.Host
            };
        }

        /// <summary>
        /// Open the TCP.
        /// </summary>
        public void Open()
        {
            lock (_socketAccessLock)
            {
                // Reopening closes any existing socket first, so Open can also serve as a
                // reconnect.
                if (_socket != null)
                    Close();
                _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)
                {
                    SendTimeout = 1000,
                    ReceiveTimeout = 1000
                };
                _socket.Connect(IpAddress, TcpIpPortNumber);
            }
        }

        /// <summary>
        /// Close the TCP.
        /// </summary>
        public void Close()
        {
            lock (_socketAccessLock)
            {
                try
                {
                    _socket?.Close();
                }
                catch (Exception exception)
                {
                    Logger.Information(exception, false);
                }
                finally
                {
                    _socket = null;
                }
            }
        }

        /// <summary>
        /// Write the AdsProtocol to the Network. Hand back the response.
        /// </summary>
        /// <param name="adsProtocol">The Ads-protocol.</param>
        /// <returns>The response Ads-Protocol.</returns>
        public AdsProtocolBase SendAndReceive(AdsProtocolBase adsProtocol)
        {
            // This null check runs outside the lock, so a concurrent Close can still null the
            // socket before Send runs.
            if (_socket == null)
                throw new NotInitializedException();

            if (adsProtocol == null)
                throw new ArgumentNullException(@"adsProtocol");

            lock (_socketAccessLock)
            {
                Send(adsProtocol);

                return Receive();
            }
        }

        /// <summary>
        /// Write the AdsProtocol to the Network.
        /// </summary>
        /// <param name="adsProtocol">The Ads-protocol.</param>
        public void Send(AdsProtocolBase adsProtocol)
        {
            if (_socket == null)
                throw new NotInitializedException();

            if (adsProtocol == null)
                throw new ArgumentNullException(@"adsProtocol");

            lock (_socketAccessLock)
            {
                var frame = adsProtocol.GetFrame();
                try
                {
                    _socket.Send(frame);
                }
                catch (SocketException)
                {
                    // Try to reconnect
                    Close();
                    Open();
                    _socket.Send(frame);
                }
            }
        }

        /// <summary>
        /// Receives the response Ads-frame.
        /// </summary>
        /// <returns>Response Ads-frame changed into a protocol.</returns>
        public AdsProtocolBase Receive()
        {
            if (_socket == null)
                throw new NotInitializedException();

            lock (_socketAccessLock)
            {
                int size;
                try
                {
                    // A single Receive call can return a partial frame or more than one frame, so
                    // the frame is read exactly to the length given in its AMS/TCP header.
                    size = ReceiveFrame();
                }
                catch (SocketException)
                {
                    Close(); 
                    Open();
                    // After a reconnect the reply to the earlier request may never arrive, so this
                    // receive can time out after the 1000 ms limit.
                    size = ReceiveFrame();
                }

                return AdsProtocolBase.CreateFromFrame(_responseFrame, size);
            }
        }

        /// <summary>
        /// Reads exactly one frame into the receive buffer; the 6-byte AMS/TCP header holds the
        /// length of the rest of the frame in bytes 2 to 5.
        /// </summary>
        /// <returns>The size of the frame.</returns>
        private int ReceiveFrame()
        {
            var size = 0;
            var length = 6;
            var headerRead = false;
            while (size < length)
            {
                var read = _socket.Receive(_responseFrame, size, length - size, SocketFlags.None);
                if (read == 0)
                    throw new SocketException((int)SocketError.ConnectionReset);
                size += read;
                if (!headerRead && size == 6)
                {
                    headerRead = true;
                    length = 6 + (int)BitConverter.ToUInt32(_responseFrame, 2);
                }
            }
            return size;
        }

        /// <summary>
        /// Write the indexGroup content at the provided indexOffset.
        /// </summary>
        /// <param name="indexGroup">The AdsIdxGroup to be written.</param>
        /// <param name="indexOffset">The position from which to write.</param>
        /// <param name="data">Content to be written.</param>
        public void AdsWrite(AdsIdxGroup indexGroup, uint indexOffset, byte[] data)
        {
            if (_socket == null)
                throw new NotInitializedException();

            lock (_socketAccessLock)
            {
                // The port is reset each time because RegisterWrite sets the same protocol object
                // to the register port.
                _writeProcessDataAdsProtocol.AmsTargetPort = AmsPort.ProcessData;
                _writeProcessDataAdsProtocol.RequestIndexGroup = indexGroup;
                _writeProcessDataAdsProtocol.RequestIndexOffset = indexOffset;
                _writeProcessDataAdsProtocol.RequestData = data;
                if (!(SendAndReceive(_writeProcessDataAdsProtocol) is AdsWriteProtocol))
                    throw new CommunicationException("Can not write indexGroup " + indexGroup + " at indexOffset " + indexOffset);
            }
        }

        /// <summary>
        /// Writes to a register of the bus coupler
        /// </summary>
        /// <param name="table">Table number</param>
        /// <param name="register">Register number</param>
        /// <param name="data">Byte array with the data</param>
        public void RegisterWrite(ushort table, ushort register, byte[] data)
        {
            // The table goes in the high 16 bits and the register in the low 16; table 9, register
            // 3 gives 0x00090003.
            var fullRegister = (Bk9000Register)((table << 16) + register);
            RegisterWrite(fullRegister, data);
        }

        /// <summary>
        /// Writes a value to a register of the bus coupler
        /// </summary>
        /// <param name="register">From where the value will be read</param>
        /// <param name="value">Value to be written</param>
        public void RegisterWrite(Bk9000Register register, uint value)
        {
            // Little-endian 16-bit value; any bits above bit 15 are dropped, so 0x12345 sends 45
            // 23.
            var data = new[] { (byte)(value & 0xFF), (byte)(value >> 8) };
            RegisterWrite(register, data);
        }

        /// <summary>
        /// Writes a value to a register of the bus coupler
        /// </summary>
        /// <param name="register">From where the value will be read</param>
        /// <param name="data">Byte array with the data</param>
        public void RegisterWrite(Bk9000Register register, byte[] data)
        {
            if (_socket == null)
                throw new NotInitializedException();

            lock (_socketAccessLock)
            {
                _writeProcessDataAdsProtocol.AmsTargetPort = AmsPort.Register;
                _writeProcessDataAdsProtocol.RequestIndexGroup = AdsIdxGroup.Register;
                _writeProcessDataAdsProtocol.RequestIndexOffset = (uint) register;
                _writeProcessDataAdsProtocol.RequestData = data;
                var response = SendAndReceive(_writeProcessDataAdsProtocol) as AdsWriteProtocol;

                // Error handling:
                if (response == null)
                    throw new CommunicationException("Can not write register " + ((uint)register & 0xFFFF) + " of table " + (((uint)register) >> 16));
                switch (response.ResponseErrorCode)
                {
                    // Error code 0x702 is reported separately as write protection; any other
                    // non-zero code is reported as a number.
                    case 0x00000702:
                        throw new CommunicationException("Can not write register " + ((uint)register & 0xFFFF) + " of table " + (((uint)register) >> 16) + " because of write protection.");
                    case 0x00000000:
                        break;
                    default:
                        throw new CommunicationException("Can not write register " + ((uint)register & 0xFFFF) + " of table " + (((uint)register) >> 16) + ". Error code: " + response.ResponseErrorCode);
                }
            }
        }

        /// <summary>
        /// Read a "count" amount of the indexGroup content at the provided indexOffset.
        /// </summary>
        /// <param name="indexGroup">The AdsIdxGroup to be read.</param>
        /// <param name="indexOffset">The position from which to read.</param>
        /// <param name="count">The amount of elements to read.</param>
        /// <returns>The content of the selected indexGroup.</returns>
        public byte[] AdsRead(AdsIdxGroup indexGroup, uint indexOffset, uint count)
        {
            if (_socket == null)
                throw new NotInitializedException();

            lock (_socketAccessLock)
            {
                // The target port is never changed on this object, so it stays at ProcessData as
                // set in the constructor.
                _readProcessDataAdsProtocol.RequestIndexGroup = indexGroup;
                _readProcessDataAdsProtocol.RequestIndexOffset = indexOffset;
                _readProcessDataAdsProtocol.RequestLength = count;
                if (!(SendAndReceive(_readProcessDataAdsProtocol) is AdsReadProtocol response))
                    throw new CommunicationException("Can not read indexGroup " + indexGroup + " at indexOffset " + indexOffset);
                return response.ResponseData;
            }
        }

        /// <summary>
        /// Reads a value from a register of the bus coupler
        /// </summary>
        /// <param name="table">Table number</param>
        /// <param name="register">Register number</param>
        /// <returns>An ushort with the result</returns>
        public ushort RegisterRead(ushort table, ushort register)
        {
            var fullRegister = (Bk9000Register)((table << 16) + register);
            return RegisterRead(fullRegister);
        }

        /// <summary>
        /// Reads a value from a register of the bus coupler
        /// </summary>
        /// <param name="register">From where the value will be read</param>
        /// <returns></returns>
        public ushort RegisterRead(Bk9000Register register)
        {
            if (_socket == null)
                throw new NotInitializedException();

            lock (_socketAccessLock)
            {
                // A new request object is built here, so register reads do not disturb the target
                // port of the shared process data read protocol.
                var readProcessDataAdsProtocol = new AdsReadProtocol
                {
                    AmsTargetNetId = IpAddress + ".1.1",
                    AmsTargetPort = AmsPort.Register,
                    AmsSourceNetId = "0.0.0.0.1.1",
                    AmsSourcePort = AmsPort.Host,
                    RequestIndexGroup = AdsIdxGroup.Register,
                    RequestIndexOffset = (uint)register,
                    RequestLength = 2   //Size of the register
                };
                var response = SendAndReceive(readProcessDataAdsProtocol) as AdsReadProtocol;
                if (response == null || response.ResponseData.Length < 2)
                    throw new CommunicationException("Can not read register " + ((uint)register & 0xFFFF) + " from table " + (((uint)register) >> 16));
                return BitConverter.ToUInt16(response.ResponseData, 0);
            }
        }

        /// <summary>
        /// Read device info from Cv501 device.
        /// </summary>
        /// <returns>Device info read from device.</returns>
        public AdsReadDeviceInfoProtocol DeviceInfoRead()
        {
            if (_socket == null)
                throw new NotInitializedException();

            lock (_socketAccessLock)
            {
                var readDeviceInfoProtocol = new AdsReadDeviceInfoProtocol
                {
                    AmsTargetNetId = IpAddress + ".1.1",
                    AmsTargetPort = AmsPort.Register,
                    AmsSourceNetId = "0.0.0.0.1.1",
                    AmsSourcePort = AmsPort.Host
                };
                // Returns null when the reply is not a device info frame.
                return SendAndReceive(readDeviceInfoProtocol) as AdsReadDeviceInfoProtocol;
            }
        }

        /// <summary>
        /// Determine the kind of clamp.
        /// </summary>
        /// <param name="clampNo">The clamp number.</param>
        /// <param name="clampType">Returns the clamp type. Default value: Unknown</param>
        /// <param name="clampDirection">Returns the clamp direction. Default value: Unknown</param>
        /// <returns>True, if clamp exists.</returns>
        public bool GetClampType(ushort clampNo, out BusChannelType clampType, out BusDirection clampDirection)
        {
            clampType = BusChannelType.NotAllocated;
            clampDirection = BusDirection.Unknown;

            // Table 9 holds the terminal type of each clamp, indexed by clamp number.
            var response = BitConverter.GetBytes(RegisterRead(9, clampNo));
            // A value of 0 means no terminal is present at that position.
            var terminalNumber = response[0] + response[1] * 0x100U;
            if (terminalNumber == 0)
                return false;

            // bits
            // 8 = bit oriented
            // 9..11 = number of bits
            // we don't want to know the number of bits separately, thus we use below (response[1] & 0x80) != 0
            clampType = ((response[1] & 0x80) != 0) ? BusChannelType.Bool : BusChannelType.Short;
            if (clampType == BusChannelType.Bool)
            {
                // bit 0 = input or output
                clampDirection = response[0] == 0x01 ? BusDirection.In : BusDirection.Out;
            }
            else
            {
                // clamp blocks 
                // - in
                // -- analog (3001-3999)
                // - out 
                // -- analog (4001-5000)
                // see: BK9000 documentation
                var terminalBlock = terminalNumber / 1000;
                // Analog only since we are only dealing with analog clamps
                switch (terminalBlock)
                {
                    case 3:
                        clampDirection = BusDirection.In;
                        break;
                    case 4:
                        clampDirection = BusDirection.Out;
                        break;
                }
            }

            return true;
        }

    }
}
