using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.Constants;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.Spectrometer.Simulation;
using CALREFEN.Driver.Spectrometer.Simulation.Devices;
using CALREFEN.Referencing;
using Xunit;

namespace Robotics.Tests
{
	public class MeasurementUnitFaultTests
	{
		/// <summary>
		/// As the unit's hardware reset lists frames: a frame sharing its connection with a frame
		/// listed after one of another device is found shared.
		/// </summary>
		[Fact]
		public void HasSharedChildObjectsOfType_ChecksEveryListedFrame()
		{
			SpectralFrameBase Frame()
			{
				var frames = new List<SpectralFrameBase>();
				ComposableBase.GetConnectedChildObjectsOfType(SimCoronaVisNirSingleBeamDevice.CreateInstance(), frames);
				return frames.First();
			}
			var frame = Frame();

			Assert.True(ComposableBase.HasSharedChildObjectsOfType<IConnection>(frame, new[] { Frame(), frame }));
		}

		/// <summary>
		/// TestCenter de-initializes a device's units with All(x => x.DeInit()), which goes on
		/// only while each DeInit reports success.
		/// </summary>
		[Fact]
		public void DeInit_OfInitializedUnits_ReportsSuccessForEach()
		{
			var units = Enumerable.Range(0, 2).Select(_ =>
			{
				var device = SimCoronaVisNirSingleBeamDevice.CreateInstance();
				device.Init();
				return device.MeasurementUnits.First();
			}).ToList();

			Assert.True(units.All(x => x.DeInit()));
			Assert.All(units, unit => Assert.False(unit.IsInitialized));
		}

		/// <summary>
		/// A unit taken out of its device has no parent device; after a sample reading its
		/// anti-solarization still sets the default beam state (here dark, so the lamp closes).
		/// </summary>
		[Fact]
		public void Read_OnAUnitWithoutParentDevice_SetsTheDefaultBeamStateAfterwards()
		{
			var device = SimCoronaVisNirSingleBeamDevice.CreateInstance();
			var unit = (SpectralMeasurementUnitBase)device.MeasurementUnits.First();
			device.RemoveLink(unit, false);
			Assert.True(unit.Init());
			unit.DefaultMeasuringBeamState = MeasuringBeamState.DARK;
			unit.OperationBehaviour = SpectralOperationBehavior.DarkMeasurementBehaviour;
			unit.Read();
			unit.OperationBehaviour = SpectralOperationBehavior.SampleMeasurementBehaviour;

			unit.Read();

			Assert.Null(unit.ParentDevice);
			Assert.All(unit.GetAllChildComponents().OfType<SimSpectrometerContinuousLamp>(), lamp => Assert.False(lamp.MeasuringBeamOpen));
		}

		[Fact]
		public void Clone_OfAnEmptySpectralReferenceResult_KeepsNullRawData()
		{
			var unit = SimCoronaVisNirSingleBeamDevice.CreateInstance().MeasurementUnits.First();
			var result = ReferenceMeasurementResultBase.GetEmptyResult("PC", unit, ReferenceMeasurementType.Internal, false, true, "cancelled");

			var clone = Assert.IsType<SpectralReferenceMeasurementResult>(result.Clone());

			Assert.Null(clone.RawData);
			Assert.Equal(unit.Name, clone.MeasurementUnitName);
		}
	}
}
