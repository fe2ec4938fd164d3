using System.Linq;
using CALREFEN.Driver;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.Spectrometer.Simulation;
using CALREFEN.Driver.Spectrometer.Simulation.Devices;
using CALREFEN.Referencing;
using Xunit;

namespace Robotics.Tests
{
	/// <summary>
	/// The double beam reflection simulation referenced through the referencing service with the
	/// exposure search on and a white standard in the beam (the simulated modules see 100 %).
	/// </summary>
	public class DoubleBeamReferencingTests
	{
		/// <summary>
		/// The bypass is among the reflection channel's modules, so its sample time follows the time
		/// the search found for it and the external minimum reads the bypass at that time.
		/// </summary>
		[Fact]
		public void DoubleBeamReflection_ExternalReferenceWithTheSearch_IsUsedAtTheSearchedTimes()
		{
			var device = SimCoronaVisNirDoubleBeamDevice.CreateInstance();
			Assert.True(device.Init());
			foreach (var module in device.GetAllChildComponents().OfType<SimSpectrometerModule>())
				module.SimulatedSampleLevel = 100;
			var unit = (SpectralMeasurementUnitBase)device.MeasurementUnits.First();
			unit.DetermineIntegrationTimeOnExternalReference = true;
			foreach (var ss in unit.SpectrumSources)
				ss.ReferenceMeasurementAverage = ss.SampleMeasurementAverage = 1;
			var service = new CalrefenReferencingService("Referencing", new IMeasurementUnit[] { unit });
			Assert.True(service.Init());

			var result = Assert.IsType<SpectralReferenceMeasurementResult>(service.ExternalReference(unit.Name, ReferencingServiceExecutionContextFlags.Normal));

			Assert.True(result.Used, $"{result.StatusFlags} {result.DetailedError} {result.ExceptionMessage}");
			Assert.All(unit.SpectrumSources, ss => Assert.True(ss.ReferenceMeasurementModuleIntegrationTimeMs > 50));
		}
	}
}
