/*
 * Checks how the quality data store turns test results into an overall status, and which status
 * words a saved protocol ini holds. StoreStatus places the given results in one TestData inside a
 * new store and reads the store's Status, so each test sees the combined verdict of its results.
 * Answer builds the string results most tests feed in. The straylight test first lets a TestCenter
 * task create its initial protocol entry and then sets a measured value. The ini test saves a
 * store to a temporary folder and reads the status keys back with an ini parser.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using EvraFen.QualityData.IniFileData;
using EvraFen.QualityData.Services;
using IniParser;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.Workflow.SpectralTests;
using Xunit;

namespace Robotics.Tests
{
	/// <summary>The statuses the quality data store gives for the operators the TestCenter tasks set, and the status words of the protocol ini.</summary>
	public class QualityDataEnumTests
	{
		/// <summary>
		/// The store's Status is read over its whole TestDataList, so one failing result fails the
		/// store even when others pass, as the second assertion of the check list test shows.
		/// </summary>
		private static TestStatus StoreStatus(params ITestResult[] results)
		{
			var testData = new TestData { Identifier = "t", Name = "t" };
			testData.TestResultsList.AddRange(results);
			return new QualityDataStore { TestDataList = { testData } }.Status;
		}

		private static StringTestResult Answer(ComparisonOperator comparison, string nominal, string value) =>
			new StringTestResult("r", "r") { ComparisonOperator = comparison, Nominal = nominal, Value = value };

		[Fact]
		public void CheckList_OkAndFixedPassAgainstTheNominalOkOrFixed()
		{
			// With nominal "OK|FIXED", the values "OK" and "FIXED" both pass, while "NOK" fails.
			const ComparisonOperator checkList = ComparisonOperator.SboMessageOkAndFailed;

			Assert.Equal(TestStatus.Passed, StoreStatus(Answer(checkList, "OK|FIXED", "OK"), Answer(checkList, "OK|FIXED", "FIXED")));
			Assert.Equal(TestStatus.Failed, StoreStatus(Answer(checkList, "OK|FIXED", "OK"), Answer(checkList, "OK|FIXED", "NOK")));
		}

		[Fact]
		public void ManureAndOperationHoursReset_OkPassesAndFailedFailsAgainstTheNominalOk()
		{
			// Even with ComparisonOperator.Undefined, the value is still judged against nominal
			// "OK": "OK" passes and "Failed" fails.
			Assert.Equal(TestStatus.Passed, StoreStatus(Answer(ComparisonOperator.Undefined, "OK", "OK")));
			Assert.Equal(TestStatus.Failed, StoreStatus(Answer(ComparisonOperator.Undefined, "OK", "Failed")));
		}

		/// <summary>
		/// The limit is T1NominalMax 2.0 in every case; the unit decides the direction of the
		/// check, so mAU 2.5 passes but %T 2.5 fails.
		/// </summary>
		[Theory]
		[InlineData("mAU", 2.5, TestStatus.Passed)]
		[InlineData("mAU", 1.5, TestStatus.Failed)]
		[InlineData("%T", 1.5, TestStatus.Passed)]
		[InlineData("%T", 2.5, TestStatus.Failed)]
		public void Qv06StrayLight_LowestAbsorbanceMustReachAndHighestTransmissionMustStayUnderTheLimit(string unit, double value, TestStatus expected)
		{
			// One standard and one-element filter arrays make the task produce exactly one
			// TestData with one result, which the Single calls require.
			var task = new TcTest_QV06_StrayLight
			{
				UsedAsDeveloperTask = true, Unit = unit, Qv6_std = new[] { "Std1" }, T1FilterLeft = new[] { 381.0 }, T1FilterRight = new[] { 451.0 },
				T1NominalMax = new[] { 2.0 }, T1NominalMin = new[] { 0.0 }, T1Precision = new uint[] { 2 },
				T1OverCompensationLeft = new[] { 421.0 }, T1OverCompensationRight = new[] { 441.0 }
			};
			var protocol = new List<ITestData>();

			task.TryGetProtocolInitialTestData(new TestBlockInfo("SRV", "1", "4711", "QV06", "QV06", 1, "", "", "", "", "", "", ""), protocol);
			var result = Assert.IsType<DoubleTestResult>(protocol.Single().TestResultsList.Single());
			result.Value = value;

			Assert.Equal(expected, StoreStatus(result));
		}

		[Fact]
		public void ProtocolIni_StatusesAreWrittenWithTheirOwnNames()
		{
			// A fresh GUID-named folder keeps runs apart; the finally block deletes it
			// recursively.
			string directory = Path.Combine(Path.GetTempPath(), "QualityDataEnumTests_" + Guid.NewGuid().ToString("N"));
			var testData = new TestData { Identifier = "HL-08.01", Name = "Version" };
			testData.TestResultsList.Add(Answer(ComparisonOperator.Equal, "1.2", "1.1"));
			// 1.2 lies outside the warning band 0.9 to 1.1 but inside the error band 0.5 to 1.5,
			// so this result is a warning.
			testData.TestResultsList.Add(new DoubleTestResult("w", "w") { ComparisonOperator = ComparisonOperator.Range, Nominal = 1, NominalWarningMin = 0.9, NominalWarningMax = 1.1, NominalErrorMin = 0.5, NominalErrorMax = 1.5, Value = 1.2 });
			// A null value is expected to come out as INCOMPLETE.
			testData.TestResultsList.Add(Answer(ComparisonOperator.Equal, "OK", null));
			var store = new QualityDataStore { DeviceType = DeviceType.Module, SerialNumber = "SN1", Date = new DateTime(2024, 5, 17, 13, 45, 12), Configuration = "4711_A", TestDataList = { testData } };
			store.MaterialNumber = "4711";
			try
			{
				new QualityDataFileService(directory).SaveQualityDataStore(store);
				// Single requires exactly one ini file anywhere below the folder.
				string file = Directory.GetFiles(directory, "*.ini", SearchOption.AllDirectories).Single();
				var statuses = new FileIniDataParser().ReadFile(file).Sections.Where(s => s.Keys.ContainsKey("status")).Select(s => s.Keys["status"]);

				// Four sections carry a status key for three results; one failed result is enough
				// for the overall FAILED that StatusFromIniFile reads back.
				Assert.Equal(new[] { "FAILED", "FAILED", "WARNING", "INCOMPLETE" }, statuses);
				Assert.Equal("FAILED", QualityDataStoreIniFile.Load(file).StatusFromIniFile);
			}
			finally
			{
				Directory.Delete(directory, true);
			}
		}
	}
}
