/*
 * Round-trips spectra and their metadata through two serialized forms: the aspect stream of a
 * whole spectrum and the binary form of SpectrumInformation. Each test saves, reads back and
 * compares the fields.
 */
using System.IO;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Utility;
using Xunit;

namespace Robotics.Tests
{
	public class CommonSpectrumDataTests
	{
		[Fact]
		public void Spectrum_SavedAsAspectStream_LoadsBackWithValuesTypeAndInfo()
		{
			var spectrum = new Spectrum(new[] { 0.5, 0.25, 0.125 }, new[] { 400.0, 500.0, 600.0 })
			{
				Type = SpectrumType.TPercent,
				ExtendedInfo = new SpectrumInformation(CalrefenDateTime.UtcNow) { DeviceSerial = "SN4711", DeviceTemperature = 31.5f },
			};

			// Save and load are chained, so loading reads exactly the stream that saving returned;
			// the out parameter reports the sub-format that was found.
			var loaded = spectrum.SaveAsAspectStream().LoadFromAspectStream(out AspectMetaData meta);

			Assert.Equal(new[] { 400.0, 500.0, 600.0 }, loaded.WavelengthArray);
			Assert.Equal(new[] { 0.5, 0.25, 0.125 }, loaded.Data[0]);
			Assert.Equal(SpectrumType.TPercent, loaded.Type);
			Assert.Equal("SN4711", loaded.ExtendedInfo.DeviceSerial);
			Assert.Equal(31.5f, loaded.ExtendedInfo.DeviceTemperature);
			Assert.Equal(AspectSubFormat.Standard, meta.SubFormat);
		}

		[Fact]
		public void SpectrumInformation_SavedBinary_LoadsBackIncludingNamedByteDataProperty()
		{
			var info = new SpectrumInformation(CalrefenDateTime.UtcNow) { DeviceSerial = "SN1", DistanceInMm = 12 };
			info.AdditionalProperties.Add(new Property("Certificate", typeof(NamedByteData), new NamedByteData("white.dat", new byte[] { 1, 2, 255 })));
			var stream = new MemoryStream();

			info.Save(new BinaryWriter(stream));
			// Writing leaves the memory stream at its end, so it is rewound before the reader
			// starts at the first byte.
			stream.Position = 0;
			var loaded = SpectrumInformationExtensions.Load(new BinaryReader(stream));

			Assert.Equal("SN1", loaded.DeviceSerial);
			Assert.Equal(12, loaded.DistanceInMm);
			// Single confirms that the one added property is all that comes back, with its name
			// and bytes, including 255, intact.
			var certificate = Assert.IsType<NamedByteData>(Assert.Single(loaded.AdditionalProperties).Value);
			Assert.Equal("white.dat", certificate.Name);
			Assert.Equal(new byte[] { 1, 2, 255 }, certificate.Data);
		}
	}
}
