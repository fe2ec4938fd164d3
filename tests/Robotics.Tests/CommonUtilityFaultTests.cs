using System;
using System.IO;
using System.Text;
using CALREFEN;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Repository;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.IO;
using Xunit;

namespace Robotics.Tests
{
	public class CommonUtilityFaultTests
	{
		/// <summary>
		/// GalmeDor's new-device lists take the branding's include and exclude masks; a mask of just "*" matches
		/// every type.
		/// </summary>
		[Fact]
		public void ComposableTypes_WithMatchAllMask_IncludeAllAndExcludeAll()
		{
			Framework.Initialize();
			var provider = new ComposableTypeProvider();
			var all = provider.GetTypes(ComposableKind.Device);
			Assert.NotEmpty(all);

			Assert.Equal(all, ComposableKind.Device.GetTypes(provider, new[] { "*" }));
			Assert.Empty(ComposableKind.Device.GetTypes(provider, null, new[] { "*" }));
		}

		/// <summary>
		/// A spectrum with meta data and a z value saved as Aspect file reads back with its z data, as the stream
		/// save keeps it.
		/// </summary>
		[Fact]
		public void MetaDataSpectrum_SavedAsAspectFile_KeepsItsZData()
		{
			var spectrum = new Spectrum(new[] { 0.5, 0.25, 0.125 }, new[] { 400.0, 500.0, 600.0 }) { Type = SpectrumType.RPercent };
			var metaSpectrum = new MetaDataSpectrum(spectrum, AspectMetaData.FromSpectrum(spectrum), 42.0);
			var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "reference.asp");

			metaSpectrum.SaveAsAspectFile(file);
			AspectMetaData meta = null;
			var loaded = file.LoadFromAspectFile(ref meta);

			Assert.Equal(new[] { 0.5, 0.25, 0.125 }, loaded.Data[0]);
			Assert.Equal(new[] { 42.0 }, meta.ZData);
		}

		/// <summary>
		/// A stream may return fewer bytes per Read than asked for; ReadBytes still gives the whole file.
		/// </summary>
		[Fact]
		public void ReadBytes_FromStreamWithShortReads_GivesWholeContent()
		{
			var content = Encoding.ASCII.GetBytes("0123456789abcdef");
			var repository = new ShortReadRepository(content);

			Assert.Equal(content, repository.ReadBytes("file.bin"));
		}

		[Fact]
		public void CommandLine_ParameterFollowedByDrivePath_TakesThePathAsItsValue()
		{
			var commandLine = new ApplicationSettings.CommandLine(new[] { "-data", @"C:\Measurements", "-v" });

			Assert.Equal(@"C:\Measurements", commandLine["data"]);
			Assert.Equal("true", commandLine["v"]);
		}

		[Fact]
		public void IniParser_GetProfileInt_EmptyOrTextEntry_GivesTheDefault()
		{
			var ini = new IniParserBase(new MemoryStream(Encoding.ASCII.GetBytes("[Measurement]\nAkk=\nTyp=x\nN=5\n")));
			ini.Parse();

			Assert.Equal(7, ini.GetProfileInt("Measurement", "Akk", 7));
			Assert.Equal(-1, ini.GetProfileInt("Measurement", "Typ", -1));
			Assert.Equal(5, ini.GetProfileInt("Measurement", "N", 0));
		}

		private sealed class ShortReadRepository : FileSystemDirectoryRepository, IDirectoryRepository
		{
			private readonly byte[] _content;

			public ShortReadRepository(byte[] content) : base(Path.GetTempPath()) => _content = content;

			Stream IDirectoryRepository.Read(string file) => new ShortReadStream(_content);
		}

		private sealed class ShortReadStream : MemoryStream
		{
			public ShortReadStream(byte[] content) : base(content) { }

			public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(count, 4));
		}
	}
}
