using System.IO;
using CALREFEN.Common.Data;
using CALREFEN.IO.INI;
using CALREFEN.Math.Compensation;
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
	}
}
