/*
 * Drives device-facing tasks over a Linux pseudo terminal that stands in for their serial port.
 * PortPeer holds the master side and hands its slave path to the program as the port name. A
 * background task plays the device on the master side, either the robot arm, which answers each
 * line, or RunLeakTester, which answers each Modbus RTU frame. That task ends when the program
 * closes the port, so waiting on it also checks the close. OperatorRecorder, built with
 * DispatchProxy.Create for IUILink, records the dialogs a task shows. The certificate tests write
 * spectrum files with metadata and let CertificateManager choose among them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.IO;
using CALREFEN.IO.Aspect;
using Tool.TestCenter.AppController.Composable;
using Tool.TestCenter.AppController.Composable.Ateq;
using Tool.TestCenter.AppController.TestEquipment;
using Tool.TestCenter.Core.Certificate;
using Tool.TestCenter.Core.MaterialNumber;
using Tool.TestCenter.Core.BarCode;
using Tool.TestCenter.Core.Robot.Braccio;
using Tool.TestCenter.Core.SerialNumber;
using Tool.TestCenter.Tests.PackLabelCheck;
using Tool.TestCenter.Workflow.FunctionalTests;
using Tool.TestCenter.Workflow.Tasks;
using Xunit;

namespace Robotics.Tests
{
	public class TestCenterTaskTests
	{
		/// <summary>
		/// The other end of a serial port: a Linux pseudo terminal whose slave side the program opens as its port.
		/// </summary>
		private sealed class PortPeer : IDisposable
		{
			/// <summary>
			/// Plain libc calls; read and write return ssize_t, which IntPtr matches in size.
			/// </summary>
			[DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
			[DllImport("libc")] private static extern int grantpt(int fd);
			[DllImport("libc")] private static extern int unlockpt(int fd);
			[DllImport("libc")] private static extern IntPtr ptsname(int fd);
			[DllImport("libc")] private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
			[DllImport("libc")] private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
			[DllImport("libc")] private static extern int close(int fd);

			private readonly int _master;

			public PortPeer()
			{
				_master = posix_openpt(0x102); // O_RDWR | O_NOCTTY
				// grantpt and then unlockpt must both run on the master before the slave side can
				// be opened.
				grantpt(_master);
				unlockpt(_master);
				// ptsname returns a path such as /dev/pts/N in a static buffer, so it is copied
				// into a string at once.
				PortName = Marshal.PtrToStringAnsi(ptsname(_master));
			}

			public string PortName { get; }

			/// <summary>
			/// The next line the program wrote, or null once it has closed the port.
			/// </summary>
			public string ReadLine()
			{
				// Reads one byte at a time so that no bytes after the newline are taken. For
				// program output "090045180180090010\r\n" it returns "090045180180090010". A read
				// that does not return exactly one byte, as happens once the slave is closed, ends
				// with null.
				var line = new StringBuilder();
				var one = new byte[1];
				while (true)
				{
					if (read(_master, one, (IntPtr)1) != (IntPtr)1) return null;
					if (one[0] == '\n') return line.ToString();
					if (one[0] != '\r') line.Append((char)one[0]);
				}
			}

			public byte[] Read(int count)
			{
				// Blocks until count bytes have come, or returns null if the port closes partway.
				var bytes = new byte[count];
				for (var done = 0; done < count; done++)
				{
					var one = new byte[1];
					if (read(_master, one, (IntPtr)1) != (IntPtr)1) return null;
					bytes[done] = one[0];
				}
				return bytes;
			}

			/// <summary>
			/// One write call, with no check that every byte was taken.
			/// </summary>
			public void Write(byte[] bytes) => write(_master, bytes, (IntPtr)bytes.Length);

			public void WriteLine(string text)
			{
				var bytes = Encoding.ASCII.GetBytes(text + "\n");
				write(_master, bytes, (IntPtr)bytes.Length);
			}

			public void Dispose() => close(_master);
		}

		/// <summary>
		/// The operator's side of a task: every dialog and status text the task shows is noted and answered with the first button.
		/// </summary>
		public class OperatorRecorder : DispatchProxy
		{
			public List<string> Shown { get; } = new List<string>();

			/// <summary>
			/// Each call is noted as "Name:firstArgument". A value-typed return gets its default,
			/// zero for an enum or false for a bool; reference types and void get null.
			/// </summary>
			protected override object Invoke(MethodInfo method, object[] args)
			{
				Shown.Add(method.Name + ":" + args.FirstOrDefault());
				// void is excluded because Activator cannot create an instance of it.
				return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
			}
		}

		private static string NewFolder()
		{
			var folder = Path.Combine(Path.GetTempPath(), "TestCenterTaskTests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		[Fact]
		public void BraccioScript_RepeatIsExpandedAndEveryMoveGoesToThePortAsOneFrame()
		{
			var script = Path.Combine(NewFolder(), "pick.rbd");
			// Worked from the asserts: the comment line is skipped, and REPEAT 2 sends the Move
			// twice. Each of the six values is padded to three digits (90 to 090, 10 to 010).
			// Motor(m6, 60) resends the last position with only the sixth value changed to 060.
			File.WriteAllLines(script, new[]
			{
				"; pick and place",
				"Start",
				"REPEAT 2",
				"Move(90, 45, 180, 180, 90, 10)",
				"END REPEAT",
				"Motor(m6, 60)",
				"Stop"
			});
			using var robot = new PortPeer();
			var frames = new List<string>();
			// The arm answers "Complete" to every frame and stops when ReadLine returns null, that
			// is once the interpreter has closed its port.
			var arm = Task.Run(() =>
			{
				for (var frame = robot.ReadLine(); frame != null; frame = robot.ReadLine())
				{
					frames.Add(frame);
					robot.WriteLine("Complete");
				}
			});
			var messages = new List<string>();

			var interpreter = new ScriptInterpreter(script, robot.PortName, (key, parameters) => messages.Add(key));

			Assert.True(interpreter.ReadIn());
			// The arm task ends only after the port is closed, so this Wait also checks that the
			// script disconnects.
			Assert.True(arm.Wait(TimeSpan.FromSeconds(10)));
			Assert.Equal(new[] { "090045180180090010", "090045180180090010", "090045180180090060" }, frames);
			Assert.Equal(new[] { "RobotControlConnect", "MoveToPosition", "MoveToPosition", "MoveMotor", "RobotControlDisconnect" }, messages);
		}

		/// <summary>
		/// The leak tester's side of the Modbus RTU line: keeps its registers, runs one cycle when started and answers
		/// every frame (register values low byte first, as the tester sends them). Returns the frames it was sent.
		/// </summary>
		private static List<(byte Function, ushort Address, ushort[] Values)> RunLeakTester(PortPeer line, uint pressure, uint leak)
		{
			// Holds the register values written so far, keyed by register address.
			var registers = new Dictionary<int, ushort>();
			var frames = new List<(byte, ushort, ushort[])>();
			// Number of step-code reads still to answer with Test after a start; set to 3 when the
			// start coil is written.
			var cycleReads = 0;
			// The first six bytes are slave address, function code, register address (high byte
			// first) and two more bytes, which are the quantity for function 3 and the coil value
			// for function 5.
			for (var head = line.Read(6); head != null; head = line.Read(6))
			{
				// Worked: a head of 01 03 00 10 00 02 gives address 16 and a read of 2 registers.
				var address = (ushort)(head[2] << 8 | head[3]);
				var answer = head.ToList();
				// For function 16 (write multiple registers), a byte count follows the head and
				// then that many data bytes; otherwise the last two head bytes are the data. The
				// following Read(2) discards the CRC.
				var data = head[1] == 16 ? line.Read(line.Read(1)[0]) : head.Skip(4).ToArray();
				line.Read(2);
				var values = Enumerable.Range(0, data.Length / 2).Select(i => (ushort)(data[2 * i] | data[2 * i + 1] << 8)).ToArray();
				// Function 3 (read holding registers): the reply is slave, 3, byte count, then
				// each value low byte first. The step code reads Test three times after a start
				// and None from the fourth read on, because of the post-decrement.
				if (head[1] == 3)
				{
					values = new[] { (ushort)(head[4] << 8 | head[5]) };
					answer = new List<byte> { head[0], 3, (byte)(2 * values[0]) };
					for (var i = 0; i < values[0]; i++)
					{
						var value = address + i == (int)AteqWordAddress.ReadStepCode ? (ushort)(cycleReads-- > 0 ? AteqCycleStep.Test : AteqCycleStep.None)
							: registers.GetValueOrDefault(address + i);
						answer.AddRange(new[] { (byte)value, (byte)(value >> 8) });
					}
				}
				else if (head[1] == 5 && address == (ushort)AteqBitAddress.Start)
				{
					cycleReads = 3;
					var result = new uint[] { 0, pressure, (uint)AteqUnit.Millibar, leak, (uint)AteqUnit.Millibar };
					registers[(int)AteqWordAddress.LastResultAlarmCode] = 0;
					for (var i = 1; i < result.Length; i++)
					{
						registers[(int)AteqWordAddress.LastResultAlarmCode + 2 * i - 1] = (ushort)result[i];
						registers[(int)AteqWordAddress.LastResultAlarmCode + 2 * i] = (ushort)(result[i] >> 16);
					}
					// One result waiting in the queue, for the program to read.
					registers[(int)AteqWordAddress.ReadFifoResultCount] = 1;
				}
				else if (head[1] != 5)
				{
					// Only multi-register writes are stored; coil writes at other addresses, such
					// as the queue reset, change nothing.
					for (var i = 0; i < values.Length; i++) registers[address + i] = values[i];
				}
				// For a read, Values holds just the register count asked for.
				frames.Add((head[1], address, values));
				// For functions 5 and 16 the head is echoed back. Two zero bytes are added because
				// an array cannot grow, so AppendCrc puts the CRC into these last two bytes.
				var reply = answer.Concat(new byte[2]).ToArray();
				Modbus.IO.ModbusSerialTransport.AppendCrc(reply);
				line.Write(reply);
			}
			return frames;
		}

		[Fact]
		public void PressureLoss_WritesTheTestProgramToTheLeakTesterRunsOneCycleAndReadsItsResult()
		{
			using var line = new PortPeer();
			var leakTester = Task.Run(() => RunLeakTester(line, 100500, 200));
			var tester = new AteqModbusConnection(1, line.PortName);
			var equipment = new TestEquipmentPressureTestController();
			((IComposable)equipment).AddLink(tester, false);
			var station = new TestCenterApplicationController();
			((IComposable)station).AddLink(equipment, false);
			// The port is opened as the last init step does; the step before it takes only ports the system lists, which a pseudo terminal is not.
			Assert.True(tester.PostSubcomponentsInit());
			var operatorSide = DispatchProxy.Create<IUILink, OperatorRecorder>();
			var task = new TcTest_PressureLoss { TestCenterApplicationController = station, UILink = operatorSide, FillTime = 2, StabilizationTime = 3, TestTime = 1, DumpTime = 0 };

			// The task returns Continue after one full cycle; the port is then closed so the
			// tester task can end.
			Assert.Equal(TcTaskResult.Continue, task.ExecuteOperations());
			tester.PreSubcomponentsDeInit();
			Assert.True(leakTester.Wait(TimeSpan.FromSeconds(10)));

			var frames = leakTester.Result;
			// Takes the last write of a parameter, since a parameter may be written more than
			// once.
			ushort[] Parameter(AteqParameter parameter) => frames.Last(f => f.Function == 16 && f.Address == (ushort)AteqWordAddress.WriteParameters && f.Values[1] == (ushort)parameter).Values;
			var programName = frames.Single(f => f.Address == (ushort)AteqWordAddress.ReadWriteProgramName).Values;
			// Each register holds two ASCII characters, low byte first; BitConverter gives that
			// order on the little-endian machines the test runs on, and the trailing NULs are
			// trimmed.
			Assert.Equal("Halos", Encoding.ASCII.GetString(programName.SelectMany(BitConverter.GetBytes).ToArray()).TrimEnd('\0'));
			// Worked: FillTime = 2 is written as 2000 in the low value word with 0 in the high
			// word, after a leading 1 and the parameter id.
			Assert.Equal(new ushort[] { 1, (ushort)AteqParameter.FillTime, 2000, 0 }, Parameter(AteqParameter.FillTime));
			Assert.Equal(new ushort[] { 1, (ushort)AteqParameter.NaturalRejectLevelTest, 500, 0 }, Parameter(AteqParameter.NaturalRejectLevelTest));
			Assert.Equal(new ushort[] { 1, (ushort)AteqParameter.MinPressure, 0, 0 }, Parameter(AteqParameter.MinPressure));
			// The queue is reset before the start and again after the result has been read.
			Assert.Equal(new[] { AteqBitAddress.FifoReset, AteqBitAddress.Start, AteqBitAddress.FifoReset },
				frames.Where(f => f.Function == 5).Select(f => (AteqBitAddress)f.Address));
			Assert.Contains(frames, f => f.Function == 3 && f.Address == (ushort)AteqWordAddress.LastResultLeakHighPart);
			Assert.Contains("ShowStatusMessage:WaitForEndWithTimeout", ((OperatorRecorder)(object)operatorSide).Shown);
		}

		[Fact]
		public void PressureLoss_WithoutLeakTesterTheOperatorIsToldAndTheWorkflowGoesOn()
		{
			var operatorSide = DispatchProxy.Create<IUILink, OperatorRecorder>();
			// No leak tester is linked to the controller, so the task only tells the operator and
			// still returns Continue.
			var task = new TcTest_PressureLoss { TestCenterApplicationController = new TestCenterApplicationController(), UILink = operatorSide };

			Assert.Equal(TcTaskResult.Continue, task.ExecuteOperations());
			Assert.Equal(new[] { "ShowUserMessage:AteqModbusConnectionNotConfigured" }, ((OperatorRecorder)(object)operatorSide).Shown);
		}

		[Theory]
		[InlineData("0000012345", true, "")]
		[InlineData("0000054321", false, "PackLabel3000_DeviceTypePlateInvalid")]
		public void PackageLabelCheck_SerialOfTheScannedLabelMustBeTheTypePlateSerial(string typePlateSerial, bool passes, string error)
		{
			var label = new BarCodeJdPackageLabel("4711081212345");
			Assert.True(label.IsValid());
			// The 10-digit serial read from the label must equal the type plate serial. The first
			// theory row shows it is 0000012345.
			var runner = new PackLabelCheckHarveltLab3000Runner(new SerialNumberModel(label.GetSerialNumberLength10()), new SerialNumberModel(typePlateSerial));

			Assert.Equal(passes, runner.Execute());
			Assert.Equal(error, runner.GetLastErrorMsg().Item1);
		}

		/// <summary>
		/// Writes a spectrum file carrying the metadata CertificateManager filters on: equipment
		/// number, sub type, material number and validity date, in the dashed and yyyy-MM-dd forms
		/// shown.
		/// </summary>
		private static string WriteCertificate(string folder, string name, string equipmentNumber, string materialNumber, DateTime validUntil)
		{
			var spectrum = new Spectrum(new[] { 0.9, 0.92 }, new[] { 400.0, 500.0 }) { ExtendedInfo = new SpectrumInformation(CalrefenDateTime.UtcNow) };
			spectrum.ExtendedInfo.AdditionalProperties.Add(new Property(CertificateManager.TestEquipmentNumberKey, typeof(string), equipmentNumber));
			spectrum.ExtendedInfo.AdditionalProperties.Add(new Property(CertificateManager.SubTypeKey, typeof(string), "White"));
			spectrum.ExtendedInfo.AdditionalProperties.Add(new Property(CertificateManager.MaterialNumberKey, typeof(string), materialNumber));
			spectrum.ExtendedInfo.AdditionalProperties.Add(new Property(CertificateManager.ValidityDateKey, typeof(string), validUntil.ToString("yyyy-MM-dd")));
			var path = Path.Combine(folder, name);
			using var file = new SerialAspectFilePersistence { Filename = path };
			file.Write(new MetaDataSpectrum(spectrum), true);
			return path;
		}

		[Fact]
		public void EquipmentCertificates_OnlyTheValidCertificateOfTheEquipmentAndMaterialIsTaken()
		{
			var folder = NewFolder();
			var valid = WriteCertificate(folder, "valid.sdat", "123456-7890-123", "654321-0000-001", DateTime.Now.AddDays(100));
			WriteCertificate(folder, "expired.sdat", "123456-7890-123", "654321-0000-001", DateTime.Now.AddDays(-10));
			WriteCertificate(folder, "otherMaterial.sdat", "123456-7890-123", "111111-0000-001", DateTime.Now.AddDays(100));
			WriteCertificate(folder, "otherEquipment.sdat", "999999-7890-123", "654321-0000-001", DateTime.Now.AddDays(100));

			// The numbers are given as 13 digits and compared with the dashed form stored in the
			// file. Worked: 1234567890123 matches 123456-7890-123, and 6543210000001 matches
			// 654321-0000-001. The expired file and the files for another material or another
			// equipment are left out.
			var result = new CertificateManager(folder).FindSDat(new MaterialNumberModel("1234567890123"), "White", new MaterialNumberModel("6543210000001"), out var found);

			Assert.False(result.IsError);
			Assert.Equal(new[] { valid }, found);
		}

		[Fact]
		public void EquipmentCertificates_WhenNoneIsValidEveryReasonIsReported()
		{
			var folder = NewFolder();
			WriteCertificate(folder, "expired.sdat", "123456-7890-123", "654321-0000-001", DateTime.Now.AddDays(-10));
			WriteCertificate(folder, "otherMaterial.sdat", "123456-7890-123", "111111-0000-001", DateTime.Now.AddDays(100));

			var result = new CertificateManager(folder).FindSDat(new MaterialNumberModel("1234567890123"), "White", new MaterialNumberModel("6543210000001"), out var found);

			Assert.Empty(found);
			// The message names every rejected file and its reason.
			Assert.Contains("'expired.sdat': Not valid since", result.Message);
			Assert.Contains("'otherMaterial.sdat': Material number does not match", result.Message);
			// A folder that does not exist gives an error result even with null numbers.
			Assert.True(new CertificateManager(Path.Combine(folder, "missing")).FindSDat(null, "White", null, out _).IsError);
		}
	}
}
