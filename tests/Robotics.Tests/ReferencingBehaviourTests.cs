using System.Linq;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.Spectrometer.Simulation;
using CALREFEN.Driver.Spectrometer.Simulation.Devices;
using CALREFEN.Math.Calculation;
using CALREFEN.Referencing;
using Xunit;

namespace Robotics.Tests
{
	/// <summary>
	/// The external maximum's signal checks and the references of the sequential units,
	/// through the simulated devices and the referencing service with the exposure search on.
	/// </summary>
	public class ReferencingBehaviourTests
	{
		/// <summary>
		/// The device's unit with the exposure search on, its modules seeing the sample at
		/// <paramref name="sampleLevel"/> % and the maximum at <paramref name="maxLevel"/> %; single
		/// shots keep the test short.
		/// </summary>
		private static SpectralMeasurementUnitBase Prepare(SimCoronaDeviceBase device, uint sampleLevel, uint maxLevel)
		{
			device.Init();
			foreach (var module in device.GetAllChildComponents().OfType<SimSpectrometerModule>())
			{
				module.SimulatedSampleLevel = sampleLevel;
				module.SimulatedMaxLevel = maxLevel;
			}
			var unit = (SpectralMeasurementUnitBase)device.MeasurementUnits.First();
			unit.DetermineIntegrationTimeOnExternalReference = true;
			unit.SpectrumSources.ForEach(ss => { ss.ReferenceMeasurementAverage = 1; ss.SampleMeasurementAverage = 1; });
			return unit;
		}

		/// <summary>
		/// Item 2: the search settles the time on the sample level, so a maximum as bright as the
		/// sample is used with no flags; one brighter (the simulation's default 80 % sample against
		/// its 100 % maximum) or weaker than the sample falls outside the signal band, is flagged,
		/// rated below OK (a reference is needed) and not used.
		/// </summary>
		[Fact]
		public void ExternalMaximum_IsUsedOnlyInsideTheSignalBand()
		{
			foreach (var (sampleLevel, maxLevel, good) in new[] { (100u, 100u, true), (80u, 100u, false), (100u, 60u, false) })
			{
				var unit = Prepare(SimCoronaVisNirSingleBeamDevice.CreateInstance(), sampleLevel, maxLevel);
				var service = new CalrefenReferencingService("Referencing", new IMeasurementUnit[] { unit });
				service.Init();

				var result = Assert.IsType<SpectralReferenceMeasurementResult>(service.ExternalReference(unit.Name, ReferencingServiceExecutionContextFlags.Normal));

				Assert.True(result.Used == good, $"{sampleLevel}/{maxLevel}: {result.StatusFlags} {result.ExceptionMessage}");
				Assert.Equal(good, (result.StatusFlags & (ReferenceStatusFlags.Reference_UnsafeExternalMax | ReferenceStatusFlags.Reference_InvalidExternalMax)) == ReferenceStatusFlags.None);
				Assert.Equal(good, result.ToleranceLevel == ToleranceLevel.OK);
			}
		}

		/// <summary>
		/// Item 3: a sequential double beam unit measures its internal maximum reference (the chopper
		/// shot on the bypass) in the internal and the external reference, and both are used.
		/// </summary>
		[Fact]
		public void SequentialUnit_InternalAndExternalReference_AreUsed()
		{
			var unit = Prepare(SimCoronaVisNirDoubleBeamSequentialTransmissionDevice.CreateInstance(), 100, 100);
			var service = new CalrefenReferencingService("Referencing", new IMeasurementUnit[] { unit });
			service.Init();

			var internalResult = Assert.IsType<SpectralReferenceMeasurementResult>(service.InternalReference(unit.Name, ReferencingServiceExecutionContextFlags.Normal));
			var externalResult = Assert.IsType<SpectralReferenceMeasurementResult>(service.ExternalReference(unit.Name, ReferencingServiceExecutionContextFlags.Normal));

			foreach (var result in new[] { internalResult, externalResult })
			{
				Assert.True(result.Used, $"{result.ReferenceMeasurementType}: {result.StatusFlags} {result.ExceptionMessage}");
				Assert.Contains(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern, result.Results.OfType<ISpectrumResult>().Select(r => r.Value.ExtendedInfo.OperationBehaviour));
			}
		}
	}
}
