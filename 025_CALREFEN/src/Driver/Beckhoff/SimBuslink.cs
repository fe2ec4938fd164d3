/*
 * Simulates a bus link with no hardware. Reads return the current line of a text input file,
 * zero-padded to 64 bytes, and a background thread moves to the next line every InputSpeed
 * milliseconds, wrapping around at the end. Writes are merged into a 64-byte output image, and
 * when an output folder is set, the image is appended as a formatted line to a timestamped file.
 * The input and output only exist when an input file is configured, and the thread runs from
 * PostSubcomponentsInit until PreSubcomponentsDeInit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Beckhoff
{
	[ComposableType(ComposableKind.BusConnection, "SimBeckhoffBuslinkInterface", "SimulatedBuslinkComposable")]
	public class SimBuslink : BuslinkBase
	{
		/// <summary>
		/// Size in bytes of the simulated process image, used for both reads and writes.
		/// </summary>
		private const int BusSize = 64;
		private const char Separator = ' ';
		/// <summary>
		/// Serializes writes to the output file across threads.
		/// </summary>
		private readonly ReaderWriterLockSlim _outputLock = new ReaderWriterLockSlim();

		private Dictionary<int, byte[]> _input;
		private byte[] _output;
		/// <summary>
		/// Key of the input line that reads return. The background thread advances it.
		/// </summary>
		private int _currentLine;
		private string _outputFile;

		private Thread _inputReaderThread;
		/// <summary>
		/// Ends the SetCurrentLine loop when set to true.
		/// </summary>
		private bool _stopReadingLines;

		public SimBuslink()
		{
			Name = "SimulatedBuslinkComposable".Localize();
		}

		protected override BusChannelType BusChannelType
		{
			get { return BusChannelType.Any; }
		}

		#region Output

		[Property("OutputFolder", "SimulatedBeckhoffBuslinkOutputFolderConfiguration", "Output", "", "", EditorType = EditorType.SharedDirectoryCALREFEN, SortOrder = 2001)]
		public string OutputFolder { get; set; }

		[Property("OutputFormat", "SimulatedBeckhoffBuslinkOutputFormatConfiguration", "Output", "", NumberFormat.Hexadecimal, SortOrder = 2002)]
		public NumberFormat OutputFormat { get; set; }

		#endregion

		#region Input

		[Property("InputFile", "SimulatedBeckhoffBuslinkInputFileConfiguration", "Input", "", null, EditorType = EditorType.FileOpenDialog, FileExtensions = new [] {"Text Files", "txt"}, SortOrder = 1001)]
		public NamedByteData InputFile { get; set; }

		[Property("InputFormat", "SimulatedBeckhoffBuslinkInputFormatConfiguration", "Input", "", NumberFormat.Hexadecimal, SortOrder = 1002)]
		public NumberFormat InputFormat { get; set; }

		[Property("InputSpeed", "SimulatedBeckhoffBuslinkInputSpeedMsConfiguration", "Input", "", 1000, 100, 60000, SortOrder = 1003)]
		public uint InputSpeed { get; set; }

		#endregion

		public override bool PostSubcomponentsInit()
		{
			GetAvailableChannels();
			CheckRegisteredComposables(true);
			CheckRegisteredComposables(false);

			// With no input file nothing further is set up: _output stays null so writes are
			// dropped, and reads return 64 zero bytes.
			if (!NamedByteData.HasData(InputFile))
			{
				return true;
			}

			_output = new byte[BusSize];
			PrepareOutputFile();
			ReadInputFile();

			_stopReadingLines = false;
			_inputReaderThread = new Thread(SetCurrentLine);
			_inputReaderThread.Start();
			return true;
		}

		public override void PreSubcomponentsDeInit()
		{
			base.PreSubcomponentsDeInit();
			_stopReadingLines = true;
			// The loop only checks the flag once per InputSpeed sleep, so Abort stops the thread
			// without waiting for that.
			_inputReaderThread?.Abort();
			_inputReaderThread = null;
		}

		protected override byte[] ReadProcessDataInternal(IBuslinkObjectAttributes buslinkObjectAttributes)
		{
			// The raw whole-bus channel can only be used through a registered composable.
			if (buslinkObjectAttributes.ObjectType == BusChannelType.Any && buslinkObjectAttributes.RegisteredComposable == null)
			{
				throw new ArgumentException($"Unregistered access to profibus in '{Name}'.");
			}

			var value = new byte[BusSize];
			// A shorter input line leaves the remaining bytes zero, and a line longer than 64
			// bytes makes CopyTo throw.
			_input?[_currentLine]?.CopyTo(value, 0);
			return value;
		}

		protected override void WriteProcessDataInternal(IBuslinkObjectAttributes buslinkObjectAttributes, byte[] data, uint offset)
		{
			if (buslinkObjectAttributes.ObjectType == BusChannelType.Any && buslinkObjectAttributes.RegisteredComposable == null)
			{
				throw new ArgumentException($"Unregistered access to profibus in {Name}");
			}

			if (_output == null)
			{
				return;
			}

			// Merges the data into the persistent 64-byte image at offset, so bytes written
			// earlier elsewhere are kept.
			data.CopyTo(_output, offset);

			if (_outputFile == null)
			{
				return;
			}

			// Each write appends the whole image as one new line. It starts with CRLF because the
			// file is written without a trailing line break.
			var lineToWrite = "\r\n" + ConvertToOutputString(_output);
			_outputLock.EnterWriteLock();

			try
			{
				File.AppendAllText(_outputFile, lineToWrite);
			}
			catch (Exception)
			{
				//ignore
			}
			finally
			{
				_outputLock.ExitWriteLock();
			}
		}

		protected override void FillAvailableChannels(List<IBuslinkObjectAttributes> listChannels)
		{
			// Exposes a 64-byte read channel and a 64-byte write channel for the whole bus, a
			// 1-byte state channel, and one port each of digital and analog read and write on
			// clamps 1 to 4.
			listChannels.Add(new BeckhoffBuslinkObjectAttributes {Direction = BusDirection.Read, ObjectType = BusChannelType.Any, ByteSize = BusSize, PortNumber = 0, ClampNumber = 0});
			listChannels.Add(new BeckhoffBuslinkObjectAttributes
				{
					Direction = BusDirection.Read,
					ObjectType = BusChannelType.Any,
					ByteSize = 1,
					PortNumber = 0,
					ClampNumber = 0,
					Subkey = BuslinkBase.StateSubkey
				}
			);
			listChannels.Add(new BeckhoffBuslinkObjectAttributes {Direction = BusDirection.Write, ObjectType = BusChannelType.Any, ByteSize = BusSize, PortNumber = 0, ClampNumber = 0});
			listChannels.Add(new BeckhoffBuslinkObjectAttributes
				{
					Direction = BusDirection.Read,
					ObjectType = BusChannelType.Digital,
					ByteSize = 1,
					PortNumber = 1,
					ClampNumber = 1
				}
			);
			listChannels.Add(new BeckhoffBuslinkObjectAttributes
				{
					Direction = BusDirection.Write,
					ObjectType = BusChannelType.Digital,
					ByteSize = 1,
					PortNumber = 1,
					ClampNumber = 2
				}
			);
			listChannels.Add(new BeckhoffBuslinkObjectAttributes
				{
					Direction = BusDirection.Read,
					ObjectType = BusChannelType.Analog,
					ByteSize = 4,
					PortNumber = 1,
					ClampNumber = 3
				}
			);
			listChannels.Add(new BeckhoffBuslinkObjectAttributes
				{
					Direction = BusDirection.Write,
					ObjectType = BusChannelType.Analog,
					ByteSize = 4,
					PortNumber = 1,
					ClampNumber = 4
				}
			);
		}

		public override LocalizableText GetBusErrorMessage(int busStatus)
		{
			return null;
		}

		public override bool ShouldShowErrorMessage(int busStatus)
		{
			return false;
		}

		public override bool CheckBusIsAvailable(int busStatus)
		{
			// Only status 0 counts as the bus being available.
			return busStatus == 0;
		}

		private void PrepareOutputFile()
		{
			if (string.IsNullOrEmpty(OutputFolder))
			{
				return;
			}

			if (!Directory.Exists(OutputFolder))
			{
				Directory.CreateDirectory(OutputFolder);
			}

			// Each init creates a new file named with the current time, so separate runs do not
			// overwrite each other.
			_outputFile = Path.Combine(OutputFolder, "BeckhoffBuslinkOut_" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".txt");
			var testBytes = new byte[BusSize];

			// The file's first line is a fixed pattern of the values 1 to 64, written before any
			// real output.
			for (var i = 0; i < BusSize; i++)
			{
				testBytes[i] = (byte)(i + 1);
			}

			var lineToWrite = ConvertToOutputString(testBytes);
			_outputLock.EnterWriteLock();

			try
			{
				File.WriteAllText(_outputFile, lineToWrite);
			}
			catch (Exception)
			{
				//ignore
			}
			finally
			{
				_outputLock.ExitWriteLock();
			}
		}

		private void ReadInputFile()
		{
			var inputFile = InputFile.SaveToTempDir();

			try
			{
				_input = new Dictionary<int, byte[]>();

				using (var reader = new StreamReader(inputFile))
				{
					string line;
					// Starts at -1 so the first line of the file is skipped, and the second line
					// becomes key 0.
					var iLine = -1;

					while ((line = reader.ReadLine()) != null)
					{
						if (iLine != -1)
						{
							_input.Add(iLine, ConvertToByteArray(line));
						}

						iLine++;
					}
				}
			}
			finally
			{
				File.Delete(inputFile);
			}
		}

		private string ConvertToOutputString(IEnumerable<byte> value)
		{
			switch (OutputFormat)
			{
				case NumberFormat.Binary:
					// Binary pads each byte to 8 digits, decimal to 3 and hexadecimal to 2
					// lowercase digits, separated by single spaces: byte 10 gives 00001010, 010 or
					// 0a.
					return value.Aggregate(string.Empty, (current, bytes) => $"{current}{Convert.ToString(bytes, 2).PadLeft(8, '0')}{Separator}").Trim(Separator);

				case NumberFormat.Decimal:
					return value.Aggregate(string.Empty, (current, bytes) => $"{current}{Convert.ToString(bytes, 10).PadLeft(3, '0')}{Separator}").Trim(Separator);

				case NumberFormat.Hexadecimal:
					return value.Aggregate(string.Empty, (current, bytes) => $"{current}{Convert.ToString(bytes, 16).PadLeft(2, '0')}{Separator}").Trim(Separator);

				default:
					throw new ArgumentOutOfRangeException("OutputFormat");
			}
		}

		private byte[] ConvertToByteArray(string value)
		{
			var array = value.Split(Separator);
			var result = new byte[array.Length];

			for (var i = 0; i < array.Length; i++)
			{
				// Each part is parsed in the base InputFormat names, so in hexadecimal the line
				// "0a ff" gives {10, 255}.
				result[i] = Convert.ToByte(array[i], (int)InputFormat);
			}

			return result;
		}

		private void SetCurrentLine()
		{
			while (!_stopReadingLines)
			{
				// Wraps to 0 after the last key. The first step comes before the first sleep, so
				// with three lines the keys shown run 1, 2, 0, 1, and so on.
				if (_input == null || _currentLine == _input.Count - 1)
				{
					_currentLine = 0;
				}
				else
				{
					_currentLine++;
				}

				Thread.Sleep((int)InputSpeed);
			}
		}

		/// <summary>
		/// Each value equals its radix, which lets ConvertToByteArray cast it straight to the base
		/// for Convert.ToByte.
		/// </summary>
		public enum NumberFormat
		{
			Binary = 2,
			Decimal = 10,
			Hexadecimal = 16
		}
	}
}
