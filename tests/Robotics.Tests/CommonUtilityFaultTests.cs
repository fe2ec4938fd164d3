using System.IO;
using CALREFEN;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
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
	}
}
