/*
 * Talks ADS to one device over a single TCP connection. Open connects, and every request goes
 * through SendAndReceive, which writes a frame built by a protocol object and reads one complete
 * reply into a shared buffer before parsing it with AdsProtocolBase.CreateFromFrame. A socket
 * error during a send or a receive leads to one close, reconnect and retry. One lock guards the
 * socket, the buffer and the reused request objects, so callers on different threads each get a
 * whole request/reply pair. The public calls cover process-data reads and writes, register reads
 * and writes addressed by a table and register packed into 32 bits, and a clamp-type query built
 * on a register read.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.ServiceModel;
using CALREFEN.Common.Logging;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Driver.Beckhoff.Ads
{
	public class AdsCommunicationService
	{
		public string IpAddress { get; private set; }

		/// <summary>
		/// TCP port that Open connects to on IpAddress.
		/// </summary>
		public const int TcpIpPortNumber = 48898;

		private Socket _socket;
		/// <summary>
		/// Every public operation takes this lock. Monitor locks are re-entrant, so AdsWrite and
		/// the register calls can hold it while calling SendAndReceive, and Send and Receive can
		/// call Close and Open inside it.
		/// </summary>
		private readonly object _socketAccessLock = new object();

		/// <summary>
		/// One receive buffer reused for every reply. CreateFromFrame copies the received bytes out
		/// of it before parsing, and its size caps a reply at 38 header bytes plus 1024 data bytes.
		/// </summary>
		private readonly byte[] _responseFrame = new byte[AdsProtocolBase.MaxAdsFrameLength];

		/// <summary>
		/// These request objects are reused across calls, and each call overwrites their request
		/// fields under the lock before sending.
		/// </summary>
		private readonly AdsWriteProtocol _writeProcessDataAdsProtocol;
		private readonly AdsReadProtocol _readProcessDataAdsProtocol;

		public AdsCommunicationService(string ipAddress)
		{
			IpAddress = ipAddress;

			// Appending .1.1 turns the four-part IP address into the six-part NetId that GetFrame
			// requires; any other shape makes NetIdToByteArray throw when the frame is built.
			_writeProcessDataAdsProtocol = new AdsWriteProtocol {AmsTargetNetId = IpAddress + ".1.1", AmsTargetPort = AmsPort.ProcessData, AmsSourceNetId = "0.0.0.0.1.1", AmsSourcePort = AmsPort.Host};
			_readProcessDataAdsProtocol = new AdsReadProtocol {AmsTargetNetId = IpAddress + ".1.1", AmsTargetPort = AmsPort.ProcessData, AmsSourceNetId = "0.0.0.0.1.1", AmsSourcePort = AmsPort.Host};
		}

		public void Open()
		{
			lock (_socketAccessLock)
			{
				// An existing connection is dropped first, so Open also serves as a reconnect.
				if (_socket != null)
				{
					Close();
				}

				// Sends and receives block for at most 1000 ms before throwing a SocketException,
				// which Send and Receive handle with a reconnect and retry.
				_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)
				{
					SendTimeout = 1000,
					ReceiveTimeout = 1000
				};

				_socket.Connect(IpAddress, TcpIpPortNumber);
			}
		}

		public void Close()
		{
			lock (_socketAccessLock)
			{
				try
				{
					_socket?.Close();
				}
				catch (Exception ex)
				{
					Logger.Information(ex, false);
				}
				finally
				{
					_socket = null;
				}
			}
		}

		/// <summary>
		/// Holding the lock across both steps keeps concurrent callers from interleaving frames.
		/// The reply is parsed into whichever subclass its command ID names, which need not match
		/// the request's type.
		/// </summary>
		public AdsProtocolBase SendAndReceive(AdsProtocolBase adsProtocol)
		{
			if (_socket == null)
			{
				throw new NotInitializedException();
			}

			if (adsProtocol == null)
			{
				throw new ArgumentNullException("adsProtocol");
			}

			lock (_socketAccessLock)
			{
				Send(adsProtocol);
				return Receive();
			}
		}

		public void Send(AdsProtocolBase adsProtocol)
		{
			if (_socket == null)
			{
				throw new NotInitializedException();
			}

			if (adsProtocol == null)
			{
				throw new ArgumentNullException("adsProtocol");
			}

			lock (_socketAccessLock)
			{
				// The frame is built before the try, so a retry resends exactly the same bytes.
				var frame = adsProtocol.GetFrame();

				try
				{
					_socket.Send(frame);
				}
				catch (SocketException)
				{
					//if the socket is closed by the server, then try to open it
					//and send again
					Close();
					// There is only one retry: if Open or the second Send fails, the exception
					// reaches the caller.
					Open();
					_socket.Send(frame);
				}
			}
		}

		public AdsProtocolBase Receive()
		{
			if (_socket == null)
			{
				throw new NotInitializedException();
			}

			lock (_socketAccessLock)
			{
				int numBytes;

				try
				{
					// The reply is read until the whole frame given by its AMS/TCP header length
					// has arrived, at most MaxAdsFrameLength bytes.
					numBytes = ReceiveFrame();
				}
				catch (SocketException)
				{
					//if the socket is closed by the server, then try to open it
					//and receive again
					Close();
					// The retry waits for a reply on the fresh connection, and a failure there
					// propagates.
					Open();
					numBytes = ReceiveFrame();
				}

				// Only the numBytes actually received are parsed, so stale bytes left in the
				// buffer by a longer earlier reply are ignored.
				return AdsProtocolBase.CreateFromFrame(_responseFrame, numBytes);
			}
		}

		/// <summary>
		/// Returns the byte count of one complete AMS/TCP frame in _responseFrame. It loops because
		/// a stream Receive may deliver fewer bytes than requested.
		/// </summary>
		private int ReceiveFrame()
		{
			// AMS/TCP header: 2 reserved bytes, then a 4-byte little endian length of the rest.
			var received = 0;
			var expected = 6;

			while (received < expected)
			{
				var n = _socket.Receive(_responseFrame, received, expected - received, SocketFlags.None);

				if (n == 0)
				{
					// Zero bytes means the peer closed the connection. Raising a SocketException
					// lets Receive reconnect just as it does for any other socket error.
					throw new SocketException((int)SocketError.ConnectionReset);
				}

				received += n;

				// Once the 6 header bytes are in, the target grows by the length field. For
				// example, a length of 32 gives expected = 38, and a length of 0 ends the loop at
				// 6.
				if (received == 6 && expected == 6)
				{
					expected = 6 + (int)BitConverter.ToUInt32(_responseFrame, 2);
				}
			}

			return received;
		}

		public void AdsWrite(AdsIdxGroup indexGroup, uint indexOffset, byte[] data)
		{
			if (_socket == null)
			{
				throw new NotInitializedException();
			}

			lock (_socketAccessLock)
			{
				_writeProcessDataAdsProtocol.AmsTargetPort = AmsPort.ProcessData;
				_writeProcessDataAdsProtocol.RequestIndexGroup = indexGroup;
				_writeProcessDataAdsProtocol.RequestIndexOffset = indexOffset;
				_writeProcessDataAdsProtocol.RequestData = data;

				// A reply that parses as anything other than a write reply counts as a failed
				// write.
				if (!(SendAndReceive(_writeProcessDataAdsProtocol) is AdsWriteProtocol))
				{
					throw new CommunicationException($"Can not write indexGroup {indexGroup} at indexOffset {indexOffset}");
				}
			}
		}

		public void RegisterWrite(ushort table, ushort register, byte[] data)
		{
			// Table goes into the high 16 bits and register into the low 16, so table 9 and
			// register 3 give 0x00090003; the error messages split this value back apart.
			var decoratedRegisterValue = (Bk9000Register)((uint)(table << 16) + register);
			RegisterWrite(decoratedRegisterValue, data);
		}

		public void RegisterWrite(Bk9000Register register, uint value)
		{
			// Only the low 16 bits are sent, low byte first: 0x1234 becomes {0x34, 0x12}.
			var data = new[] {(byte)(value & 0xFF), (byte)(value >> 8)};
			RegisterWrite(register, data);
		}

		public void RegisterWrite(Bk9000Register register, byte[] data)
		{
			if (_socket == null)
			{
				throw new NotInitializedException();
			}

			lock (_socketAccessLock)
			{
				// This sets the shared write frame's target port to Register; AdsWrite sets it
				// back to ProcessData.
				_writeProcessDataAdsProtocol.AmsTargetPort = AmsPort.Register;
				_writeProcessDataAdsProtocol.RequestIndexGroup = AdsIdxGroup.Register;
				_writeProcessDataAdsProtocol.RequestIndexOffset = (uint)register;
				_writeProcessDataAdsProtocol.RequestData = data;

				var response = SendAndReceive(_writeProcessDataAdsProtocol);
				var writeProtocol = response as AdsWriteProtocol;

				if (writeProtocol == null)
				{
					throw new CommunicationException($"Can not write register {(uint)register & 0xffff} of table {(uint)register >> 16}");
				}

				// Error code 0x702 gets its own write-protection message, and any other non-zero
				// code is reported with its value.
				if (writeProtocol.ResponseErrorCode == 0x702u)
				{
					throw new CommunicationException($"Can not write register {(uint)register & 0xffff} of table {(uint)register >> 16} because of write protection.");
				}

				if (writeProtocol.ResponseErrorCode != 0)
				{
					throw new CommunicationException($"Can not write register {(uint)register & 0xffff} of table {(uint)register >> 16}. Error code: {writeProtocol.ResponseErrorCode}");
				}
			}
		}

		public byte[] AdsRead(AdsIdxGroup indexGroup, uint indexOffset, uint count)
		{
			if (_socket == null)
			{
				throw new NotInitializedException();
			}

			lock (_socketAccessLock)
			{
				_readProcessDataAdsProtocol.RequestIndexGroup = indexGroup;
				_readProcessDataAdsProtocol.RequestIndexOffset = indexOffset;
				_readProcessDataAdsProtocol.RequestLength = count;

				var response = SendAndReceive(_readProcessDataAdsProtocol);
				var readResponse = response as AdsReadProtocol;

				if (readResponse == null)
				{
					throw new CommunicationException($"Can not read indexGroup {indexGroup} at indexOffset {indexOffset}");
				}

				return readResponse.ResponseData;
			}
		}

		public ushort RegisterRead(ushort table, ushort register)
		{
			var decoratedRegisterValue = (Bk9000Register)((uint)(table << 16) + register);
			return RegisterRead(decoratedRegisterValue);
		}

		public ushort RegisterRead(Bk9000Register register)
		{
			if (_socket == null)
			{
				throw new NotInitializedException();
			}

			lock (_socketAccessLock)
			{
				// A new object is built here instead of reusing _readProcessDataAdsProtocol, so
				// register reads never change that object's process-data target port.
				var adsRead = new AdsReadProtocol
				{
					AmsTargetNetId = IpAddress + ".1.1",
					AmsTargetPort = AmsPort.Register,
					AmsSourceNetId = "0.0.0.0.1.1",
					AmsSourcePort = AmsPort.Host,
					RequestIndexGroup = AdsIdxGroup.Register,
					RequestIndexOffset = (uint)register,
					RequestLength = 2
				};

				var response = SendAndReceive(adsRead);
				var readResponse = response as AdsReadProtocol;

				// The ushort below needs at least two data bytes; fewer is reported the same way
				// as a wrong reply type.
				if (readResponse == null || readResponse.ResponseData.Length < 2)
				{
					throw new CommunicationException($"Can not read register {(uint)register & 0xffff} from table {(uint)register >> 16}");
				}

				// BitConverter reads the first two bytes in machine byte order, which matches the
				// low-byte-first packing of RegisterWrite(register, uint) on little-endian hosts.
				return BitConverter.ToUInt16(readResponse.ResponseData, 0);
			}
		}

		public AdsReadDeviceInfoProtocol DeviceInfoRead()
		{
			if (_socket == null)
			{
				throw new NotInitializedException();
			}

			lock (_socketAccessLock)
			{
				var adsReadDeviceInfoProtocol = new AdsReadDeviceInfoProtocol
				{
					AmsTargetNetId = IpAddress + ".1.1",
					AmsTargetPort = AmsPort.Register,
					AmsSourceNetId = "0.0.0.0.1.1",
					AmsSourcePort = AmsPort.Host
				};

				var response = SendAndReceive(adsReadDeviceInfoProtocol);
				// Returns null when the reply parses as a different command type.
				return response as AdsReadDeviceInfoProtocol;
			}
		}

		/// <summary>
		/// Returns false, with both outputs None, when the register reads 0. Otherwise it returns
		/// true, even when the direction could not be worked out.
		/// </summary>
		public bool GetClampType(ushort clampNo, out BusChannelType clampType, out BusDirection clampDirection)
		{
			clampType = BusChannelType.None;
			clampDirection = BusDirection.None;

			var registryByte = BitConverter.GetBytes(RegisterRead(9, clampNo));
			// The bytes are recombined as little endian, which gives back the original register
			// value on a little-endian host.
			var bitRegistry = registryByte[0] + registryByte[1]*0x100;

			if (bitRegistry == 0)
			{
				return false;
			}

			// Bit 0x80 of the high byte selects digital: a high byte of 0x82 is digital, while
			// 0x0C is analog.
			clampType = (registryByte[1] & 0x80) != 0 ? BusChannelType.Digital : BusChannelType.Analog;

			if (clampType == BusChannelType.Digital)
			{
				// A digital clamp reads only when the low byte is exactly 0x01; every other low
				// byte is taken as an output.
				clampDirection = registryByte[0] == 0x01 ? BusDirection.Read : BusDirection.Write;
			}
			else
			{
				// The thousands digit picks the direction: 3102 / 1000 = 3 gives Read, 4132 / 1000
				// = 4 gives Write, and any other digit leaves the direction None.
				var clampSubType = bitRegistry/1000;

				if (clampSubType == 3)
				{
					clampDirection = BusDirection.Read;
				}
				else if (clampSubType == 4)
				{
					clampDirection = BusDirection.Write;
				}
			}

			return true;
		}
	}
}
