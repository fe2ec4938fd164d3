using System.IO;
using CALREFEN.IO.INI;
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
	}
}
