using System.Collections.Generic;
using System.Reflection;
using CALREFEN.Driver.Spectrometer.Simulation.Devices;
using EvraFen.QualityData;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.Workflow;
using Tool.TestCenter.Workflow.FunctionalTests;
using Tool.TestCenter.Workflow.SpectralTests;
using Tool.TestCenter.Workflow.Tasks;
using Xunit;

namespace Robotics.Tests
{
	/// <summary>
	/// TestCenter tasks where a failed read or a spec without parameters must not end as a pass or an
	/// exception.
	/// </summary>
	public class TestCenterWorkflowFaultTests
	{
		/// <summary>HL-08.14 as the workflow controller hands it the run's data context.</summary>
		private sealed class Hl0814Temperature : TcTest_HL3000_08_14_Temperature
		{
			public Hl0814Temperature(GeneralDataContext dataContext)
			{
				DataContext = dataContext;
			}
		}

		[Fact]
		public void Hl0814_ADeviceWhoseRemoteApiDoesNotAnswerEndsTheTestInsteadOfSavingTemperatures()
		{
			var device = SimCoronaVisNirSingleBeamDevice.CreateInstance();
			// Nothing listens on the remote API's port of this address.
			device.SpectralUnit.GetConnectionComposable().DeviceAddress = "127.0.0.1";
			var operatorSide = DispatchProxy.Create<IUILink, TestCenterTaskTests.OperatorRecorder>();
			var task = new Hl0814Temperature(new GeneralDataContext { SpectrometerDevice = device }) { UILink = operatorSide };

			Assert.Equal(TcTaskResult.AbortAndSummaryPage, task.ExecuteOperations());
			Assert.Contains(((TestCenterTaskTests.OperatorRecorder)(object)operatorSide).Shown, s => s.StartsWith("ShowUserMessage:"));
		}

		[Fact]
		public void Qv05_ABlockWithoutTestSpecGivesNoProtocolEntriesInsteadOfFailingTheProtocol()
		{
			var block = new TestBlockInfo("SRV", "1", "1234567890123", "SRV", "SRV_Name", 1, "SRV", "Standard", "SRV_Profile", "", "", "", "");
			var protocol = new List<ITestData>();

			new TcTest_QV05_PhotometricNoise().TryGetProtocolInitialTestData(block, protocol);

			Assert.Empty(protocol);
		}
	}
}
