/*
 * Wraps a Spectrum so it can be carried as an OPC UA structured value. Encode writes the
 * timestamp, the first row of wavelengths, the first row of data and the metadata as a JSON
 * string. Decode reads the same four fields in the same order and builds a new Spectrum from them.
 * Fixed GUID node ids identify the type and its binary encoding, and there is no XML encoding.
 */
using System;
using System.Linq;
using CALREFEN.Data;
using Opc.Ua;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;

namespace CALREFEN.Diagnostics.Opc
{
    public class EncodableSpectrum : EncodeableObject
    {
        public Spectrum Spectrum { get; private set; }

        /// <summary>
        /// Each access builds a new id from the same fixed GUID, so every instance reports the same
        /// type.
        /// </summary>
        public override ExpandedNodeId TypeId
            => new(new NodeId(Guid.Parse("b1524bfd-c842-4014-b50d-c21446860a6e")));

        public override ExpandedNodeId BinaryEncodingId
            => new(new NodeId(Guid.Parse("f3d1a7b3-55e6-4d60-b81c-ea819785323b")));

        /// <summary>
        /// NodeId.Null here means no XML encoding is offered for this type.
        /// </summary>
        public override ExpandedNodeId XmlEncodingId => NodeId.Null;

        /// <summary>
        /// Spectrum stays null until Decode sets it.
        /// </summary>
        public EncodableSpectrum()
        {
        }

        public EncodableSpectrum(Spectrum spectrum)
        {
            this.Spectrum = spectrum;
        }

        public override void Encode(IEncoder encoder)
        {
            // Decode reads these fields in this same order. Only row 0 of the wavelength and data
            // arrays is written, so any further rows are dropped.
            encoder.WriteDateTime("Timestamp", this.Spectrum.TimeStamp);
            encoder.WriteDoubleArray("Wavelengths", this.Spectrum.WavelengthArray.Data[0]);
            encoder.WriteDoubleArray("Data", this.Spectrum.Data[0]);
            encoder.WriteString("MetaData", this.Spectrum.ExtendedInfo.ToJson());
        }

        public override void Decode(IDecoder decoder)
        {
            var timeStamp = decoder.ReadDateTime("Timestamp");
            var wavelengths = decoder.ReadDoubleArray("Wavelengths").ToArray();
            var data = decoder.ReadDoubleArray("Data").ToArray();
            // The metadata travels as JSON and is turned back into spectrum information through
            // SpectrumInformationDataModel.
            var metaData = SpectrumInformationDataModel.FromJson(decoder.ReadString("MetaData")).ToSpectrumInformation();

            this.Spectrum = new Spectrum(new SpectralArgument(data), wavelengths, timeStamp)
            {
                ExtendedInfo = metaData
            };
        }

        public override bool IsEqual(IEncodeable encodable)
        {
            // The pattern fails for null and for any other type, so both return false.
            if (encodable is not EncodableSpectrum encodableSpectrum)
            {
                return false;
            }

            return encodableSpectrum.Spectrum.Equals(this.Spectrum);
        }
    }
}
