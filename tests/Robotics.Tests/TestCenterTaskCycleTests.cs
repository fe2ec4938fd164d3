using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using CALREFEN.Driver.Spectrometer.Simulation.Devices;
using Tool.TestCenter.Core.HardwareDevice;
using Tool.TestCenter.Core.MaterialNumber;
using Tool.TestCenter.Core.PackageLabel;
using Tool.TestCenter.Core.SerialNumber;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.Workflow.Tasks;
using Xunit;

namespace Robotics.Tests
{
	public class TestCenterTaskCycleTests
	{
		private static string NewFolder()
		{
			// Each call gets a new folder under the temp path; the tests do not delete it.
			var folder = Path.Combine(Path.GetTempPath(), "TestCenterTaskCycleTests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		private static string WriteProtocol(string folder, string block, string status, DateTime when)
		{
			var path = Path.Combine(folder, block + ".ini");
			// header_1 and header_2 hold the run's date and time, header_10 the block id, and
			// header_11 the status that the theory varies.
			File.WriteAllLines(path, new[]
			{
				"[header_1]", "value=" + when.ToString("yyyy-MM-dd"),
				"[header_2]", "value=" + when.ToString("HH:mm:ss"),
				"[header_3]", "value=4711",
				"[header_10]", "value=" + block,
				"[header_11]", "value=" + status,
				"[QVID]", "value=/012345/"
			});
			return path;
		}

		private static TestBlockInfo Block(string order, string shortId, string fullId)
		{
			// TestBlockIdFull is set to the same id that names the protocol file, e.g. "M1_ST".
			return new TestBlockInfo("P", order, "1234567890123", shortId, shortId, 0, shortId, "Standard", "", "", "", "", "")
			{
				TestBlockIdFull = fullId
			};
		}

		[Theory]
		[InlineData("Passed", true, "")]
		[InlineData("Failed", false, "ProtocolCheckRunnerBase_IniDataSuccess")]
		public void ProtocolCheck_EveryEarlierTestBlockMustHavePassed(string secondBlockStatus, bool passes, string error)
		{
			// The first block passed two hours ago; the second block, which is the one being
			// checked, ran one hour ago. Both are well inside the 30 and 60 day spans passed to
			// the runner.
			var folder = NewFolder();
			var files = new[]
			{
				WriteProtocol(folder, "M1_FT", "Passed", DateTime.Now.AddHours(-2)),
				WriteProtocol(folder, "M1_ST", secondBlockStatus, DateTime.Now.AddHours(-1))
			};
			var blocks = new List<TestBlockInfo> { Block("1", "FT", "M1_FT"), Block("2", "ST", "M1_ST") };

			var runner = new ProtocolCheckRunner(files, blocks, new MaterialNumberModel("1234567890123"), new SerialNumberModel("0000012345"),
				blocks[1], TimeSpan.FromDays(30), TimeSpan.FromDays(60), false, "4711");

			Assert.Equal(passes, runner.Execute());
			// An empty string means no error key; a Failed status gives the key from the theory
			// row.
			Assert.Equal(error, runner.GetLastErrorMsg().Item1);
		}

		[Fact]
		public void PackageLabelPrint_SendsTheZplLabelWithTheSerialBarcodeToThePrinter()
		{
			// The listener binds fixed port 9100 on loopback; Start throws if the port is taken.
			var printer = new TcpListener(IPAddress.Loopback, 9100);
			printer.Start();
			var received = Task.Run(() =>
			{
				using var client = printer.AcceptTcpClient();
				return new StreamReader(client.GetStream()).ReadToEnd();
			});

			var print = new PackageLabelPrint(new MaterialNumberModel("1234567890123"), new SerialNumberModel("0000012345"), "Spectrometer",
				"127.0.0.1", "ZplLabelProduct300Dpi62X29", 1, "SN;8;X");

			Assert.True(print.Execute());
			Assert.True(received.Wait(TimeSpan.FromSeconds(10)));
			printer.Stop();
			// TrimStart allows whitespace before the label start ^XA.
			Assert.StartsWith("^XA", received.Result.TrimStart());
			Assert.Contains("SN00012345X", received.Result);
		}

		[Fact]
		public void ScanDevices_TheSelectedSimulatedSpectrometerIsReadWithItsSerial()
		{
			var device = SimCoronaVisNirSingleBeamDevice.CreateInstance();
			TcHardwareDeviceManager.SetDeviceSerial(device, "004711");
			var task = new TcTaskScanDevices();

			task.ConfigureSelectedDevice(device);

			Assert.Same(device, task.SpectrometerDevice);
			Assert.Equal("004711", task.DeviceInfo.DeviceSerial);
			// Passing null throws TcTaskOperationException with SpectrometerDeviceNotAvailable
			// instead of keeping the earlier device.
			Assert.Equal(TcTaskErrorNumber.SpectrometerDeviceNotAvailable, Assert.Throws<TcTaskOperationException>(() => task.ConfigureSelectedDevice(null)).ErrorNumber);
		}
	}
}
