/*
 * Wraps a Spectrum as a data-contract object and converts it to and from JSON and XML, either
 * through UTF-8 strings or through streams. The constructor takes the spectrum's wavelength
 * arrays, data and extended info, and ToSpectrum rebuilds a Spectrum from them with its timestamp
 * taken from the extended info. The two serializers are created once per type and shared by all
 * instances.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace CALREFEN.Data
{
    using CALREFEN.Common.Data;

    [DataContract]
    public class SpectrumDataModel
    {
        static readonly DataContractJsonSerializer JsonSerializer = new DataContractJsonSerializer(typeof(SpectrumDataModel));
        static readonly DataContractSerializer XmlSerializer = new DataContractSerializer(typeof(SpectrumDataModel));

        public SpectrumDataModel(Spectrum spectrum)
        {
            this.Wavelengths = spectrum.WavelengthArray.Data;
            this.Data = spectrum.Data;
            this.ExtendedInfo = new SpectrumInformationDataModel(spectrum.ExtendedInfo);
        }

        public Spectrum ToSpectrum()
        {
            return new Spectrum(this.Data, this.Wavelengths, this.ExtendedInfo.TimeStamp) { ExtendedInfo = this.ExtendedInfo.ToSpectrumInformation() };
        }

        public static SpectrumDataModel FromJson(string json)
        {
            // The text is encoded as UTF-8 before parsing.
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                return JsonSerializer.ReadObject(ms) as SpectrumDataModel;
        }

        public static SpectrumDataModel FromJsonStream(Stream stream)
        {
            // Reads from the stream's current position, and the caller keeps ownership of the
            // stream.
            return JsonSerializer.ReadObject(stream) as SpectrumDataModel;
        }

        public static SpectrumDataModel FromXml(string xml)
        {
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
                return XmlSerializer.ReadObject(ms) as SpectrumDataModel;
        }

        public static SpectrumDataModel FromXmlStream(Stream stream)
        {
            return XmlSerializer.ReadObject(stream) as SpectrumDataModel;
        }
        
        public string ToJson()
        {
            using (var ms = new MemoryStream())
            {
                JsonSerializer.WriteObject(ms, this);
                // ToArray returns the whole buffer whatever the position is, so no rewind is
                // needed before decoding.
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        public MemoryStream ToJsonStream()
        {
            // After writing, the returned stream is positioned at its end, so callers must rewind
            // it before reading, and they must also dispose it.
            var ms = new MemoryStream();
            JsonSerializer.WriteObject(ms, this);
            return ms;
        }

        public string ToXml()
        {
            using (var ms = new MemoryStream())
            {
                XmlSerializer.WriteObject(ms, this);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        public MemoryStream ToXmlStream()
        {
            var ms = new MemoryStream();
            XmlSerializer.WriteObject(ms, this);
            return ms;
        }

        /// <summary>
        /// The data contract serializer fills these private setters during deserialization without
        /// calling any constructor.
        /// </summary>
        [DataMember(Order = 1)]
        public double[][] Wavelengths { get; private set; }
        [DataMember(Order = 2)]
        public double[][] Data { get; private set; }
        [DataMember(Order = 3)]
        public SpectrumInformationDataModel ExtendedInfo { get; private set; }
    }
}
