/*
 * Reads and writes Grams spectrum files through the ISpectralFilePersistence interface. Reading
 * loads the whole stream into memory and lets the second byte choose the layout. For the one
 * supported layout it parses the header, scans and log block, then hands the result to
 * ConvertGrams2SpectrumCollection, which fills MetaSpectra and Spectra. Writing goes through
 * WriteToBuffer, which may relabel and rescale percent spectra, and then
 * ConvertSpectrumCollection2Grams builds the bytes written to a file or stream. Filename must be
 * set before the file-based Read or Write is used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CALREFEN.Common.Data;
using CALREFEN.Common.IO;
using CALREFEN.IO.Grams.Low;

namespace CALREFEN.IO.Grams
{
    public class GramsFilePersistor : ISpectralFilePersistence
    {
        public string Filename { get; set; } = string.Empty;
        /// <summary>
        /// Spectra and MetaSpectra stay null until a Read succeeds, and both are replaced together
        /// at its end.
        /// </summary>
        public IEnumerable<Spectrum> Spectra { get; private set; }
        public MetaDataSpectrumCollection MetaSpectra { get; private set; }
        public SpectralFileType FileType => SpectralFileType.GRAMS;

        public void Read()
        {
            using (var fs = CalrefenFile.OpenRead(Filename))
            {
                Read(fs);
            }
        }

        public void Read(Stream fs)
        {
            // The whole stream is read into one array, with the length cast to int for the Read
            // call.
            var length = fs.Length;
            var data = new byte[length];
            fs.Read(data, 0, (int)length);
            var readGramsElements = new ReadGramsElements(data);
            // The bytes are consumed in order. The first is kept as the version passed to
            // ReadFormat4B, and the second selects the layout.
            var gramsVersion = readGramsElements.GetU8();
            var flags = readGramsElements.GetU8();
            List<OneScan> resultList;
            var groupInfo = new GroupInfo
            {
                File = Filename
            };

            List<Spectrum> spectraList;

            switch (flags)
            {
                case 0x4B: //Format 4B ohne x-Werte
                    ReadFormat4B formatNeu = new ReadFormat4B(gramsVersion);
                    formatNeu.ReadHeader4B(readGramsElements, ref groupInfo);
                    formatNeu.ReadSpectralData(readGramsElements, out resultList, out List<SubHeader> subheaders, ref groupInfo);
                    var log = new LogBlock();
                    // The log block is read after the spectral data, with formatNeu.Fres passed to
                    // ReadBlock.
                    groupInfo.LogBlock = log.ReadBlock(readGramsElements, formatNeu.Fres);
                    break;

                case 0x4D: //Format 4D mit x-Werten
                    // Any other second byte, including 0x4D, aborts with a FormatException naming
                    // the file, and Spectra and MetaSpectra keep their previous values.
                    throw new FormatException($"{Filename}: Grams spectrum file format 4D is not supported yet.");

                default: //  Format nicht definiert
                    throw new FormatException($"{Filename}: Grams spectrum file format {flags:X} is not supported.");
            }
            MetaSpectra = ConvertGrams2SpectrumCollection.BuildResult(groupInfo, resultList, out spectraList);
            Spectra = spectraList;
        }

        public void Write(MetaDataSpectrum metaSpectrum, bool overwrite = false)
        {
            var listMetaSpectra = new MetaDataSpectrumCollection { metaSpectrum };
            Write(listMetaSpectra, overwrite);
        }

        public void Write(MetaDataSpectrumCollection metaSpectra, bool overwrite = false)
        {
            // An existing file is an error unless overwrite is true, in which case it is deleted
            // before a new one is created.
            var filename = Filename;
            if (CalrefenFile.Exists(filename))
            {
                if (!overwrite)
                {
                    throw new IOException("File exists already.");
                }
                CalrefenFile.Delete(filename);
            }
            var stream = CalrefenFile.Create(filename);
            Write(stream, metaSpectra);
            stream.Close();
        }

        public void Write(Stream stream, MetaDataSpectrum metaSpectrum)
        {
            var listMetaSpectra = new MetaDataSpectrumCollection { metaSpectrum };
            Write(stream, listMetaSpectra);
        }

        public void Write(Stream stream, MetaDataSpectrumCollection metaSpectra)
        {
            var buffer = WriteToBuffer(metaSpectra);
            stream.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Adjusts spectra to the given spectrum type of the first spectrum and [calls ConvertSpectrumCollection2Grams.SpectrumData2GramsData()]
        /// </summary>
        public byte[] WriteToBuffer(MetaDataSpectrumCollection metaSpectra)
        {
            // Only the first spectrum's Normalization decides. An empty collection yields 0, skips
            // the rescaling and then fails in SpectrumData2GramsData on First().
            var type = metaSpectra.FirstOrDefault()?.MetaDataBase.Normalization ?? 0;
            if ((type == SpectrumType.RPercent) || (type == SpectrumType.TPercent))
            {
                foreach (var spectrum in metaSpectra)    // falls lehrspektren nicht abgezogen werden sollen. identisch zu Skript 'Base[T],[T]BaseSub[R,R%]100%
                {
                    // Each item's Normalization and its Spectrum's Type are set to the matching
                    // WithSubBase variant, and Scale(100, 0) is called on it before conversion.
                    spectrum.MetaDataBase.Normalization = (type == SpectrumType.RPercent) ? SpectrumType.ReflectanceWithSubBase : SpectrumType.TransmittanceWithSubBase;
                    var specli1 = spectrum.Spectrum;
                    specli1.Type = spectrum.MetaDataBase.Normalization;
                    specli1.Scale(100, 0);
                }
            }
            return ConvertSpectrumCollection2Grams.SpectrumData2GramsData(metaSpectra);
        }

        /// <summary>
        /// Holds no resources, so there is nothing to release.
        /// </summary>
        public void Dispose() { }
    }
}
