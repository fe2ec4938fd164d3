/*
 * Checks that a tab-separated babel file, loaded on its own after a reset, gives translated
 * strings and marks keys it lacks.
 */
using System.IO;
using CALREFEN.Babel;
using Xunit;

namespace Robotics.Tests
{
	public class BabelTests
	{
		[Fact]
		public void GetString_FindsKeyInLoadedFileAndDecoratesMissingKey()
		{
			var dir = Directory.CreateTempSubdirectory().FullName;
			var file = Path.Combine(dir, "Test.babel");
			File.WriteAllText(file, "Key\ten-US\tde-DE\nSave\tSave\tSpeichern\n");
			Babel.Reset();
			Babel.DecorateReturnedStringIfKeyIsMissing = true;
			Assert.True(Babel.TryLoadSpecificBabelFile(file));

			Assert.Equal("Speichern", Babel.GetString("Save", "de-DE"));
			// With decoration on, a missing key comes back as the key with added asterisks.
			Assert.Equal("***NoSuchKey*", Babel.GetString("NoSuchKey", "de-DE"));
		}
	}
}
