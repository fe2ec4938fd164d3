using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.IO;
using CALREFEN.IO.Aspect;
using Tool.TestCenter.Core.Certificate;
using Tool.TestCenter.Core.MaterialNumber;
using Tool.TestCenter.Core.BarCode;
using Tool.TestCenter.Core.Robot.Braccio;
using Tool.TestCenter.Core.SerialNumber;
using Tool.TestCenter.Tests.PackLabelCheck;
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
				grantpt(_master);
				unlockpt(_master);
				PortName = Marshal.PtrToStringAnsi(ptsname(_master));
			}

			public string PortName { get; }

			/// <summary>
			/// The next line the program wrote, or null once it has closed the port.
			/// </summary>
			public string ReadLine()
			{
				var line = new StringBuilder();
				var one = new byte[1];
				while (true)
				{
					if (read(_master, one, (IntPtr)1) != (IntPtr)1) return null;
					if (one[0] == '\n') return line.ToString();
					if (one[0] != '\r') line.Append((char)one[0]);
				}
			}

			public void WriteLine(string text)
			{
				var bytes = Encoding.ASCII.GetBytes(text + "\n");
				write(_master, bytes, (IntPtr)bytes.Length);
			}

			public void Dispose() => close(_master);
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
			Assert.True(arm.Wait(TimeSpan.FromSeconds(10)));
			Assert.Equal(new[] { "090045180180090010", "090045180180090010", "090045180180090060" }, frames);
			Assert.Equal(new[] { "RobotControlConnect", "MoveToPosition", "MoveToPosition", "MoveMotor", "RobotControlDisconnect" }, messages);
		}

		[Theory]
		[InlineData("0000012345", true, "")]
		[InlineData("0000054321", false, "PackLabel3000_DeviceTypePlateInvalid")]
		public void PackageLabelCheck_SerialOfTheScannedLabelMustBeTheTypePlateSerial(string typePlateSerial, bool passes, string error)
		{
			var label = new BarCodeJdPackageLabel("4711081212345");
			Assert.True(label.IsValid());
			var runner = new PackLabelCheckHarveltLab3000Runner(new SerialNumberModel(label.GetSerialNumberLength10()), new SerialNumberModel(typePlateSerial));

			Assert.Equal(passes, runner.Execute());
			Assert.Equal(error, runner.GetLastErrorMsg().Item1);
		}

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
			Assert.Contains("'expired.sdat': Not valid since", result.Message);
			Assert.Contains("'otherMaterial.sdat': Material number does not match", result.Message);
			Assert.True(new CertificateManager(Path.Combine(folder, "missing")).FindSDat(null, "White", null, out _).IsError);
		}
	}
}
