/*
 * Exercises the logic behind the CenServiceTool tabs with no device attached: command reflection,
 * bundling firmware into an fwx archive, CAN address parsing, the message log and network address
 * conversion. The firmware test works in a temp folder unique to the run and deletes it
 * afterwards, even on failure. The connection test uses the shared ConnectionViewModel.Current
 * instance, so the address it sets stays in that static state.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.SpectrometerMeasurement;
using CALREFEN.Driver.Spectrometer.Centaurus.UpdateService;
using CALREFEN.IO.IntelHex;
using Tool.CenServiceTool;
using Tool.CenServiceTool.ViewModels;
using Xunit;

namespace Robotics.Tests
{
	/// <summary>
	/// CenServiceTool (017) tab jobs whose logic runs without WPF types. The tabs' device calls go
	/// through MainWindowViewModel.Current, whose spectrometer tab creates a WPF chart, so those
	/// paths are not run here.
	/// </summary>
	public class CenServiceToolTests
	{
		[Fact]
		public void CommandsTab_ReflectsEachDeviceCommandWithItsGetSetModesAndProperties()
		{
			// CommandController.FindCommands reflects over every type of the driver assembly, some of which
			// derive from WPF types; the attribute is taken the way it does for one command type (its
			// CommandType setter is internal to the driver).
			var attribute = CommandReflector.GetCommandAttribute(typeof(AverageCmd));
			typeof(CommandAttribute).GetProperty(nameof(CommandAttribute.CommandType)).SetValue(attribute, typeof(AverageCmd));

			var average = new CommandViewModel(attribute);

			Assert.Equal("SpectrometerMeasurement", average.Category);
			// AverageCmd can be both read and written, so both flags are set and its Average
			// property stays editable.
			Assert.True(average.IsGetCmd);
			Assert.True(average.IsSetCmd);
			Assert.False(average.Properties["Average"].IsReadOnly);
			Assert.IsType<AverageCmd>(average.Instance);
		}

		[Fact]
		public void DownloadTab_BundlesIntelHexFirmwareIntoFwx_AndKeepsAnExistingBundleUnlessOverwriteIsAllowed()
		{
			var root = Path.Combine(Path.GetTempPath(), "CenServiceToolTests_" + Guid.NewGuid().ToString("N"));
			var firmwareDir = Path.Combine(root, "fw");
			Directory.CreateDirectory(firmwareDir);
			try
			{
				var hexPath = Path.Combine(firmwareDir, "app.hex");
				// A minimal Intel HEX image: one data record of four bytes 01 02 03 04 at address
				// 0 with checksum F2, then the end-of-file record.
				File.WriteAllLines(hexPath, new[] { ":0400000001020304F2", ":00000001FF" });
				// Module.cfg gives the device data under [General] and, under [Firmware], the
				// entry that names app.hex.
				File.WriteAllLines(Path.Combine(firmwareDir, "Module.cfg"), new[]
				{
					"[General]", "DeviceRevision=2", "SAP=000000-1234-567", "ProductName=Test Module", "FirmwareBundleVersion=7", "BootloaderRevision=1.0",
					"[Firmware]", "1=80,1,app.hex"
				});

				// Loading the hex file back confirms it parses to the single four-byte record
				// before it is bundled.
				var data = IntelHexFile.Load(hexPath).GetIntelHexDataSet().Data.Single();
				Assert.Equal(new byte[] { 1, 2, 3, 4 }, data.Data);

				Assert.True(CenUpdateService.CreateFwxFile(firmwareDir, out var fwxPath, false));
				// The bundle is written into the parent of the firmware folder, not inside it.
				Assert.Equal(root, Path.GetDirectoryName(fwxPath));
				using (var zip = ZipFile.OpenRead(fwxPath))
				{
					// The archive holds the config, the hex file and a .sign entry; sorting
					// ordinally fixes the expected order, since '.' sorts before 'M' and 'M'
					// before 'a'.
					Assert.Equal(new[] { ".sign", "Module.cfg", "app.hex" }, zip.Entries.Select(e => e.Name).OrderBy(n => n, StringComparer.Ordinal));
				}

				// The tab asks before overwriting: a second create without overwrite reports false for the existing file.
				Assert.False(CenUpdateService.CreateFwxFile(firmwareDir, out var again, false));
				Assert.Equal(fwxPath, again);
				// With overwrite allowed, the existing bundle is replaced and the call succeeds.
				Assert.True(CenUpdateService.CreateFwxFile(firmwareDir, out _, true));
			}
			finally
			{
				Directory.Delete(root, true);
			}
		}

		[Fact]
		public void ConnectionTab_ChosenCanNodeIsParsedFromItsHexPrefix_AndClassifiedByAddressRange()
		{
			var connection = ConnectionViewModel.Current;

			connection.CurrentCanAddress = "C3 (Lamp)";

			// The address comes from the hex prefix, so "C3 (Lamp)" gives 0xC3 (195).
			Assert.Equal(0xC3, connection.DeviceAddress);
			Assert.Equal("Lamp", ConnectionViewModel.AddressType(0xC3));
			// 0x8F is interface/module while 0x90 is distance, so the two lie on either side of a
			// range boundary; 0xA0 falls in no named range and gives "???".
			Assert.Equal("Interface / Module", ConnectionViewModel.AddressType(0x8F));
			Assert.Equal("Distance", ConnectionViewModel.AddressType(0x90));
			Assert.Equal("???", ConnectionViewModel.AddressType(0xA0));
			// Addresses of different types do not match.
			Assert.False(ConnectionViewModel.AddressTypesMatching(0x8F, 0x90));
		}

		[Fact]
		public void MessagesLog_ShowsTheNewestFirst_AndClearEmptiesIt()
		{
			var log = new MessagesViewModel();

			log.AddMessage("Connected to 'device'");
			// This overload also takes a time and a flag that marks the entry as code, as IsCode
			// shows below.
			log.AddMessage(new DateTime(2024, 5, 6), "Err: Get CAN addresses", true);

			// The later message comes first, so new entries go to the front of the list.
			Assert.Equal(new[] { "Err: Get CAN addresses", "Connected to 'device'" }, log.Messages.Select(m => m.Content));
			Assert.True(log.Messages[0].IsCode);
			log.ClearMsgCommand.Execute(null);
			Assert.Empty(log.Messages);
		}

		[Fact]
		public void ConfigurationTab_NetworkTextConvertsToDescriptorNumbersAndBack()
		{
			Assert.Equal(0x0A010203u, Utilities.ConvertIpStringToIpNumber("10.1.2.3"));
			Assert.Equal("10.1.2.3", Utilities.ConvertIpNumberToIpString(0x0A010203u));
			// A non-numeric octet throws rather than giving a partial value.
			Assert.Throws<ArgumentException>(() => Utilities.ConvertIpStringToIpNumber("10.1.2.x"));

			// The six MAC bytes split into a 16-bit high part from the first two (00:1A) and a
			// 32-bit low part from the last four (00:00:00:2B).
			Utilities.ConvertMacStringToMacNumbers("00:1A:00:00:00:2B", out var high, out var low);
			Assert.Equal((ushort)0x001A, high);
			Assert.Equal(0x2Bu, low);
			Assert.Equal("00:1A:00:00:00:2B", Utilities.ConvertMacNumberToMacString(high, low));
			Assert.Throws<ArgumentException>(() => Utilities.ConvertMacStringToMacNumbers("00:1A:00:00:00:ZZ", out _, out _));
		}
	}
}
