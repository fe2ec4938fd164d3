using System;
using System.IO;
using CALREFEN.IO.INI;
using OfficeOpenXml;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.Excel;
using Xunit;

namespace Robotics.Tests
{
	/// <summary>
	/// The TestCenter start steps that run without a window: the silent test spec import (-i) and
	/// encryption (-c), and TestCenter.ini merged with TestCenter_all.ini.
	/// </summary>
	public class TestCenterStartTests : IDisposable
	{
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "TestCenterStartTests_" + Guid.NewGuid().ToString("N"));
		private readonly string _configDir;
		private readonly TestCenterTestManager _manager = TestCenterTestManager.Instance;

		public TestCenterStartTests()
		{
			_configDir = Path.Combine(_folder, "Config");
			Directory.CreateDirectory(_configDir);
			_manager.SetConfigDirLocal(_configDir);
			// Each test starts as the program does: TestCenter.ini not yet read.
			_manager.TcIniData.IniData = null;
		}

		public void Dispose()
		{
			Directory.Delete(_folder, true);
		}

		[Fact]
		public void ImportTestSpec_CopiesTheSpecIntoTheLocalConfigAndNamesItInTestCenterIni()
		{
			File.WriteAllText(_manager.GetLocalIniPathFull(), "[General]\nTestSpecFileName=old.tcsf\nSuppressCopyConfigDir=1\n");
			var source = Path.Combine(_folder, "spec_v2.tcsf");
			File.WriteAllText(source, "test spec");

			_manager.BackupAndCopyTestspec(source);

			Assert.Equal("test spec", File.ReadAllText(Path.Combine(_configDir, "spec_v2.tcsf")));
			Assert.Equal("spec_v2.tcsf", new FileIniDataParser().LoadFile(_manager.GetLocalIniPathFull())["General"]["TestSpecFileName"]);
			Assert.Equal(Path.Combine(_configDir, "spec_v2.tcsf"), _manager.GetLocalTestSpecPathFull());
		}

		[Fact]
		public void CryptTestSpec_WritesAPasswordZipThatTheSpecReaderOpens()
		{
			var workbook = Path.Combine(_folder, "spec.xlsx");
			var content = new byte[] { 0x50, 0x4B, 1, 2, 3, 4, 5 };
			File.WriteAllBytes(workbook, content);
			var crypted = Path.Combine(_folder, "out", "spec.tcsf");
			Directory.CreateDirectory(Path.GetDirectoryName(crypted));

			_manager.CryptTestspec("secret", workbook, crypted);

			Assert.Equal(content, TestCenterExcelSheetManager.GetMemoryStreamFromExcelFile(crypted, "secret").ToArray());
			Assert.ThrowsAny<Exception>(() => TestCenterExcelSheetManager.GetMemoryStreamFromExcelFile(crypted, "wrong"));
		}

		[Fact]
		public void LoadTestCenterIni_MergesTheSharedIniButKeepsTheStationSwitches()
		{
			File.WriteAllText(_manager.GetLocalIniPathFull(),
				"[General]\nSuppressCopyConfigDir=1\nSuppressPrinterCheck=1\nTestSpecMinVersion=1\n");
			File.WriteAllText(Path.Combine(_configDir, "TestCenter_all.ini"),
				"[General]\nSuppressCopyConfigDir=0\nSuppressPrinterCheck=0\nTestSpecMinVersion=3\n" +
				"[ApplicationMode]\n" + Environment.MachineName + "=DeliveryTest\nOTHER-STATION=Production\n");

			Assert.True(_manager.LoadTestCenterIni(false, true, true));

			var ini = _manager.TcIniData;
			Assert.Equal(3, ini.TestSpecMinVersion);
			Assert.True(ini.SuppressPrinterCheck);
			Assert.True(ini.SuppressCopyConfigDirGlobal);
			Assert.Equal("DeliveryTest", ini.GetApplicationModeByMachineName(Environment.MachineName, "FieldService"));
			Assert.Equal("FieldService", ini.GetApplicationModeByMachineName("THIRD-STATION", "FieldService"));
			Assert.Equal("DeliveryTest", new FileIniDataParser().LoadFile(_manager.GetLocalIniPathFull())["ApplicationMode"][Environment.MachineName]);
		}

		[Fact]
		public void LoadTestSpec_OpensTheSpecNamedInTestCenterIniWithTheProgramsPasswordAndListsTheMaterialsOfEachMode()
		{
			var workbook = Path.Combine(_folder, "spec.xlsx");
			using (var package = new ExcelPackage(new FileInfo(workbook)))
			{
				var setup = package.Workbook.Worksheets.Add("setup");
				var rows = new[]
				{
					new[] { "MatNo", "TestMode", "TestConfig", "ClearName" },
					new[] { "111", "DEL", "1", "Spectrometer" },
					new[] { "222", "SAT, SRV", "1", "Probe" },
					new[] { "333", "ASS", "1", "Module" },
					new[] { "444", "FAT", "0", "Switched off" }
				};
				for (var r = 0; r < rows.Length; r++)
					for (var c = 0; c < rows[r].Length; c++)
						setup.Cells[r + 1, c + 1].Value = rows[r][c];
				package.Save();
			}
			_manager.CryptTestspec(new TestCenterExcelSheetManager().PasswordZip, workbook, Path.Combine(_configDir, "station.tcsf"));
			File.WriteAllText(_manager.GetLocalIniPathFull(), "[General]\nTestSpecFileName=station.tcsf\n");
			Assert.True(_manager.LoadTestCenterIni(false, true, false));
			_manager.TestSpecDataProviderPathFull = null;

			var spec = _manager.GetTestSpecDataProvider();

			Assert.Equal(new[] { "111" }, spec.GetMaterialNumberListByApplicationMode(TestCenterApplicationMode.DeliveryTest));
			Assert.Equal(new[] { "222" }, spec.GetMaterialNumberListByApplicationMode(TestCenterApplicationMode.FieldService));
			Assert.Equal(new[] { "111", "333" }, spec.GetMaterialNumberListByApplicationMode(TestCenterApplicationMode.Production));
		}
	}
}
