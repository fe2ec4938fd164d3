using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using CALREFEN.Common.Data;
using CALREFEN.Common.Repository;
using CALREFEN.Referencing;
using CALREFEN.Referencing.Export;
using CALREFEN.Driver.Beckhoff;
using CALREFEN.Driver.Beckhoff.Ads;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Spectrometer;
using OfficeOpenXml;
using Xunit;

namespace Robotics.Tests
{
	public class BeckhoffPlatformTests
	{
		/// <summary>
		/// A BK9000 register read: the request frame goes to a loopback listener standing in for the
		/// coupler, which answers with the register value; the reply frame is parsed back.
		/// </summary>
		[Fact]
		public async Task AdsRegisterRead_FrameReachesCouplerAndReplyIsParsed()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			try
			{
				var coupler = Task.Run(() =>
				{
					using var client = listener.AcceptTcpClient();
					var stream = client.GetStream();
					var request = new byte[AdsProtocolBase.MaxAdsFrameLength];
					var size = stream.Read(request, 0, request.Length);
					Assert.Equal(38 + 12, size);
					Assert.Equal((uint)(size - 6), BitConverter.ToUInt32(request, 2));
					Assert.Equal((ushort)AdsCommandId.Read, BitConverter.ToUInt16(request, 22));
					Assert.Equal((uint)((9 << 16) + 3), BitConverter.ToUInt32(request, 42));
					Assert.Equal(2u, BitConverter.ToUInt32(request, 46));

					// Reply: same header with target and source swapped, response flag, then result
					// code 0, length 2 and the terminal number 3102 of clamp 3.
					var reply = new byte[38 + 10];
					Array.Copy(request, reply, 38);
					Array.Copy(request, 14, reply, 6, 8);
					Array.Copy(request, 6, reply, 14, 8);
					BitConverter.GetBytes((ushort)(StateFlagsEnum.AdsCommand | StateFlagsEnum.Response)).CopyTo(reply, 24);
					BitConverter.GetBytes(10u).CopyTo(reply, 26);
					BitConverter.GetBytes(2u).CopyTo(reply, 42);
					BitConverter.GetBytes((ushort)3102).CopyTo(reply, 46);
					BitConverter.GetBytes((uint)(reply.Length - 6)).CopyTo(reply, 2);
					stream.Write(reply, 0, reply.Length);
				});

				using var socket = new TcpClient();
				await socket.ConnectAsync(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
				var stream = socket.GetStream();
				var read = new AdsReadProtocol
				{
					AmsTargetNetId = "127.0.0.1.1.1",
					AmsTargetPort = AmsPort.Register,
					AmsSourceNetId = "0.0.0.0.1.1",
					AmsSourcePort = AmsPort.Host,
					RequestIndexGroup = AdsIdxGroup.Register,
					RequestIndexOffset = (9u << 16) + 3,
					RequestLength = 2
				};
				var frame = read.GetFrame();
				stream.Write(frame, 0, frame.Length);

				var buffer = new byte[AdsProtocolBase.MaxAdsFrameLength];
				var received = stream.Read(buffer, 0, buffer.Length);
				await coupler;

				var response = Assert.IsType<AdsReadProtocol>(AdsProtocolBase.CreateFromFrame(buffer, received));
				Assert.Equal(AmsPort.Host, response.AmsTargetPort);
				Assert.Equal("127.0.0.1.1.1", response.AmsSourceNetId);
				Assert.Equal(0u, response.ResponseErrorCode);
				Assert.Equal((ushort)3102, BitConverter.ToUInt16(response.ResponseData, 0));
			}
			finally
			{
				listener.Stop();
			}
		}

		[Fact]
		public void AdsFrame_TooShortOrUnknownCommandIsRefused()
		{
			Assert.Throws<ArgumentException>(() => AdsProtocolBase.CreateFromFrame(new byte[37]));
			var frame = new byte[38];
			BitConverter.GetBytes((ushort)0x7777).CopyTo(frame, 22);
			Assert.Throws<NotSupportedException>(() => AdsProtocolBase.CreateFromFrame(frame));
		}

		/// <summary>
		/// The simulated bus link: a digital output channel switches bits 0 and 2, which land in the
		/// link's output image file at the channel's byte offset; a digital input channel on the same
		/// link reads its byte from the input file and reports the bits set there.
		/// </summary>
		[Fact]
		public void SimBuslink_DigitalOutputIsWrittenAndDigitalInputIsRead()
		{
			var folder = Path.Combine(Path.GetTempPath(), "SimBuslink_" + Guid.NewGuid().ToString("N"));
			var bus = new SimBuslink
			{
				OutputFolder = folder,
				// Header line, then one data line whose byte 1 is 0x12 (bits 1 and 4).
				InputFile = new NamedByteData("input.txt", "header\n00 12 00 00"),
				InputSpeed = 60 * 1000
			};
			var output = new BeckhoffBuslinkDigOutChannel { ByteOffset = 3 };
			var input = new BeckhoffBuslinkDigInChannel { ByteOffset = 1 };
			output.AddLink(bus);
			input.AddLink(bus);
			try
			{
				Assert.True(input.Init());
				Assert.True(output.Init());

				var value = new bool[8];
				value[0] = true;
				value[2] = true;
				output.Write(new DigitalArgument(value));

				var lastLine = File.ReadAllLines(Directory.GetFiles(folder).Single()).Last();
				Assert.Equal("05", lastLine.Split(' ')[3]);
				Assert.Equal(value, output.Read().Data.Value);

				var read = input.Read().Data.Value;
				Assert.Equal(new[] { false, true, false, false, true, false, false, false }, read);
			}
			finally
			{
				output.DeInit();
				input.DeInit();
				Directory.Delete(folder, true);
			}
		}

		/// <summary>
		/// An active-low output on the simulated bus link whose wire byte reads 00 at init, i.e. all
		/// outputs on: a write of output 0 alone leaves the other seven on.
		/// </summary>
		[Fact]
		public void SimBuslink_ActiveLowOutput_MaskedWriteKeepsTheOtherOutputs()
		{
			var folder = Path.Combine(Path.GetTempPath(), "SimBuslink_" + Guid.NewGuid().ToString("N"));
			var bus = new SimBuslink
			{
				OutputFolder = folder,
				InputFile = new NamedByteData("input.txt", "header\n00 00 00 00"),
				InputSpeed = 60 * 1000
			};
			var output = new BeckhoffBuslinkDigOutChannel { ByteOffset = 3, Polarity = DigitalInOutPolarity.LowActive };
			output.AddLink(bus);
			try
			{
				Assert.True(output.Init());

				var mask = new bool[8];
				mask[0] = true;
				output.Write(new DigitalArgument(new bool[8], mask));

				var lastLine = File.ReadAllLines(Directory.GetFiles(folder).Single()).Last();
				Assert.Equal("01", lastLine.Split(' ')[3]);
				Assert.Equal(new[] { false, true, true, true, true, true, true, true }, output.Read().Data.Value);
			}
			finally
			{
				output.DeInit();
				Directory.Delete(folder, true);
			}
		}

		/// <summary>
		/// The simulated bus link with an input file and the default empty output folder still
		/// starts, and its inputs are read.
		/// </summary>
		[Fact]
		public void SimBuslink_InputFileWithoutOutputFolder_Initializes()
		{
			var bus = new SimBuslink
			{
				InputFile = new NamedByteData("input.txt", "header\n00 12 00 00"),
				InputSpeed = 60 * 1000
			};
			var input = new BeckhoffBuslinkDigInChannel { ByteOffset = 1 };
			input.AddLink(bus);
			try
			{
				Assert.True(input.Init());
				Assert.Equal(new[] { false, true, false, false, true, false, false, false }, input.Read().Data.Value);
			}
			finally
			{
				input.DeInit();
			}
		}

		/// <summary>
		/// The reference history export: the embedded template's settings sheet is filled from a
		/// reference measurement and saved to the repository, where the workbook is read back.
		/// </summary>
		[Fact]
		public void ReferenceHistoryExporter_WritesTheSettingsSheetOfTheTemplate()
		{
			var folder = Path.Combine(Path.GetTempPath(), "ReferenceExport_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				var measurement = new SpectralReferenceMeasurementResult
				{
					DeviceCategory = "Corona Plus",
					Timestamp = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc),
					UseFixedDistance = true,
					FixedDistanceInMm = 12,
					RawData = new List<SpectrumSourceCompensationData>(),
					ModuleData = new SpectralReferenceMeasurementResultModuleData[0],
				};

				ReferenceHistoryExporter.Export(new FileSystemDirectoryRepository(folder), "history.xlsx", measurement);

				using var package = new ExcelPackage(new FileInfo(Path.Combine(folder, "history.xlsx")));
				var sheet = package.Workbook.Worksheets["MU Einstellungen"];
				var map = new ExcelHeaderAddressMap(sheet);
				Assert.Equal("Corona Plus", sheet.Cells[map.GetCellRightOf("Gerätekategorie").Address].Value);
				Assert.Equal(12d, Convert.ToDouble(sheet.Cells[map.GetCellRightOf("Eingestellter Abstand").Address].Value));
				Assert.Equal(true, sheet.Cells[map.GetCellRightOf("Fester Probenabst").Address].Value);
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}
	}
}
