using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CALREFEN.Common.IO;
using CALREFEN.Data;
using CALREFEN.IO.Blob;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Utility;

namespace CALREFEN.IO.Aspect
{
    /// <summary>
    /// Expands the blob container to a container that supports
    /// spectra as input and output. It will manage adding unknown file
    /// blobs when opened/save and the blob list is expanding.
    ///
    /// The blob format has been introduced to have a binary file format
    /// that allows storing spectra line measurements of one device in a 
    /// single file. Appending additional content allows to spectra lines
    /// one by one without the need to rewrite the entire file.
    /// </summary>
    public class SpectrumContainer
    {
        /// <summary>
        /// Type of blobs conained in the blob container.
        /// </summary>
        public enum BlobTypes
        {
            /// <summary>
            /// Spectrum blob container header
            /// </summary>
            ContainerHeader = 0,
            /// <summary>
            /// Blob that contains a CALREFEN spectrum file xml
            /// </summary>
            SpectrumXmlFile = 1,
            /// <summary>
            /// Blob that contains a CALREFEN spectrum file dat (aspect)
            /// </summary>
            SpectrumAspectFile = 2,
            /// <summary>
            /// Blob that contains an unknown file type. Acts as a file save.
            /// </summary>
            UnknownFile = 3
        };

        // container on which data storage is based on
        private readonly BlobContainer _blobContainer;

        /// <summary>
        /// Constructor that opens the file at the stated path and creates a stream when it isn't there yet (only when createIfNotExistant is true).
        /// </summary>
        /// <param name="path"></param>
        /// <param name="createIfNotExistant">Whether to create an empty blob container when the file hasn't be found or when the file is not a blob container</param>
        public SpectrumContainer(string path, bool createIfNotExistant = true)
        {
            _blobContainer = new BlobContainer(path, createIfNotExistant);
        }


        /// <summary>
        /// Appends a spectrum into the blobContainer (at the end of the file). If
        /// an invalid type is stated, the function will fail. An exception will occur.
        /// </summary>
        /// <param name="metaSpectrum">Spectrum object</param>
        /// <param name="type">type to create</param>
        /// <param name="ofSameType">create blob of same type as previous for speed</param>
        public void AppendSpectrum(MetaDataSpectrum metaSpectrum, BlobTypes type, bool ofSameType)
        {
            // An empty container has no previous blob to share a type with, so the full format is
            // forced.
            if (_blobContainer.BlobCount <= 0)
                ofSameType = false; // first blob is always of the most generic type

            _blobContainer.Append(CreateBlob(metaSpectrum, type, ofSameType));
        }

        /// <summary>
        /// Provides the same interface as for meta data, however, it is based on spectrum alone,
        /// so no additional chance to provide cycle time etc
        /// </summary>
        /// <param name="spectrum">Spectrum object</param>
        /// <param name="type">type to create</param>
        /// <param name="ofSameType">create blob of same type as previous for speed</param>
        public void AppendSpectrum(Spectrum spectrum, BlobTypes type, bool ofSameType)
        {
            if (_blobContainer.BlobCount <= 0)
                ofSameType = false; // first blob is always of the most generic type

            _blobContainer.Append(CreateBlob(new MetaDataSpectrum(spectrum), type, ofSameType));
        }


        /// <summary>
        /// Appends (all) blob to the spectrum container.
        /// </summary>
        /// <param name="blobs">the blobs to append</param>
        public void AppendBlobs(IEnumerable<IBlob> blobs)
        {
            _blobContainer.Append(blobs);
        }

        /// <summary>
        /// Creates a blob of the provided type from the meta data spectrum.
        ///
        /// All generic blob creation code should be outsourced here.
        /// </summary>
        /// <param name="metaSpectrum"></param>
        /// <param name="type"></param>
        /// <param name="ofSameType"></param>
        /// <returns></returns>
        public static IBlob CreateBlob(MetaDataSpectrum metaSpectrum, BlobTypes type, bool ofSameType)
        {
            var spectrum = metaSpectrum.Spectrum;
            var dim = spectrum.Data.GetLength(0);
            // The downcast format can only hold one spectral row.
            if (ofSameType && dim > 1)
                throw new InvalidOperationException("Only single spectra supported for same type");

            switch (type)
            {
                case BlobTypes.SpectrumXmlFile:
                    {
                        var data = new SpectrumDataModel(spectrum).ToXmlStream();
                        return new GenericBlob(type.ToString(), spectrum.TimeStamp.ToFormatString(TimeFormat.IsoUtcFilename), data);
                    }

                case BlobTypes.SpectrumAspectFile:
                    {
                        var sst = ofSameType ? AspectSubFormat.Downcast : AspectSubFormat.Standard;
                        // The header of both blob kinds is the spectrum time stamp, not a file
                        // name.
                        var data = metaSpectrum.SaveAsAspectStream(sst);

                        return new GenericBlob(type.ToString(), spectrum.TimeStamp.ToFormatString(TimeFormat.IsoUtcFilename), data);
                    }
                default:
                    throw new InvalidOperationException(string.Format("Unsupported file type \"{0}\" cannot be added", type));
            }
        }


        /// <summary>
        /// Appends a unknown file by attaching it to the blob container.
        /// </summary>
        /// <param name="path"></param>
        public void AppendSpectrum(string path)
        {
            // The file extension decides the blob type. Only .dat and .xml are accepted, compared
            // without regard to case.
            if (!CalrefenFile.Exists(path))
                throw new FileNotFoundException(path);

            var extension = System.IO.Path.GetExtension(path);

            BlobTypes type;
            if (String.Compare(extension, ".dat", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                type = BlobTypes.SpectrumAspectFile;
            }
            else if (String.Compare(extension, ".xml", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                type = BlobTypes.SpectrumXmlFile;
            }
            else
            {
                throw new InvalidOperationException("Unsupported file extension \"" + extension +
                                                    "\" of provided input file \"" + path +
                                                   "\" cannot be added to \"" + Path + "\"");
            }
            // The opened file stream becomes owned by the blob and is disposed along with it.
            _blobContainer.Append(new GenericBlob(type.ToString(), System.IO.Path.GetFileName(path), CalrefenFile.OpenRead(path)));
        }

        /// <summary>
        /// Read all aspect blobs without parsing the aspect information.
        /// </summary>
        /// <returns>a list of aspect blobs</returns>
        public IList<IBlob> ParseAllSpectra()
        {
            List<IBlob> blobs = new List<IBlob>();
            foreach (var blob in _blobContainer.GetBlobs(true))
            {
                if (!Enum.TryParse(blob.Type, out BlobTypes type))
                    continue;
                if (type != BlobTypes.SpectrumAspectFile)
                    continue;

                blobs.Add(blob);
            }

            return blobs;
        }

        /// <summary>
        /// Read all aspect blobs and constructs a list of spectra
        /// </summary>
        /// <returns></returns>
        private IEnumerable<Spectrum> ReadAllSpectra()
        {
            // Each blob is disposed once its spectrum has been loaded. Because this is an
            // iterator, every enumeration of Spectra reads the file again.
            foreach (var blob in _blobContainer.GetBlobs(false))
            {
                using (blob)
                {
                    if (!Enum.TryParse(blob.Type, out BlobTypes type))
                        continue;

                    if (type != BlobTypes.SpectrumAspectFile)
                        continue;

                    yield return blob.GetData().LoadFromAspectStream(out var _);
                }
            }
        }

        /// <summary>
        /// Reads all unknown blobs. A list of embedded files is returned.
        /// </summary>
        /// <returns></returns>
        private IEnumerable<EmbeddedFile> ReadAllUnknownFiles()
        {
            foreach (var blob in _blobContainer.GetBlobs(true))
            {
                if (!Enum.TryParse(blob.Type, out BlobTypes type))
                    continue;

                if (type != BlobTypes.UnknownFile)
                    continue;

                yield return new EmbeddedFile(blob);
            }
        }

        /// <summary>
        /// Converts a standard aspect file to a serial aspect file.
        /// </summary>
        /// <param name="filenameStandard"></param>
        /// <param name="filenameSerial"></param>
        /// <returns>standard catch value from sprectraProvider+spectr category or 0=ok</returns>
        public static int ConvertStandardToSerialAspectFile(string filenameStandard, string filenameSerial)
        {
            try
            {
                AspectMetaData am = new AspectMetaData();
                var parserToRead = new AspectParser(filenameStandard, am);
                parserToRead.Parse();
                // Each cycle after the first is converted in the downcast form. The container
                // forces the full form for the first blob only if the file starts out empty.
                parserToRead.AspectRead(true, out var w, true, out var td, true, out var cycle);

                // Any existing target is removed first, so the result holds only the converted
                // spectra.
                if (CalrefenFile.Exists(filenameSerial))
                    CalrefenFile.Delete(filenameSerial);
                SpectrumContainer bc = new SpectrumContainer(filenameSerial);

                for (int i = 0; i < td.GetLength(0); ++i)
                {
                    var meta = new MetaDataSpectrum(new Spectrum(td[i], w), am, cycle[i], i != 0);
                    bc.AppendSpectrum(meta, BlobTypes.SpectrumAspectFile, true);
                }
            }
            catch (FileNotFoundException)
            {
                return (int)ErrorCodes.File;
            }
            catch (Exception)
            {
                return (int)ErrorCodes.Spectra;
            }

            return 0;
        }

        /// <summary>
        /// Converts a serial aspect file to a standard aspect file 
        /// </summary>
        /// <param name="filenameSerial"></param>
        /// <param name="filenameStandard"></param>
        /// <returns>standard catch value from sprectraProvider+spectr categor or 0=ok</returns>
        public static int ConvertSerialToStandardAspectFile(string filenameSerial, string filenameStandard)
        {
            try
            {
                AspectMetaData meta = null;
                Spectrum first = null;
                AspectMetaData metaFirst = null;
                List<double[]> measures = new List<double[]>();
                List<double> cycles = new List<double>();
                DateTime initialTime = DateTime.MinValue;
                SpectrumContainer serial = new SpectrumContainer(filenameSerial, false);
                foreach (var blob in serial.ParseAllSpectra())
                {
                    // The out meta data is that of the current blob, even though it is named
                    // metaFirst.
                    var next = blob.ToSpectrum(out metaFirst);

                    if (first == null)
                    {
                        // A first blob that does not load as an aspect spectrum returns the
                        // literal code 2.
                        if (next == null)
                            return 2;
                        first = next;
                        meta = metaFirst;
                        initialTime = meta.TimeStamp.ToUniversalTime();

                        // mixed spectra (cps/counts)
                        if (first.Data.GetLength(0) > 1)
                            return (int)ErrorCodes.Mixed;

                        measures.Add(first.Data[0]);
                        double cycle = metaFirst.ZData?.Length == 1 ? metaFirst.ZData[0] : 0;
                        cycles.Add( cycle );
                    }
                    else
                    {
                        // Conversion stops at the first blob that does not match, and the blobs
                        // read so far are still written.
                        if (!IsSupported(next, metaFirst, first, meta))
                            break;

                        // fix for saving without cycle time. calc from time stamp.
                        if (cycles != null)
                        {
                            // When no nonzero cycle value is stored, the elapsed seconds since the
                            // first time stamp are used. Example: a time stamp 1500 ms after the
                            // start gives 1.5.
                            double cycle = (metaFirst.TimeStamp.ToUniversalTime() - initialTime).TotalMilliseconds;
                            cycle /= 1000;
                            double remebered = metaFirst.ZData?.Length == 1 && metaFirst.ZData[0] != 0 ? metaFirst.ZData[0] : cycle;
                            // If the cycle values ever decrease, they are dropped entirely and no
                            // z values are written.
                            if (remebered < cycles.Last()) // should be increasing
                                cycles = null;
                            else
                                cycles.Add(remebered);
                        }
                        measures.Add(next.Data[0]);

                        // copy Flag values from subsequent spectra
                        if (next.ExtendedInfo.IsUnsafe)
                            next.ExtendedInfo.CopyUnsafeFlags(first.ExtendedInfo);
                        if (next.ExtendedInfo.IsInvalid)
                            next.ExtendedInfo.CopyInvalidFlags(first.ExtendedInfo);
                    }
                }

                // Build valid info flags from all spectra
                meta.ValidityInfoShort = SpectralMetaDataBase.BuildValidityInfoShort(first.ExtendedInfo.IsInvalid, first.ExtendedInfo.IsUnsafe);
                meta.ValidityInfoLong = first.ExtendedInfo.BuildValidityInfoLong();

                var parserToWrite = new AspectParser(filenameStandard, meta);
                parserToWrite.ExportTimeFormat = AspectExportTimeFormat.WithMilliSeconds;
                // The z unit is set only when more than one cycle value exists.
                if ((cycles?.Count ?? 0) > 1)
                    meta.ZType = "sec";
                parserToWrite.AspectWrite(first.WavelengthArray, measures.ToArray(), cycles?.ToArray(), System.Text.Encoding.UTF8);
            }
            catch (FileNotFoundException)
            {
                return (int)ErrorCodes.File;
            }
            catch (Exception)
            {
                return (int)ErrorCodes.Spectra;
            }

            return 0;
        }

        /// <summary>
        ///  Checks whether raw and count based spectra can be converted. Only if subFormat is
        ///  appendedDataY additional conditions are to be checked.
        /// </summary>
        /// <param name="sToCheck">Wavelength, Data and ExtendedInfo</param>
        /// <param name="aToCheck">meta data</param>
        /// <param name="sBase">Wavelength, Data and ExtendedInfo of first</param>
        /// <param name="aBase">meta data of first</param>
        /// <returns></returns>
        private static bool IsSupported(Spectrum sToCheck, AspectMetaData aToCheck, Spectrum sBase, AspectMetaData aBase)
        {
            if (sToCheck == null || sBase == null)
                return false;

            if (sToCheck.Data.GetLength(0) > 1)
                return false;

            // Blobs of the appended sub format skip the wavelength, normalization and x type
            // checks.
            if (aToCheck.SubFormat == AspectSubFormat.AppendedDataY)
                return true;

            if (!sToCheck.HasSameWavelengthArray(sBase))
                return false;

            if (aToCheck.Normalization != aBase.Normalization)
                return false;

            if (!String.Equals(aToCheck.XType, aBase.XType, StringComparison.InvariantCultureIgnoreCase))
                return false;

            return true;
        }

        #region Public Properties

        /// <summary>
        /// Lazily evaluated readout all spectra
        /// </summary>
        public IEnumerable<Spectrum> Spectra => ReadAllSpectra();

        /// <summary>
        /// Lazily evaluated readout all file contents
        /// </summary>
        public IEnumerable<EmbeddedFile> Files => ReadAllUnknownFiles();

        /// <summary>
        /// Full path to the blob container on disk
        /// </summary>
        public string Path => _blobContainer.Path;

        /// <summary>
        /// the file/format/container version loaded
        /// </summary>
        public int FileFormatVersion => _blobContainer.Version;

        #endregion
    }

    /// <summary>
    /// helpful extension to work with spectrum container data
    /// </summary>
    public static class SpectrumContainerExtension
    {
        /// <summary>
        /// Returns a spectrum object from a blob.
        /// </summary>
        /// <returns>The spectrum or null (of unknown type)</returns>
        public static Spectrum ToSpectrum(this IBlob blob, out AspectMetaData spectralMetaDataBase)
        {
            spectralMetaDataBase = null;
            // The blob is disposed in every case, even when null is returned for a non-aspect
            // type.
            using (blob)
            {
                if (!Enum.TryParse(blob.Type, out SpectrumContainer.BlobTypes type))
                    return null;

                if (type != SpectrumContainer.BlobTypes.SpectrumAspectFile)
                    return null;

                return blob.GetData().LoadFromAspectStream(out spectralMetaDataBase);
            }
        }
    }
}
