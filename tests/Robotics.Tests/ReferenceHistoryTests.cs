using System;
using System.IO;
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.Spectrometer.Simulation.Devices;
using CALREFEN.Referencing;
using CALREFEN.Toolkit.Process.Referencing;
using Tool.TestCenter.Core.HardwareDevice;
using Xunit;

namespace Robotics.Tests
{
	/// <summary>
	/// The reference history (002 DatabaseReferenceHistoryService) that TestCenter's and GalmeDor's referencing jobs
	/// register, each in a temporary folder. Runs alone: the history is registered in the process-wide ServiceLocator.
	/// </summary>
	[Collection(nameof(TestCenterFaultTests))]
	public class ReferenceHistoryTests
	{
		/// <summary>
		/// TC-GEN.03 (001 TcTaskReferenceMeasurement.ExecuteOperations) registers the history for its units under its
		/// referencing service's name and takes the external reference through that service; the reference is listed and
		/// its stored file loads back.
		/// </summary>
		[Fact]
		public void ExternalReference_AsTheTestCenterReferenceJobRunsIt_IsListedInTheHistoryAndLoadsBackUsed()
		{
			var device = SimCoronaVisNirSingleBeamDevice.CreateInstance();
			var unit = MathIoReferencingTests.SetUpAsTheReferenceJob(device);
			var refServName = "TC-GEN.03_MeasurementExternalReference";
			var history = new DatabaseReferenceHistoryService(Path.Combine(Path.GetTempPath(), "History_" + Guid.NewGuid().ToString("N")), device.MeasurementUnits.Select(x => (refServName, x)));
			ServiceLocator.Add(history, true);
			try
			{
				var service = TcHardwareDeviceManager.GetReferencingService(refServName, device.MeasurementUnits, out _);
				Assert.True(service.Init());
				var flags = ReferencingServiceExecutionContextFlags.LightSourceControllerAndSpectrometerStorageEnabled | ReferencingServiceExecutionContextFlags.ExternalReferenceExecution;
				var result = service.ExternalReference(new[] { unit.Name }, flags).OfType<SpectralReferenceMeasurementResult>().Single();

				Assert.True(result.Used, result.ExceptionMessage);
				var entry = Assert.Single(history.GetHistory(history.GetUnitKeyForInitializedMeasurementUnit(refServName, unit.Name)), q => q.ReferenceMeasurementType == result.ReferenceMeasurementType);
				var loaded = Assert.IsType<SpectralReferenceMeasurementResult>(history.GetReferenceMeasurementFromHistory(entry.Id));
				Assert.True(loaded.Used);
				Assert.Equal(result.Timestamp, loaded.Timestamp);
			}
			finally
			{
				ServiceLocator.Remove(history);
				history.Dispose();
			}
		}

		/// <summary>
		/// GalmeDor's measurement pane (024 MeasurementPaneViewModel.Init, which needs its WPF main view model) registers
		/// the history for every unit and creates its referencing service; its lines are repeated here. The internal
		/// reference its Reference command takes is recorded.
		/// </summary>
		[Fact]
		public void InternalReference_WithTheHistoryRegisteredAsGalmeDorRegistersIt_IsRecorded()
		{
			var device = SimCoronaVisNirSingleBeamDevice.CreateInstance();
			Assert.True(device.Init());
			var munits = device.MeasurementUnits.Where(x => x != null).ToList();
			munits.ForEach(u => Assert.True(u.Init()));
			var history = new DatabaseReferenceHistoryService(Path.Combine(Path.GetTempPath(), "History_" + Guid.NewGuid().ToString("N")),
				munits.Select(x => ("ReferencingService", x as IMeasurementUnit)).ToList());
			ServiceLocator.Add(history, true);
			try
			{
				var service = new ToolkitReferencingService("ReferencingService", munits, null, null);
				Assert.True(service.Init());

				var result = service.InternalReference(munits[0].Name, ReferencingServiceExecutionContextFlags.Normal);

				Assert.True(result.Used, result.ExceptionMessage);
				var overview = Assert.Single(history.GetHistoryOverview());
				Assert.Equal(munits[0].Name, overview.MeasurementUnitName);
				Assert.Equal(1, overview.Count);
			}
			finally
			{
				ServiceLocator.Remove(history);
				history.Dispose();
			}
		}

		/// <summary>
		/// The reference history (002 ReferenceHistoryService) keeps one repository per unit name: Update replacing a unit
		/// by a new, initialized one of the same name keeps a repository for that name.
		/// </summary>
		[Fact]
		public void Update_ReplacingAUnitByANewOneOfTheSameName_KeepsItsRepository()
		{
			var oldDevice = SimCoronaVisNirSingleBeamDevice.CreateInstance();
			var newDevice = SimCoronaVisNirSingleBeamDevice.CreateInstance();
			Assert.True(oldDevice.Init());
			Assert.True(newDevice.Init());
			var oldUnit = oldDevice.MeasurementUnits.First();
			var newUnit = newDevice.MeasurementUnits.First();
			newUnit.Name = oldUnit.Name;
			Assert.True(oldUnit.Init());
			Assert.True(newUnit.Init());
			var type = typeof(IReferenceHistoryService).Assembly.GetType("CALREFEN.Referencing.ReferenceHistoryService");
			var history = (IReferenceHistoryService)Activator.CreateInstance(type, Path.Combine(Path.GetTempPath(), "History_" + Guid.NewGuid().ToString("N")), "History", new IMeasurementUnit[] { oldUnit });
			Assert.NotNull(history.GetHistory(oldUnit.Name));

			history.Update(new IMeasurementUnit[] { newUnit });

			Assert.NotNull(history.GetHistory(newUnit.Name));
		}

		/// <summary>
		/// The unit type that GalmeDor shows and the energy trends of the reference repository follow: a unit with a
		/// transmission beam is a transmission unit, one with transmission and reflection beams both.
		/// </summary>
		[Fact]
		public void UnitParameter_TransmissionBeams_MakeATransmissionUnit()
		{
			var singleBeam = SimCoronaVisNirSingleBeamDevice.CreateInstance();
			var tripleBeam = SimCoronaVisTripleBeamDevice.CreateInstance();
			singleBeam.Init();
			tripleBeam.Init();

			var transmission = ((SpectralMeasurementUnitBase)singleBeam.MeasurementUnits.First()).GetUnitParameter().ToSpectralUnitParameter();
			var both = ((SpectralMeasurementUnitBase)tripleBeam.MeasurementUnits.First()).GetUnitParameter().ToSpectralUnitParameter();

			Assert.True(transmission.IsTransmissionUnit());
			Assert.False(transmission.IsReflectionTransmissionUnit());
			Assert.True(both.IsReflectionTransmissionUnit());
		}
	}
}
