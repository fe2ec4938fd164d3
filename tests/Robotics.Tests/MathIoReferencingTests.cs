using System;
using System.IO;
using System.Linq;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.Spectrometer.Simulation;
using CALREFEN.Driver.Spectrometer.Simulation.Devices;
using CALREFEN.IO.INI;
using CALREFEN.Math.Calculation;
using CALREFEN.Math.Compensation;
using CALREFEN.Referencing;
using Xunit;

namespace Robotics.Tests
{
	public class MathIoReferencingTests
	{
		[Fact]
		public void IniFile_ValuesWrittenAreReadBackByANewWrapper()
		{
			var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "log.ini");
			var writer = new IniFileWrapper(file);
			Assert.True(writer.WriteIniValue("Allgemein", "Nutzer", "operator"));
			Assert.True(writer.WriteIniValue("Allgemein", "Zeitstempel", "2024/01/31 12:00:00"));
			Assert.True(writer.WriteIniValue("Messung", "Formel", "a=b+c"));

			var reader = new IniFileWrapper(file);

			Assert.Equal(new[] { "Allgemein", "Messung" }, reader.GetSections());
			Assert.Equal("operator", reader.GetIniValue("Allgemein", "Nutzer", "none"));
			Assert.Equal("a=b+c", reader.GetIniValue("Messung", "Formel", "none"));
			Assert.Equal("none", reader.GetIniValue("Messung", "Fehlt", "none"));
		}

		[Fact]
		public void IniData_KeysSetUnderANewSectionAreSavedAndLoaded()
		{
			var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "TestCenter.ini");
			var data = new IniData();
			data["Station"]["Name"] = "TC1";

			var parser = new FileIniDataParser();
			parser.SaveFile(file, data);

			Assert.Equal("TC1", parser.LoadFile(file)["Station"]["Name"]);
		}

		[Fact]
		public void Transmittance_IsTurnedIntoDecadicAbsorbanceOnTheTargetGrid()
		{
			// As TestCenter's spectral tests do: the sample is put on the target wavelengths, then
			// turned into absorbance in place.
			var adapted = AdaptSpectrumToTargetLambdas.CalculateLinear(new[] { 1.0, 0.1, 0.01 }, new[] { 400.0, 500.0, 600.0 }, new[] { 400.0, 450.0, 600.0 });
			var sample = new Spectrum(adapted, new[] { 400.0, 450.0, 600.0 });

			DecadicAbsorbance.Calculate(sample, true);

			// 0.55 is halfway between 1 and 0.1; -log10(0.55) = 0.2596.
			Assert.Equal(0.0, sample.Data[0][0], 6);
			Assert.Equal(0.259637, sample.Data[0][1], 6);
			Assert.Equal(2.0, sample.Data[0][2], 6);
		}

		/// <summary>
		/// The referencing service runs the internal reference (the dark, i.e. the internal minimum
		/// reference) of the simulated single beam unit, merges its two sources and takes it on.
		/// </summary>
		[Fact]
		public void InternalReference_OnTheSimulatedSingleBeamUnit_IsUsedAndHoldsTheMeasuredSpectrum()
		{
			var device = SimCoronaVisNirSingleBeamDevice.CreateInstance();
			device.Init();
			var unit = device.MeasurementUnits.OfType<ISpectralMeasurementUnit>().First();
			var service = new CalrefenReferencingService("Referencing", new IMeasurementUnit[] { unit });
			service.Init();

			var result = Assert.IsType<SpectralReferenceMeasurementResult>(service.InternalReference(unit.Name, ReferencingServiceExecutionContextFlags.Normal));

			Assert.True(result.Used, result.ExceptionMessage);
			Assert.Equal(ReferenceMeasurementType.Internal, result.ReferenceMeasurementType);
			var spectrum = Assert.IsAssignableFrom<ISpectrumResult>(Assert.Single(result.Results)).Value;
			Assert.Equal(SpectralOperationBehavior.DarkMeasurementBehaviour, spectrum.ExtendedInfo.OperationBehaviour);
			Assert.NotEmpty(spectrum.Data[0]);
			Assert.Same(result, Assert.Single(service.GetReferences(unit.Name)));
		}

		/// <summary>
		/// TestCenter's field-service job TC-GEN.03 (001 TcTaskReferenceMeasurement.ExecuteOperations,
		/// lines 80-125) configures each unit, exposure search included, then runs the external
		/// reference through the service TcHardwareDeviceManager hands out. The task needs its
		/// WPF-bound workflow controller, so its lines are repeated here. A white standard is in the
		/// beam (the simulated modules see 100 % on the sample). The search moves the reference times,
		/// so a dark is taken at them before the maximum; the job's dark setting adds one after it.
		/// </summary>
		[Fact]
		public void ExternalReference_AsTheTestCenterReferenceJobRunsIt_IsUsedWithTheMaximumAndTheDark()
		{
			var device = SimCoronaVisNirSingleBeamDevice.CreateInstance();
			var unit = SetUpAsTheReferenceJob(device);
			var timesBefore = unit.ReferenceMeasurementModuleIntegrationTimesMs.ToArray();
			var service = Tool.TestCenter.Core.HardwareDevice.TcHardwareDeviceManager.GetReferencingService(null, device.MeasurementUnits, out _);
			Assert.True(service.Init());

			var flags = ReferencingServiceExecutionContextFlags.LightSourceControllerAndSpectrometerStorageEnabled | ReferencingServiceExecutionContextFlags.ExternalReferenceExecution;
			var result = service.ExternalReference(new[] { unit.Name }, flags).OfType<SpectralReferenceMeasurementResult>().Single();

			Assert.True(result.Used, result.ExceptionMessage);
			Assert.Equal(ReferenceStatusFlags.None, result.StatusFlags);
			Assert.NotEqual(timesBefore, unit.ReferenceMeasurementModuleIntegrationTimesMs);
			Assert.Equal(new[] { SpectralOperationBehavior.DarkMeasurementBehaviour, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour, SpectralOperationBehavior.DarkMeasurementBehaviour },
				result.Results.OfType<ISpectrumResult>().Select(r => r.Value.ExtendedInfo.OperationBehaviour));
		}

		/// <summary>The unit set up as TC-GEN.03 sets it, with a white standard in the beam.</summary>
		internal static SpectralMeasurementUnitBase SetUpAsTheReferenceJob(SimCoronaDeviceBase device)
		{
			device.Init();
			var unit = (SpectralMeasurementUnitBase)device.MeasurementUnits.First();
			Assert.True(unit.Init());
			unit.AutomaticExternalReferenceMeasurement = false;
			unit.DetermineIntegrationTimeOnExternalReference = true;
			unit.SpectrumSources.ForEach(ss => ss.ReferenceMeasurementAverage = 10);
			unit.IgnoresMinimumReferenceForNormalization = false;
			unit.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.AlwaysAndUpdateStoredExternalReferences;
			unit.MaxRefreshTimeInSecondsForExternalReference = 0;
			unit.DefermentPeriodForExternalReference = 120;
			foreach (var module in device.GetAllChildComponents().OfType<SimSpectrometerModule>())
				module.SimulatedSampleLevel = 100;
			return unit;
		}

		/// <summary>
		/// On a unit that holds no dark yet, the external reference without the exposure search is
		/// not taken: its maximum reference asks for dark subtraction before the dark step of the
		/// plan has run.
		/// </summary>
		[Fact]
		public void ExternalReference_OnAUnitWithoutADark_IsNotUsed()
		{
			var device = SimCoronaVisNirSingleBeamDevice.CreateInstance();
			device.Init();
			var unit = device.MeasurementUnits.OfType<SpectralMeasurementUnitBase>().First();
			unit.DetermineIntegrationTimeOnExternalReference = false;
			var service = new CalrefenReferencingService("Referencing", new IMeasurementUnit[] { unit });
			service.Init();

			var result = service.ExternalReference(unit.Name, ReferencingServiceExecutionContextFlags.Normal);

			Assert.False(result.Used);
			Assert.Contains("dark", result.ExceptionMessage);
		}

		[Fact]
		public void InternalReference_BeforeTheServiceIsInitialized_IsRefused()
		{
			var device = SimCoronaVisNirSingleBeamDevice.CreateInstance();
			device.Init();
			var unit = device.MeasurementUnits.OfType<ISpectralMeasurementUnit>().First();
			var service = new CalrefenReferencingService("Referencing", new IMeasurementUnit[] { unit });

			Assert.Throws<InvalidOperationException>(() => service.InternalReference(unit.Name, ReferencingServiceExecutionContextFlags.Normal));
			Assert.False(service.IsBusy);
		}
	}
}
