using System.IO;
using System.Linq;
using CALREFEN.Common.Data;
using CALREFEN.IO.INI;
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
		/// The referencing service runs the internal reference of a simulated spectrometer that an
		/// equipment created from its type name, as the programs do, and accepts it.
		/// </summary>
		[Fact]
		public void InternalReference_OnASimulatedSpectrometer_IsMeasuredAndAccepted()
		{
			CALREFEN.Framework.Initialize();
			var type = new CALREFEN.Composables.ComposableTypeProvider().GetType(CALREFEN.Composables.ComposableKind.Device, CALREFEN.Driver.DriverComposableFactory.SimCoronaVisNirSingleBeamType);
			var device = (CALREFEN.Driver.IDevice)type.Create();
			CALREFEN.Driver.Equipment.AddDevice(new CALREFEN.Driver.Equipment(), device, true);
			device.Init();
			var unit = device.GetChildComponents().OfType<CALREFEN.Driver.ISpectralMeasurementUnit>().First();
			var service = new CalrefenReferencingService("ReferencingService", new CALREFEN.Driver.IMeasurementUnit[] { unit });
			service.Init();

			var result = Assert.IsType<SpectralReferenceMeasurementResult>(Assert.Single(service.InternalReference()));

			Assert.Equal(unit.Name, result.MeasurementUnitName);
			Assert.Equal(CALREFEN.Driver.Constants.ReferenceStatusFlags.Reference_Ok, result.StatusFlags);
		}
	}
}
