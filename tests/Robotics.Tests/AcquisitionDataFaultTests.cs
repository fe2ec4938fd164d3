using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CALREFEN.Acquisition;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Driver;
using CALREFEN.Driver.Spectrometer.Simulation.Devices;
using Xunit;
using CommonDataAcquisition = CALREFEN.Common.Acquisition.DataAcquisition;

namespace Robotics.Tests
{
	public class AcquisitionDataFaultTests
	{
		/// <summary>
		/// The first unit of an initialised simulated device, reading darks (which need no reference).
		/// </summary>
		private static IMeasurementUnit DarkUnit(IDevice device)
		{
			Assert.True(device.Init());
			var unit = ((ISpectrometerDevice)device).MeasurementUnits.OfType<ISpectralMeasurementUnit>().First();
			unit.OperationBehaviour = SpectralOperationBehavior.DarkMeasurementBehaviour;
			return unit;
		}

		/// <summary>
		/// A blocking run without a count ends only through StopAcquisition, which another thread must
		/// be able to call while Acquire waits.
		/// </summary>
		[Fact]
		public void IntervalControlledAcquire_WithoutCount_EndsWhenStoppedFromAnotherThread()
		{
			var device = SimCoronaVisNirSingleBeamDevice.CreateInstance();
			var acquisition = new IntervalControlledParallelAcquisition(new[] { DarkUnit(device) });
			try
			{
				var scanned = new ManualResetEventSlim();
				acquisition.DataAcquired += (s, e) => scanned.Set();
				var run = Task.Run(() => acquisition.Acquire(TimeSpan.FromMilliseconds(20), TimeSpan.FromSeconds(30), 0));
				Assert.True(scanned.Wait(TimeSpan.FromSeconds(30)));

				Assert.True(Task.Run(acquisition.StopAcquisition).Wait(TimeSpan.FromSeconds(10)));
				Assert.True(run.Wait(TimeSpan.FromSeconds(10)));
				Assert.NotEmpty(run.Result);
			}
			finally
			{
				device.DeInit();
			}
		}

		/// <summary>
		/// Each run of one instance stops on its own count, also the second one.
		/// </summary>
		[Fact]
		public void DataAcquisition_SecondRunOnTheSameInstance_StopsAtItsCount()
		{
			var device = SimCoronaVisNirSingleBeamDevice.CreateInstance();
			try
			{
				var acquisition = new CommonDataAcquisition(DarkUnit(device));

				Assert.True(acquisition.BeginAcquisition(0, 2, null).Wait(TimeSpan.FromSeconds(30)));
				Assert.True(acquisition.BeginAcquisition(0, 2, null).Wait(TimeSpan.FromSeconds(30)));
				Assert.Equal(2, acquisition.CollectedData.Count);
			}
			finally
			{
				device.DeInit();
			}
		}

		/// <summary>
		/// Absorbance to percent transmission inverts percent transmission to absorbance: 50 % gives
		/// about 0.301 and back 50 %.
		/// </summary>
		[Fact]
		public void Spectrum_AbsorbanceToTPercent_InvertsTPercentToAbsorbance()
		{
			var spectrum = new Spectrum(new[] { 50.0, 10.0 }, new[] { 400.0, 500.0 }) { Type = SpectrumType.TPercent };

			spectrum.ConvertValuesTo(SpectrumType.Absorbance);
			spectrum.ConvertValuesTo(SpectrumType.TPercent);

			Assert.Equal(50.0, spectrum.Data[0][0], 6);
			Assert.Equal(10.0, spectrum.Data[0][1], 6);
		}
	}
}
