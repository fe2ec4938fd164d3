using System.Linq;
using CALREFEN.Common.Constants;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.Spectrometer.Simulation;
using CALREFEN.Driver.Spectrometer.Simulation.Devices;
using CALREFEN.IO.INI;
using CALREFEN.Math.Calculation;
using CALREFEN.Referencing;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.HardwareDevice;
using Xunit;

namespace Robotics.Tests
{
	/// <summary>
	/// Channel types the build gave values of their own, which no spectrum source has:
	/// the simulated spectrometers referenced through CalrefenReferencingService. Runs alone, since
	/// one test sets TestCenter's ini.
	/// </summary>
	[Collection(nameof(TestCenterFaultTests))]
	public class ReferencingChannelTypeTests
	{
		/// <summary>
		/// Initializes the device and a referencing service over its unit. A white standard is in the
		/// beam (every simulated module's sample level at 100 %), where the unit's exposure search (on by
		/// default) finds its signal in band.
		/// </summary>
		private static SpectralMeasurementUnitBase Start(ComposableBase device, out CalrefenReferencingService service)
		{
			Assert.True(((IDevice)device).Init());
			var unit = (SpectralMeasurementUnitBase)((ISpectrometerDevice)device).MeasurementUnits.First();
			foreach (var module in device.GetAllChildComponents().OfType<SimSpectrometerModule>())
				module.SimulatedSampleLevel = 100;
			service = new CalrefenReferencingService("Referencing", new IMeasurementUnit[] { unit });
			Assert.True(service.Init());
			return unit;
		}

		private static ISpectrumResult[] Spectra(ReferenceMeasurementResultBase result)
		{
			Assert.True(result.Used, result.ExceptionMessage);
			return ((SpectralReferenceMeasurementResult)result).Results.OfType<ISpectrumResult>().ToArray();
		}

		/// <summary>Item 1: the reflection plans hold the reflection modules.</summary>
		[Fact]
		public void SingleBeamReflection_InternalAndExternalReference_AreUsedWithItsReflectionModules()
		{
			var unit = Start(SimCoronaVisNirSingleBeamReflectionDevice.CreateInstance(), out var service);

			var dark = Assert.Single(Spectra(service.InternalReference(unit.Name, ReferencingServiceExecutionContextFlags.Normal)));
			var external = Spectra(service.ExternalReference(unit.Name, ReferencingServiceExecutionContextFlags.Normal));

			Assert.Equal(2, dark.Value.ExtendedInfo.ListMetaInfoModule.Count);
			Assert.Equal(new[] { SpectralOperationBehavior.DarkMeasurementBehaviour, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour, SpectralOperationBehavior.DarkMeasurementBehaviour },
				external.Select(r => r.Value.ExtendedInfo.OperationBehaviour));
			Assert.All(external, r => Assert.Equal(2, r.Value.ExtendedInfo.ListMetaInfoModule.Count));
		}

		/// <summary>Item 2: the sources moved into a triple beam are its transmission beam.</summary>
		[Fact]
		public void TripleBeam_Initialized_TakesAnInternalReferenceOverItsThreeBeams()
		{
			var unit = Start(SimCoronaVisTripleBeamDevice.CreateInstance(), out var service);

			var darks = Spectra(service.InternalReference(unit.Name, ReferencingServiceExecutionContextFlags.Normal));

			Assert.Equal(new[] { SpectralMeasurementChannelType.Transmission, SpectralMeasurementChannelType.Reflection, SpectralMeasurementChannelType.Bypass },
				unit.SpectrumSources.Select(ss => ss.SpectralType).OrderBy(t => t));
			Assert.Equal(3, darks.Sum(r => r.Value.ExtendedInfo.ListMetaInfoModule.Count));
		}

		/// <summary>
		/// Items 3 and 5: a triple beam's transmission exposure search takes its source at any range
		/// and runs under the minimum reference, where the transmission beam reads its maximum.
		/// </summary>
		[Fact]
		public void TripleBeam_TransmissionIntegrationTime_IsDetermined()
		{
			var unit = Start(SimCoronaVisTripleBeamDevice.CreateInstance(), out var service);
			service.InternalReference(unit.Name, ReferencingServiceExecutionContextFlags.Normal);

			Assert.Equal(1, new EquipmentControl(new IMeasurementUnit[] { unit }).DetermineIntegrationTime(unit.Name, SpectralMeasurementChannelType.Transmission, 20));
		}

		/// <summary>
		/// Item 5: on the external minimum a triple beam searches its transmission beam's exposure,
		/// takes a dark at the new times and measures the minimum with the transmission maximum
		/// (whether the reference is used rests on its black level, which is not this job's).
		/// </summary>
		[Fact]
		public void TripleBeam_ExternalMinimumReference_MeasuresTheTransmissionMaximum()
		{
			var unit = Start(SimCoronaVisTripleBeamDevice.CreateInstance(), out var service);
			service.InternalReference(unit.Name, ReferencingServiceExecutionContextFlags.Normal);

			var result = (SpectralReferenceMeasurementResult)service.ExternalMinimumReference(unit.Name, ReferencingServiceExecutionContextFlags.Normal);

			Assert.True(string.IsNullOrEmpty(result.ExceptionMessage), result.ExceptionMessage);
			Assert.Contains(result.Results.OfType<ISpectrumResult>(), r => r.Value.ExtendedInfo.OperationBehaviour == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour);
		}

		/// <summary>Item 4: bypass spectra are filed under the bypass channel, not the reflection one.</summary>
		[Fact]
		public void DoubleBeamReading_NamesItsBypassChannel()
		{
			var unit = Start(SimCoronaVisNirDoubleBeamDevice.CreateInstance(), out var service);
			service.InternalReference(unit.Name, ReferencingServiceExecutionContextFlags.Normal);
			unit.OperationBehaviour = SpectralOperationBehavior.SampleMeasurementBehaviour;

			var names = unit.Read().GetSpectralChannelDataArray().Select(d => d.SourceName);

			Assert.Contains(unit.Name + " Bypass", names);
		}

		/// <summary>Item 6: TestCenter gives a simulated device's reflection and bypass modules the serials of its ini.</summary>
		[Fact]
		public void SimulatedDeviceSerial_SetsTheModuleSerialsOfTheIni()
		{
			var ini = TestCenterTestManager.Instance.TcIniData;
			var old = ini.IniData;
			ini.IniData = new IniData();
			try
			{
				var serial = TestCenterTestManager.Instance.HwDeviceSerialNumberSimulated;
				ini.IniData[serial]["ModuleSerialNumberR"] = "R1/R2";
				ini.IniData[serial]["ModuleSerialNumberB"] = "B1/B2";
				var device = SimCoronaVisNirDoubleBeamDevice.CreateInstance();

				TcHardwareDeviceManager.SetDeviceSerial(device, serial);

				Assert.Equal(new[] { "R1", "R2", "B1", "B2" }, device.MeasurementUnits.OfType<ISpectralMeasurementUnit>().First().SpectrumSources.Select(ss => ss.Module.ModuleSerial));
			}
			finally
			{
				ini.IniData = old;
			}
		}
	}
}
