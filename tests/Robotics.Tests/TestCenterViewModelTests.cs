/*
 * Builds real view models only where their constructors work here, through the shared
 * TcViewModelManager's central view model. Everything else goes directly to the models that the
 * pages' input handling uses: order, material and matrix code models for scanned strings, and the
 * controller and spec helpers for lists of TestBlockInfo made by Block. Block gives each block a
 * full id "M1_" plus its short id, so results can be compared by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.Data;
using CALREFEN.UI.Base;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.ConfigData;
using Tool.TestCenter.Core.Equipment;
using Tool.TestCenter.Core.MaterialNumber;
using Tool.TestCenter.Core.MatrixCode;
using Tool.TestCenter.Core.ProductionDatabase.Data.Production;
using Tool.TestCenter.Core.ProductionOrder;
using Tool.TestCenter.Core.SerialNumber;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.ViewModel;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.ViewModel.Generic;
using Tool.TestCenter.ViewModel.Production;
using Tool.TestCenter.Workflow;
using Tool.TestCenter.Workflow.FieldService;
using Tool.TestCenter.Workflow.Tasks;
using Xunit;

namespace Robotics.Tests
{
	/// <summary>
	/// TestCenter's workflow pages. Most page view models add wizard buttons in their constructor, whose
	/// GenericButtonViewModel sets WPF brushes, and read the workflow controller, whose constructor reads the
	/// WPF App; so these tests drive the page where it builds on Linux and otherwise the classes its input
	/// handling calls, the way it calls them.
	/// </summary>
	public class TestCenterViewModelTests
	{
		/// <summary>
		/// testMode may list several modes separated by commas; testConfig 0 marks a block that the
		/// selection tests show is never offered.
		/// </summary>
		private static TestBlockInfo Block(string testMode, string shortId, uint testConfig)
		{
			return new TestBlockInfo(testMode, "1", "1234567890123", shortId, shortId + "_Name", testConfig, shortId, "Standard", shortId + "_Profile", "", "", "", "")
			{
				TestBlockIdFull = "M1_" + shortId
			};
		}

		[Fact]
		public void GenericPage_ARegistrarTestsStatusMessageBecomesThePagesContentWithItsOwnNavigation()
		{
			// The manager is shared, so the central view model is created only if no earlier test
			// has made one.
			TcViewModelManager.Instance.TestCenterCentralViewModel ??= new TestCenterCentralViewModel();
			var page = new GenericTestCenterViewModel();
			var navigationBefore = TcViewModelManager.Instance.TestCenterCentralViewModel.WizardNavigationVM;

			new UILink(page).ShowStatusMessage("Measuring", false);

			Assert.Equal("Measuring", Assert.IsType<StatusMessageViewModel>(page.Content).Message);
			// Showing a status message replaces the wizard navigation view model with a new one.
			Assert.NotSame(navigationBefore, TcViewModelManager.Instance.TestCenterCentralViewModel.WizardNavigationVM);
		}

		/// <summary>
		/// Worked from the rows: 12 digits starting 1000 is a production order; the padded 10
		/// digits, once trimmed, is a customer order; the URL is a known issue type; 12 digits
		/// starting 0 and a 15 digit number are UnKnown; 4 characters are too short.
		/// </summary>
		[Theory]
		[InlineData("100012345678", ProductionOrderModel.OrderType.ProductionOrder, true)]
		[InlineData(" 1020304050 ", ProductionOrderModel.OrderType.CustomerOrder, true)]
		[InlineData("https://issues/item/12345", ProductionOrderModel.OrderType.GeminiIssue, true)]
		[InlineData("012345678901", ProductionOrderModel.OrderType.UnKnown, false)]
		[InlineData("1234", ProductionOrderModel.OrderType.NotEnoughCharacters, false)]
		[InlineData("100012345678901", ProductionOrderModel.OrderType.UnKnown, false)]
		public void ScanProductionOrder_TheScannedIdIsClassifiedAndOnlyAKnownOrderTypeIsAccepted(string scanned, ProductionOrderModel.OrderType type, bool accepted)
		{
			var order = new ProductionOrderModel(scanned);

			Assert.Equal(type, order.Type);
			// Acceptance needs both a valid type and a value no longer than MaxOrderLength.
			Assert.Equal(accepted, order.IsValid() && order.Value.Length <= ProductionOrderModel.MaxOrderLength);
		}

		/// <summary>
		/// The 18 digit number loses its leading zeros and is formatted like the dashed one; an 11
		/// digit number is not a valid number and formats as an empty string.
		/// </summary>
		[Theory]
		[InlineData("123456-7890-123", "123456-7890-123")]
		[InlineData("000001234567890123", "123456-7890-123")]
		[InlineData("12345678901", "")]
		public void ScanMaterialNumber_ADashedOrEsbNumberIsTakenAndAShortOneIsIgnored(string scanned, string formatted)
		{
			var material = new MaterialNumberModel(scanned);

			Assert.Equal(formatted.Length > 0, material.IsValidSapNumber());
			Assert.Equal(formatted, material.GetNumberFormatted());
		}

		[Fact]
		public void ScanTypePlate_TheCodeGivesMaterialAndSerialAndMustCarryTheOrdersMaterial()
		{
			var order = new MaterialNumberModel("0001234567890");
			// 13 material digits, 2 zeros, a 10 digit serial and 4 zeros make 29 characters; the
			// invalid code below has 28.
			var typePlate = new MatrixCodeModel("0001234567890" + "00" + "0000012345" + "0000", null);

			Assert.True(typePlate.IsValid());
			Assert.Equal("0001234567890", typePlate.GetMaterialNumberId(false));
			Assert.True(new SerialNumberModel(typePlate.GetSerialNumberId(false)).IsValid());
			Assert.True(order.ValidateScannedMaterialNumber(typePlate.GetMaterialNumberId(false)));

			var otherDevice = new MatrixCodeModel("0009999999999" + "00" + "0000012345" + "0000", null);
			Assert.False(order.ValidateScannedMaterialNumber(otherDevice.GetMaterialNumberId(false)));
			Assert.False(new MatrixCodeModel("0001234567890000000012345000", null).IsValid());
		}

		[Fact]
		public void CheckComponents_TheScanMustFitTheComponentsMaskAndCarryItsMaterial()
		{
			// In the mask, 13 c positions hold the material number and 6 s positions after the
			// dash hold the serial.
			var component = new TestSpecComponentConfigData(new MaterialNumberModel("1234567890123"), "LAMP", "Lamp", "ccccccccccccc-ssssss");

			var scanned = new MatrixCodeModel("1234567890123-000042", component.Mask);
			Assert.True(scanned.IsValid());
			Assert.Equal(component.MaterialNumber, new MaterialNumberModel(scanned.GetMaterialNumberId(false)));
			Assert.Equal("000042", scanned.GetSerialNumberId(true));

			// A 5 digit serial does not fit the 6 s positions, so the scan is invalid.
			Assert.False(new MatrixCodeModel("1234567890123-00042", component.Mask).IsValid());
			Assert.NotEqual(component.MaterialNumber, new MaterialNumberModel(new MatrixCodeModel("9999999999999-000042", component.Mask).GetMaterialNumberId(false)));
			// A mask whose c positions are split into two runs throws ArgumentException.
			Assert.Throws<ArgumentException>(() => new MatrixCodeModel("1234567890123-000042", "cccccccsssssscccccc"));
		}

		[Fact]
		public void EquipmentList_SelectionShowsItsDatabaseRowAndAnInvalidScanIsIgnored()
		{
			TcViewModelManager.Instance.TestCenterCentralViewModel ??= new TestCenterCentralViewModel();
			var page = new EquipmentListViewModel();
			var lamp = new EquipmentDetailsListItemViewModel { Name = "Lamp", EquipmentData = new EquipmentData { Equipment = "4711", Equipmentbezeichnung = "Lamp" } };
			var meter = new EquipmentDetailsListItemViewModel { Name = "Meter", EquipmentData = new EquipmentData { Equipment = "4712", Equipmentbezeichnung = "Meter" } };
			page.EquipmentList.Items = new UIObservableCollection<EquipmentDetailsListItemViewModel>(new List<EquipmentDetailsListItemViewModel> { lamp, meter });

			page.EquipmentList.SelectedItem = meter;

			Assert.True(meter.IsBorderVisible);
			Assert.False(lamp.IsBorderVisible);
			// The row text starts with the equipment number and its name, each in brackets.
			Assert.StartsWith("[4712] [Meter]", page.DataBaseRowInfo);

			// "230001" is not a valid equipment id, so the shown row stays that of the selected
			// item.
			page.EquipmentNumberScanned = "230001";
			Assert.False(new EquipmentIdModel("230001").IsValid());
			Assert.StartsWith("[4712] [Meter]", page.DataBaseRowInfo);
			Assert.True(new EquipmentIdModel("111000123456").IsValid());
		}

		[Fact]
		public void SelectTestMode_OnlyActiveBlocksOfTheApplicationsModesAreOffered()
		{
			var blocks = new List<TestBlockInfo> { Block("FAT, ASS", "FT", 1), Block("RMA", "RM", 0), Block("SRV", "SV", 1) };

			var modes = TestCenterWorkflowControllerBase.FindAvailableTestModes(
				TestCenterWorkflowControllerBase.FindTestModesByApplicationMode(TestCenterApplicationMode.Production), blocks);

			// Worked: FT lists FAT and ASS and is active; RM is inactive; SRV is not a Production
			// mode. The result comes back as ASS then FAT.
			Assert.Equal(new[] { TestCenterTestMode.ASS, TestCenterTestMode.FAT }, modes);
		}

		[Fact]
		public void SelectTestBlock_OnlyTheActiveBlocksOfTheChosenModeAreListed()
		{
			var context = new GeneralDataContext
			{
				TestMode = TestCenterTestMode.SRV,
				TestBlockInfos = new List<TestBlockInfo> { Block("SRV", "S1", 1), Block("SAT, SRV", "S2", 0), Block("SAT", "S3", 1) }
			};

			// S1 alone is listed: S2 has SRV but TestConfig 0, and S3 is SAT only.
			var listed = TestSpecDataHelper.GetActivatedTestBlockInfos(context.GetTestBlocksFilteredByTestMode());

			Assert.Equal(new[] { "M1_S1" }, listed.Select(block => block.TestBlockIdFull));
		}

		private sealed class PhotometricVerification : TcTaskPhotometricVerification
		{
			/// <summary>
			/// Exposes the protected calculation for one white standard and drops its third result.
			/// </summary>
			public (double min, double max) Deviation(Spectrum sample, Spectrum reference)
			{
				var (min, max, _) = ExecutePhotometricCalculationSingleStandard(sample, reference, PhotometricVerificationStandardType.White, DateTime.Now);
				return (min, max);
			}
		}

		[Fact]
		public void PhotometricVerification_DeviationFromThePercentCertificateLeavesTheExcludedBandOut()
		{
			var wavelengths = new[] { 400.0, 500.0, 600.0, 700.0 };
			var task = new PhotometricVerification { WaveLengthMinExclude1 = 550, WaveLengthMaxExclude1 = 650 };

			// Worked: the reference is in percent, so 50.0 matches 0.5. The deviations are 0.51 -
			// 0.50 = 0.01 and 0.48 - 0.50 = -0.02; 700 nm gives 0; 600 nm lies in the excluded 550
			// to 650 band, so its 0.95 is ignored. Min is -0.02 and max 0.01, compared to six
			// decimals.
			var (min, max) = task.Deviation(new Spectrum(new[] { 0.51, 0.48, 0.95, 0.5 }, wavelengths), new Spectrum(new[] { 50.0, 50.0, 50.0, 50.0 }, wavelengths));

			Assert.Equal(-0.02, min, 6);
			Assert.Equal(0.01, max, 6);
		}
	}
}
