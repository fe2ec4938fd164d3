using System;
using System.IO.Ports;
using System.Linq;

namespace Tool.TestCenter.Core.Robot.Braccio
{
	/// <summary>
	/// Tracks the last commanded joint angles in M1 to M6 so single-motor moves can resend the full
	/// six-joint frame.
	/// </summary>
	public class RoboMovement : RoboInterface
	{
		public int SafetyPositionM1 = 90;
		public int SafetyPositionM2 = 45;
		public int SafetyPositionM3 = 180;
		public int SafetyPositionM4 = 180;
		public int SafetyPositionM5 = 90;
		public int SafetyPositionM6 = 10;
		public int M1 { get; set; }
		public int M2 { get; set; }
		public int M3 { get; set; }
		public int M4 { get; set; }
		public int M5 { get; set; }
		public int M6 { get; set; }
		public SerialPort Port { get; set; }

		public RoboMovement()
		{
			M1 = SafetyPositionM1;
			M2 = SafetyPositionM2;
			M3 = SafetyPositionM3;
			M4 = SafetyPositionM4;
			M5 = SafetyPositionM5;
			M6 = SafetyPositionM6;
		}

		/// <summary>
		/// Connect to the USB port used by arduino braccio
		/// </summary>
		/// <param name="portName">Name of the serialport, i.e. COM3</param>
		/// <param name="baudRate">Baud rate, i.e. 9600</param>
		/// <returns></returns>
		public bool Connect(string portName, int baudRate)
		{
			Port = new SerialPort(portName, baudRate);
			// Port is opened before NewLine is set; ReadLine in MoveToPosition depends on the "\n"
			// terminator.
			Port.Open();
			//Important for ReadLine to work properly
			Port.NewLine = "\n";
			return true;
		}

		public bool CloseGripper()
		{
			return MoveMotor("M6", 60);
		}

		public bool GoToSafetyPosition()
		{
			return MoveToPosition(SafetyPositionM1, SafetyPositionM2, SafetyPositionM3, SafetyPositionM4, SafetyPositionM5, SafetyPositionM6);
		}

		/// <summary>
		/// Moves the given joint to the new position
		/// </summary>
		/// <param name="nameOfMotor">M1, M2, M3, M4, M5, M6</param>
		/// <param name="position">Target position of the joint</param>
		/// <returns></returns>
		public bool MoveMotor(string nameOfMotor, int position)
		{
			// Only the named joint changes; the other five reuse the last positions sent.
			switch (nameOfMotor.ToUpper())
			{
				case "M1":
					return MoveToPosition(position, M2, M3, M4, M5, M6);
				case "M2":
					return MoveToPosition(M1, position, M3, M4, M5, M6);
				case "M3":
					return MoveToPosition(M1, M2, position, M4, M5, M6);
				case "M4":
					return MoveToPosition(M1, M2, M3, position, M5, M6);
				case "M5":
					return MoveToPosition(M1, M2, M3, M4, position, M6);
				case "M6":
					return MoveToPosition(M1, M2, M3, M4, M5, position);
				default:
					throw new ArgumentException();
			}
		}

		/// <summary>
		/// Moves the Braccio to the given positon.
		/// M6 means the gripper, the only special motor where the closing amount differs depending on the block size that is handled
		/// </summary>
		/// <param name="m1">M1 Basis bottom</param>
		/// <param name="m2">M2 Shoulder</param>
		/// <param name="m3">M3 Elbow</param>
		/// <param name="m4">M4 Wrist Vertical</param>
		/// <param name="m5">M5 Wrist Rotation</param>
		/// <param name="m6">M6 Gripper</param>
		/// <returns></returns>
		public bool MoveToPosition(int m1, int m2, int m3, int m4, int m5, int m6)
		{
			// Each check throws on an out-of-range value, so nothing is written to the port unless
			// all six pass.
			IsPositionValidForMotor("M1", m1);
			var m1bytes = ConvertIntToByteArray(m1);
			IsPositionValidForMotor("M2", m2);
			var m2bytes = ConvertIntToByteArray(m2);
			IsPositionValidForMotor("M3", m3);
			var m3bytes = ConvertIntToByteArray(m3);
			IsPositionValidForMotor("M4", m4);
			var m4bytes = ConvertIntToByteArray(m4);
			IsPositionValidForMotor("M5", m5);
			var m5bytes = ConvertIntToByteArray(m5);
			IsPositionValidForMotor("M6", m6);
			var m6bytes = ConvertIntToByteArray(m6);
			// Frame is 19 bytes: six joints as three ASCII digits each, then a newline, e.g. 90
			// becomes "090".
			var serialData = new byte[]
			{
				m1bytes[0], m1bytes[1], m1bytes[2],
				m2bytes[0], m2bytes[1], m2bytes[2],
				m3bytes[0], m3bytes[1], m3bytes[2],
				m4bytes[0], m4bytes[1], m4bytes[2],
				m5bytes[0], m5bytes[1], m5bytes[2],
				m6bytes[0], m6bytes[1], m6bytes[2],
				Convert.ToByte('\n')
			};

			Port.Write(serialData, 0, serialData.Length);
			System.Console.WriteLine(serialData.ToString());

			//wait for move to exit
			for (int i = 0; i < 100; i++)
			{
				var data = Port.ReadLine();
				System.Console.WriteLine(data);
				if (data.StartsWith("Complete")) break;
			}

			System.Console.WriteLine("Moved");
			// Stored positions are updated only after the frame was sent, so they reflect the last
			// commanded move.
			M1 = m1;
			M2 = m2;
			M3 = m3;
			M4 = m4;
			M5 = m5;
			M6 = m6;

			return true;
		}

		public bool OpenGripper()
		{
			return MoveMotor("M6", 10);
		}

		public bool Disconnect()
		{
			Port.Close();
			return true;
		}

		/// <summary>
		/// format odered byte array to be fed to arduino
		/// </summary>
		/// <param name="position">must be ordered from most significant to least significant</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="ArgumentException"></exception>
		public static byte[] FormattedPosition(byte[] position)
		{
			if (position == null)
				throw new ArgumentNullException("Given position was null! Not able to format");

			if (position.Length > 3)
				throw new ArgumentException($"Argument byteValue's length is bigger than 3, {position.Length}");

			//add '0' chars ...i know ugly...but works for our purpose
			if (position.Length == 2)
				position = new byte[]
				{
					0x30,
					position[0],
					position[1]
				};
			else if (position.Length == 1)
				position = new byte[]
				{
					0x30,
					0x30,
					position[0]
				};

			return position;
		}

		/// <summary>
		/// Converts given integer to a byte array
		/// </summary>
		/// <param name="pos"></param>
		/// <returns></returns>
		/// <exception cref="ArgumentException"></exception>
		public static byte[] ConvertIntToByteArray(int pos)
		{
			if (pos < 0)
				throw new ArgumentException("pos cannot be negative");

			// Uses the decimal digits as ASCII bytes; values of 1000 or more give four bytes and
			// make FormattedPosition throw.
			return FormattedPosition(pos.ToString()
				.ToCharArray()
				.Select(c => (byte)c)
				.ToArray());
		}
		/// <summary>
		/// Throws rather than returning false on a bad value, so the bool result is always true. M2
		/// allows 15 to 165 and the gripper M6 allows 10 to 73.
		/// </summary>
		public static bool IsPositionValidForMotor(string nameOfMotor, int pos)
		{
			switch (nameOfMotor.ToUpper())
			{
				case "M1":
					if (pos < 0 || pos > 180) throw new ArgumentException($"Values for M1 have to be in between 0 and 180, not {pos}");
					return true;
				case "M2":
					if (pos < 15 || pos > 165) throw new ArgumentException($"Values for M2 have to be in between 15 and 165, not {pos}");
					return true;
				case "M3":
					if (pos < 0 || pos > 180) throw new ArgumentException($"Values for M3 have to be in between 0 and 180, not {pos}");
					return true;
				case "M4":
					if (pos < 0 || pos > 180) throw new ArgumentException($"Values for M4 have to be in between 0 and 180, not {pos}");
					return true;
				case "M5":
					if (pos < 0 || pos > 180) throw new ArgumentException($"Values for M5 have to be in between 0 and 180, not {pos}");
					return true;
				case "M6":
					if (pos < 10 || pos > 73) throw new ArgumentException($"Values for M6 have to be in between 10 and 73, not {pos}");
					return true;
				default:
					throw new ArgumentException();
			}
		}
	}
}
