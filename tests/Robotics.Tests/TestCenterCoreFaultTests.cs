/*
 * Runs TestCenter code on edge-case input: a robot script that fails to parse, a checklist
 * workbook with the wrong sheet name, a matrix code read with an upper-case mask, and progress
 * updates for listed and unlisted test blocks. Checklist and script inputs are written into fresh
 * temp folders. The script test opens a pseudo-terminal through libc and gives its device path to
 * the interpreter as the robot's port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using OfficeOpenXml;
using Tool.TestCenter.Core.CheckList;
using Tool.TestCenter.Core.MatrixCode;
using Tool.TestCenter.Core.Robot.Braccio;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.ViewModel.CheckProtocolProgress;
using Tool.TestCenter.ViewModel.Component;
using Xunit;

namespace Robotics.Tests
{
	/// <summary>
	/// TestCenter's robot script, checklist, component scan and progress display on input the reviewer's faults name.
	/// </summary>
	public class TestCenterCoreFaultTests
	{
		/// <summary>
		/// posix_openpt, grantpt, unlockpt and ptsname are the POSIX steps that open a
		/// pseudo-terminal master and make its slave device usable by path; they need a platform
		/// with libc.
		/// </summary>
		[DllImport("libc")] private static extern int posix_openpt(int flags);
		[DllImport("libc")] private static extern int grantpt(int fd);
		[DllImport("libc")] private static extern int unlockpt(int fd);
		[DllImport("libc")] private static extern IntPtr ptsname(int fd);
		[DllImport("libc")] private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
		[DllImport("libc")] private static extern int close(int fd);

		/// <summary>
		/// Each call creates and returns a new unique folder under the temp path; nothing deletes
		/// these folders.
		/// </summary>
		private static string NewFolder()
		{
			var folder = Path.Combine(Path.GetTempPath(), "TestCenterCoreFaultTests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		[Fact]
		public void BraccioScript_ALineThatDoesNotParseReleasesTheRobotsPort()
		{
			var script = Path.Combine(NewFolder(), "pick.rbd");
			File.WriteAllLines(script, new[] { "Start", "Move(90, 45)", "Stop" });
			var robot = posix_openpt(0x102); // O_RDWR | O_NOCTTY: the robot's end of the line
			grantpt(robot);
			unlockpt(robot);
			try
			{
				// The interpreter gets the slave device path, read from the char pointer that
				// ptsname returns.
				var interpreter = new ScriptInterpreter(script, Marshal.PtrToStringAnsi(ptsname(robot)), (key, parameters) => { });

				Assert.Throws<FormatException>(() => interpreter.ReadIn());
				// Reading the robot's end ends only once the program has closed the port.
				var hangUp = Task.Run(() => read(robot, new byte[1], (IntPtr)1));
				Assert.True(hangUp.Wait(TimeSpan.FromSeconds(10)));
				// Keeping the interpreter reachable until here stops a finalizer from closing the
				// port and letting the read end for that reason alone.
				GC.KeepAlive(interpreter);
			}
			finally
			{
				// The master is closed in finally, so the pseudo-terminal is freed even when an
				// assert fails.
				close(robot);
			}
		}

		[Fact]
		public void CheckList_AWorkbookWithoutTheTabelle1SheetCountsAsNoCheckList()
		{
			var root = NewFolder();
			// The M1/TB1 folders match the block ids passed to the lookup below, so the workbook
			// is placed where a checklist would be looked for.
			var folder = Directory.CreateDirectory(Path.Combine(root, "M1", "TB1")).FullName;
			using (var package = new ExcelPackage(new FileInfo(Path.Combine(folder, "checklist.xlsx"))))
			{
				// The sheet is named Sheet1, not Tabelle1, and holds one header row and one item
				// row.
				var sheet = package.Workbook.Worksheets.Add("Sheet1");
				sheet.Cells[1, 1].Value = "Id";
				sheet.Cells[2, 1].Value = 1;
				sheet.Cells[2, 2].Value = "Lamp cable plugged";
				package.Save();
			}

			var found = new TestCenterCheckListManager(root, "CheckListRootPath").TryGetCheckListByTestBlockId("M1_TB1", "TB1", out var items);

			Assert.Null(found);
			Assert.Empty(items);
		}

		[Fact]
		public void UserActions_TheirIdentifiersAreRead()
		{
			Assert.Equal(Guid.Parse("21e3f64e-035c-43ba-ad20-0e42c7956801"), Tool.TestCenter.Authentication.TestCenterUserActions.OpenUserManagementID);
		}

		[Fact]
		public void CheckComponents_AnUpperCaseMaskStillGivesTheSerialSavedForTheComponent()
		{
			// The mask lines up with the code one character at a time: the 13 C positions give the
			// material number and the 6 S positions give the serial, 000042.
			var scanned = new MatrixCodeModel("1234567890123-000042", "CCCCCCCCCCCCC-SSSSSS");

			Assert.True(scanned.IsValid());
			Assert.Equal("000042", scanned.GetSerialNumberId(true));
			Assert.Equal("1234567890123", scanned.GetMaterialNumberId(true));
		}

		[Fact]
		public void TestProgress_TheNewActiveBlockIsShownAndABlockNotListedBreaksNothing()
		{
			var progress = new TestProgressViewModel();
			progress.InitializeTestProgressList(new List<CheckProtocolProgressListItemViewModel>
			{
				new CheckProtocolProgressListItemViewModel { TestBlock = "TB1", TestBlockName = "Lamp" },
				new CheckProtocolProgressListItemViewModel { TestBlock = "TB2", TestBlockName = "Detector" }
			});
			var shown = new List<string>();
			// Property names are recorded to check that the view is told the list changed.
			progress.PropertyChanged += (s, e) => shown.Add(e.PropertyName);

			// The fourth argument, TB2, matches the second entry in the list, index 1.
			progress.SetActiveTestBlock(new TestBlockInfo("DEL", "1", "1234567890123", "TB2", "TB2_Name", 1, "TB2", "Standard", "TB2_Profile", "", "", "", ""));

			Assert.Contains(nameof(TestProgressViewModel.TestProgressList), shown);
			Assert.True(progress.TestProgressList[1].IsActiveTestBlock);

			// TB9 matches no entry, so the previous active flag must be cleared and nothing may
			// throw.
			progress.SetActiveTestBlock(new TestBlockInfo("DEL", "1", "1234567890123", "TB9", "TB9_Name", 1, "TB9", "Standard", "TB9_Profile", "", "", "", ""));

			Assert.DoesNotContain(progress.TestProgressList, item => item.IsActiveTestBlock);
		}
	}
}
