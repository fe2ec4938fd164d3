/*
 * Each test starts from its own temporary Config folder, which the constructor hands to the shared
 * TestCenterTestManager. The test then writes TestCenter.ini (and TestCenter_all.ini) there as
 * plain text, calls one start step on the manager, and checks the result two ways: through the
 * manager's getters, and by parsing the ini files back from disk with FileIniDataParser. Because
 * the manager is one shared instance, the constructor also clears its loaded ini data. Dispose
 * removes the folder with everything the steps wrote. The service test answers
 * ProductionTaskService's HTTP requests from an in-process HttpListener on a free loopback port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using CALREFEN.IO.INI;
using OfficeOpenXml;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.Excel;
using Tool.TestCenter.Core.ProductionDatabase;
using Xunit;

namespace Robotics.Tests
{
	/// <summary>
	/// The TestCenter start steps that run without a window: the silent test spec import (-i) and
	/// encryption (-c), TestCenter.ini merged with TestCenter_all.ini, the station's test spec and
	/// the production data services that PrepareConfiguration loads. Runs alone, since each test
	/// resets TestCenter's ini, which other tests read.
	/// </summary>
	[Collection(nameof(TestCenterFaultTests))]
	public class TestCenterStartTests : IDisposable
	{
		/// <summary>
		/// The "N" format gives 32 hex digits without dashes, so each test instance (xUnit builds
		/// one per test) works in a folder of its own.
		/// </summary>
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "TestCenterStartTests_" + Guid.NewGuid().ToString("N"));
		private readonly string _configDir;
		/// <summary>
		/// Instance is the same object for every test and test class, so whatever a test sets on it
		/// stays visible to later tests unless reset.
		/// </summary>
		private readonly TestCenterTestManager _manager = TestCenterTestManager.Instance;

		public TestCenterStartTests()
		{
			_configDir = Path.Combine(_folder, "Config");
			Directory.CreateDirectory(_configDir);
			// The path getters used below resolve into this folder, as the asserts on paths under
			// _configDir show.
			_manager.SetConfigDirLocal(_configDir);
			// Each test starts as the program does: TestCenter.ini not yet read.
			_manager.TcIniData.IniData = null;
		}

		public void Dispose()
		{
			// Recursive delete removes the ini files, specs and any copies the steps made; it
			// throws an IOException if one of them is still open.
			Directory.Delete(_folder, true);
		}

		[Fact]
		public void ImportTestSpec_CopiesTheSpecIntoTheLocalConfigAndNamesItInTestCenterIni()
		{
			// The ini names an older spec, so the assert on TestSpecFileName shows the entry was
			// replaced, not just added.
			File.WriteAllText(_manager.GetLocalIniPathFull(), "[General]\nTestSpecFileName=old.tcsf\nSuppressCopyConfigDir=1\n");
			var source = Path.Combine(_folder, "spec_v2.tcsf");
			File.WriteAllText(source, "test spec");

			_manager.BackupAndCopyTestspec(source);

			Assert.Equal("test spec", File.ReadAllText(Path.Combine(_configDir, "spec_v2.tcsf")));
			// Reading the file from disk, rather than TcIniData, shows that the new spec name was
			// saved into TestCenter.ini.
			Assert.Equal("spec_v2.tcsf", new FileIniDataParser().LoadFile(_manager.GetLocalIniPathFull())["General"]["TestSpecFileName"]);
			Assert.Equal(Path.Combine(_configDir, "spec_v2.tcsf"), _manager.GetLocalTestSpecPathFull());
		}

		[Fact]
		public void CryptTestSpec_WritesAPasswordZipThatTheSpecReaderOpens()
		{
			var workbook = Path.Combine(_folder, "spec.xlsx");
			// Any bytes serve here: the assert compares them byte for byte after encrypting and
			// reading back.
			var content = new byte[] { 0x50, 0x4B, 1, 2, 3, 4, 5 };
			File.WriteAllBytes(workbook, content);
			var crypted = Path.Combine(_folder, "out", "spec.tcsf");
			Directory.CreateDirectory(Path.GetDirectoryName(crypted));

			_manager.CryptTestspec("secret", workbook, crypted);

			Assert.Equal(content, TestCenterExcelSheetManager.GetMemoryStreamFromExcelFile(crypted, "secret").ToArray());
			// Any exception type is accepted for the wrong password; the test pins only that
			// reading fails.
			Assert.ThrowsAny<Exception>(() => TestCenterExcelSheetManager.GetMemoryStreamFromExcelFile(crypted, "wrong"));
		}

		[Fact]
		public void LoadTestCenterIni_MergesTheSharedIniButKeepsTheStationSwitches()
		{
			// The station's own values: the two suppress switches are on and the minimum spec
			// version is 1.
			File.WriteAllText(_manager.GetLocalIniPathFull(),
				"[General]\nSuppressCopyConfigDir=1\nSuppressPrinterCheck=1\nTestSpecMinVersion=1\n");
			File.WriteAllText(Path.Combine(_configDir, "TestCenter_all.ini"),
				"[General]\nSuppressCopyConfigDir=0\nSuppressPrinterCheck=0\nTestSpecMinVersion=3\n" +
				"[ApplicationMode]\n" + Environment.MachineName + "=DeliveryTest\nOTHER-STATION=Production\n");

			// Worked merge: TestSpecMinVersion is 1 in the station file and 3 in the shared one,
			// and the result is 3. The suppress switches are 1 locally and 0 in the shared file,
			// and stay true. So shared values win except for these station switches.
			Assert.True(_manager.LoadTestCenterIni(false, true, true));

			var ini = _manager.TcIniData;
			Assert.Equal(3, ini.TestSpecMinVersion);
			Assert.True(ini.SuppressPrinterCheck);
			Assert.True(ini.SuppressCopyConfigDirGlobal);
			// The machine's own ApplicationMode entry is found. A machine without an entry, as on
			// the next line, gets the default passed in.
			Assert.Equal("DeliveryTest", ini.GetApplicationModeByMachineName(Environment.MachineName, "FieldService"));
			Assert.Equal("FieldService", ini.GetApplicationModeByMachineName("THIRD-STATION", "FieldService"));
			// The merged ApplicationMode section is written back into the station's
			// TestCenter.ini.
			Assert.Equal("DeliveryTest", new FileIniDataParser().LoadFile(_manager.GetLocalIniPathFull())["ApplicationMode"][Environment.MachineName]);
		}

		[Fact]
		public void LoadTestSpec_OpensTheSpecNamedInTestCenterIniWithTheProgramsPasswordAndListsTheMaterialsOfEachMode()
		{
			var workbook = Path.Combine(_folder, "spec.xlsx");
			using (var package = new ExcelPackage(new FileInfo(workbook)))
			{
				var setup = package.Workbook.Worksheets.Add("setup");
				// First row is the header. TestMode may list several modes separated by commas;
				// TestConfig 0 appears on the one row that shows up in none of the lists below.
				var rows = new[]
				{
					new[] { "MatNo", "TestMode", "TestConfig", "ClearName" },
					new[] { "111", "DEL", "1", "Spectrometer" },
					new[] { "222", "SAT, SRV", "1", "Probe" },
					new[] { "333", "ASS", "1", "Module" },
					new[] { "444", "FAT", "0", "Switched off" }
				};
				// EPPlus cells are 1-based, hence the +1 on row and column.
				for (var r = 0; r < rows.Length; r++)
					for (var c = 0; c < rows[r].Length; c++)
						setup.Cells[r + 1, c + 1].Value = rows[r][c];
				package.Save();
			}
			// Encrypted with the program's own PasswordZip, so GetTestSpecDataProvider can open it
			// without being given a password.
			_manager.CryptTestspec(new TestCenterExcelSheetManager().PasswordZip, workbook, Path.Combine(_configDir, "station.tcsf"));
			File.WriteAllText(_manager.GetLocalIniPathFull(), "[General]\nTestSpecFileName=station.tcsf\n");
			Assert.True(_manager.LoadTestCenterIni(false, true, false));
			// This property lives on the shared manager, so it is cleared here before
			// GetTestSpecDataProvider runs.
			_manager.TestSpecDataProviderPathFull = null;

			var spec = _manager.GetTestSpecDataProvider();

			// Traced from the sheet: DEL gives 111 for DeliveryTest; the "SAT, SRV" row gives 222
			// for FieldService; Production lists 111 and 333 (DEL and ASS); 444, with TestConfig
			// 0, is in none.
			Assert.Equal(new[] { "111" }, spec.GetMaterialNumberListByApplicationMode(TestCenterApplicationMode.DeliveryTest));
			Assert.Equal(new[] { "222" }, spec.GetMaterialNumberListByApplicationMode(TestCenterApplicationMode.FieldService));
			Assert.Equal(new[] { "111", "333" }, spec.GetMaterialNumberListByApplicationMode(TestCenterApplicationMode.Production));
		}
	
		[Fact]
		public void ProductionTaskService_Init_LoadsOrdersEquipmentAndPersonnelFromTheServicesTestCenterIniNames()
		{
			// Port 0 lets the system pick a free port. The listener is stopped at once so
			// HttpListener can take the port, which is only known to be free at that moment.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			var prefix = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
			probe.Stop();
			using var services = new HttpListener();
			services.Prefixes.Add(prefix);
			services.Start();
			// Keyed by the first path segment of each URI written to the ini below. The orders
			// include one Closed order, and the personnel list includes one entry whose number is
			// not numeric.
			var answers = new Dictionary<string, string>
			{
				["equipment"] = "[{\"Equipment\":\"E1\",\"Equipmentbezeichnung\":\"Lamp\"}]",
				["orders"] = "[{\"Auftrag\":\"4711\",\"Material\":\"111\",\"Status\":\"Open\"},{\"Auftrag\":\"4712\",\"Status\":\"Closed\"}]",
				["material"] = "[{\"Material\":\"111\",\"Materialkurztext\":\"Spectrometer\"}]",
				["personnel"] = "[{\"UserName\":\"DOM\\\\jdoe\",\"PersonnelNumber\":\"00123\"},{\"UserName\":\"nobody\",\"PersonnelNumber\":\"n/a\"}]"
			};
			var served = Task.Run(() =>
			{
				// Serves exactly four requests and then ends, so the Wait below passes only once
				// Init has called all four services.
				for (var n = 0; n < answers.Count; n++)
				{
					var context = services.GetContext();
					var body = Encoding.UTF8.GetBytes(answers[context.Request.Url.Segments[1].TrimEnd('/')]);
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				}
			});
			File.WriteAllText(_manager.GetLocalIniPathFull(), "[SpcDataService]\n" +
				$"EquipmentBaseDataUri={prefix}equipment\nProductionOrdersUri={prefix}orders\nMaterialDataUri={prefix}material\nPersonnelNumberUri={prefix}personnel\n");
			Assert.True(_manager.LoadTestCenterIni(false, true, false));
			var service = new ProductionTaskService();

			service.Init(_folder, false, false);

			// GetContext blocks, so a missing request leaves the task running and the 10 second
			// Wait returns false.
			Assert.True(served.Wait(TimeSpan.FromSeconds(10)));
			// Only order 4711 is Open; 4712 is Closed and left out.
			Assert.Equal("4711", Assert.Single(service.LoadOpenProductionTasks()).Auftrag);
			Assert.Equal("Lamp", Assert.Single(service.LoadEquipmentById("E1")).Equipmentbezeichnung);
			Assert.Equal("Spectrometer", Assert.Single(service.LoadMaterialDataById("111")).Materialkurztext);
			// Worked: PersonnelNumber "00123" becomes key "123" without its leading zeros, the
			// user name loses its domain part, and the "n/a" entry is dropped.
			Assert.Equal(new Dictionary<string, string> { ["123"] = "jdoe" }, service.LoadPersonnelData());
		}
}
}
