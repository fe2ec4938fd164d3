// Stand-in for the NModbus library (not served): a Modbus RTU master that frames each request with
// the slave id, function code and CRC-16, writes it to the serial port and checks the answer.
using System;
using System.IO;
using System.IO.Ports;

namespace Modbus.IO
{
	/// <summary>
	/// RTU framing on a stream: request and response frames end with the CRC-16 (low byte first).
	/// A request whose answer is missing, broken or an exception frame is sent again up to <see cref="Retries"/> times.
	/// </summary>
	public class ModbusSerialTransport
	{
		private readonly Stream _stream;

		public ModbusSerialTransport(Stream stream)
		{
			_stream = stream;
		}

		public int Retries { get; set; } = 3;

		/// <summary>
		/// Sends one request (slave id, function code, data) and returns the answer's data bytes.
		/// </summary>
		public byte[] Request(byte slaveId, byte function, byte[] data, Func<byte[], int> answerLength)
		{
			for (int attempt = 0; ; attempt++)
			{
				try
				{
					return RequestOnce(slaveId, function, data, answerLength);
				}
				catch (IOException) when (attempt < Retries)
				{
				}
				catch (TimeoutException) when (attempt < Retries)
				{
				}
			}
		}

		private byte[] RequestOnce(byte slaveId, byte function, byte[] data, Func<byte[], int> answerLength)
		{
			byte[] frame = new byte[data.Length + 4];
			frame[0] = slaveId;
			frame[1] = function;
			Array.Copy(data, 0, frame, 2, data.Length);
			AppendCrc(frame);
			_stream.Write(frame, 0, frame.Length);
			_stream.Flush();

			byte[] head = ReadExactly(2);
			if (head[0] != slaveId)
			{
				throw new IOException($"Answer from slave {head[0]}, expected {slaveId}.");
			}
			if (head[1] == (byte)(function | 0x80))
			{
				byte[] exception = ReadExactly(3);
				throw new IOException($"Slave {slaveId} answered function {function} with exception code {exception[0]}.");
			}
			if (head[1] != function)
			{
				throw new IOException($"Answer with function {head[1]}, expected {function}.");
			}
			byte[] first = ReadExactly(1);
			int length = answerLength(first);
			byte[] rest = ReadExactly(length - 1 + 2);
			byte[] answer = new byte[2 + length + 2];
			Array.Copy(head, answer, 2);
			answer[2] = first[0];
			Array.Copy(rest, 0, answer, 3, rest.Length);
			ushort crc = Crc(answer, answer.Length - 2);
			if (answer[answer.Length - 2] != (byte)crc || answer[answer.Length - 1] != (byte)(crc >> 8))
			{
				throw new IOException("Answer with a wrong CRC.");
			}
			byte[] result = new byte[length];
			Array.Copy(answer, 2, result, 0, length);
			return result;
		}

		private byte[] ReadExactly(int count)
		{
			byte[] buffer = new byte[count];
			int read = 0;
			while (read < count)
			{
				int n = _stream.Read(buffer, read, count - read);
				if (n <= 0)
				{
					throw new IOException("The port closed before the answer was complete.");
				}
				read += n;
			}
			return buffer;
		}

		/// <summary>
		/// Writes the Modbus CRC-16 (polynomial 0xA001, start 0xFFFF) into the frame's last two bytes.
		/// </summary>
		public static void AppendCrc(byte[] frame)
		{
			ushort crc = Crc(frame, frame.Length - 2);
			frame[frame.Length - 2] = (byte)crc;
			frame[frame.Length - 1] = (byte)(crc >> 8);
		}

		public static ushort Crc(byte[] data, int count)
		{
			ushort crc = 0xFFFF;
			for (int i = 0; i < count; i++)
			{
				crc ^= data[i];
				for (int bit = 0; bit < 8; bit++)
				{
					crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
				}
			}
			return crc;
		}
	}
}

namespace Modbus.Device
{
	using Modbus.IO;

	public interface IModbusSerialMaster : IDisposable
	{
		ModbusSerialTransport Transport { get; }

		ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);

		void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value);

		void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data);

		void WriteSingleCoil(byte slaveAddress, ushort coilAddress, bool value);
	}

	/// <summary>
	/// Modbus RTU master: function codes 3 (read holding registers), 5 (write coil), 6 (write register)
	/// and 16 (write registers); register values travel high byte first.
	/// </summary>
	public class ModbusSerialMaster : IModbusSerialMaster
	{
		private ModbusSerialTransport _transport;

		private ModbusSerialMaster(ModbusSerialTransport transport)
		{
			_transport = transport;
		}

		public ModbusSerialTransport Transport => _transport;

		public static ModbusSerialMaster CreateRtu(SerialPort serialPort)
		{
			return CreateRtu(serialPort.BaseStream);
		}

		public static ModbusSerialMaster CreateRtu(Stream stream)
		{
			return new ModbusSerialMaster(new ModbusSerialTransport(stream));
		}

		public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
		{
			byte[] answer = _transport.Request(slaveAddress, 3, Words(startAddress, numberOfPoints), first => 1 + first[0]);
			ushort[] registers = new ushort[numberOfPoints];
			for (int i = 0; i < numberOfPoints; i++)
			{
				registers[i] = (ushort)((answer[1 + 2 * i] << 8) | answer[2 + 2 * i]);
			}
			return registers;
		}

		public void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value)
		{
			_transport.Request(slaveAddress, 6, Words(registerAddress, value), first => 4);
		}

		public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data)
		{
			byte[] request = new byte[5 + 2 * data.Length];
			Array.Copy(Words(startAddress, (ushort)data.Length), request, 4);
			request[4] = (byte)(2 * data.Length);
			Array.Copy(Words(data), 0, request, 5, 2 * data.Length);
			_transport.Request(slaveAddress, 16, request, first => 4);
		}

		public void WriteSingleCoil(byte slaveAddress, ushort coilAddress, bool value)
		{
			_transport.Request(slaveAddress, 5, Words(coilAddress, value ? (ushort)0xFF00 : (ushort)0), first => 4);
		}

		public void Dispose()
		{
			_transport = null;
		}

		private static byte[] Words(params ushort[] words)
		{
			byte[] bytes = new byte[2 * words.Length];
			for (int i = 0; i < words.Length; i++)
			{
				bytes[2 * i] = (byte)(words[i] >> 8);
				bytes[2 * i + 1] = (byte)words[i];
			}
			return bytes;
		}
	}
}

namespace Modbus.Utility
{
	public static class ModbusUtility
	{
		/// <summary>
		/// Joins two registers into one 32-bit value, the first the high word.
		/// </summary>
		public static uint GetUInt32(ushort highOrderValue, ushort lowOrderValue)
		{
			return ((uint)highOrderValue << 16) | lowOrderValue;
		}
	}
}
