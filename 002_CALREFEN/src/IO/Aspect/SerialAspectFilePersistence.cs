using CALREFEN.Common.Data;
using CALREFEN.Common.IO;
using CALREFEN.Common.Utility;
using CALREFEN.IO.Blob;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CALREFEN.IO.Aspect
{
    /// <summary>
    /// Implementation of the ISpectraFile interface for the blob container format.
    /// This file format supports multiple spectra per single file.
    /// </summary>
    public class SerialAspectFilePersistence : ISpectralFilePersistence, IAppendSupport
    {
        #region public members

        /// <summary>
        /// All spectra of the blob container
        /// </summary>
        public IEnumerable<Spectrum> Spectra => _spectra;

        /// <summary>
        /// All spectra and meta data of the blob container
        /// </summary>
        public MetaDataSpectrumCollection MetaSpectra { get; private set; }

        #endregion

        #region private members

        private List<Spectrum> _spectra;

        #endregion

        #region ISpectralFile

        /// <inheritdoc />
        public SpectralFileType FileType => SpectralFileType.SerialAspect;

        /// <summary>
        /// Ignores the content of a spectrum and uses it's meta data for file writing.
        /// </summary>
        /// <remarks>
        /// Express mode anyone? :-)
        /// </remarks>
        public bool UseMetaDataForWriting { get; set; }

        /// <inheritdoc />
        public string Filename { get; set; }

        /// <inheritdoc />
        public void Dispose()
        {
        }

        /// <inheritdoc />
        public void Read()
        {
            if (string.IsNullOrEmpty(Filename))
                throw new ArgumentException("Unable to read Blob file. No filename set yet.");
            if (!CalrefenFile.Exists(Filename))
                throw new FileNotFoundException($"{Filename} does not exist.");

            var bc = new SpectrumContainer(Filename, false);
            _spectra = bc.Spectra.ToList();
            if (_spectra.Count == 0)
                throw new FormatException($"{Filename} does not contain any spectra");

            MetaSpectra = new MetaDataSpectrumCollection(_spectra.Count);

            Spectrum refSpectrum = null;
            // A spectrum without its own wavelengths borrows them from the last one that had them,
            // provided the dimensions match. The first spectrum must carry wavelengths.
            for (var i = 0; i < _spectra.Count; ++i)
            {
                var s = _spectra[i];
                if (s.HasValidWavelengthArray())
                    refSpectrum = s;
                else if (refSpectrum != null)
                {
                    if (!s.HasSameDimensions(refSpectrum))
                        throw new FormatException($"{Filename} does not contain wavelengths for all spectra");
                    s.WavelengthArray = refSpectrum.WavelengthArray;
                }
                else
                    throw new FormatException($"{Filename} does not contain wavelengths for all spectra");

                // The index is passed as the cycle value, so blobs read this way get the cycles 0,
                // 1, 2, and so on.
                MetaSpectra.Add(new MetaDataSpectrum(s,
                    AspectMetaData.FromSpectrum(s, AspectSubFormat.Standard), (double)i));
            }
        }

        /// <inheritdoc />
        public void Write(MetaDataSpectrum spectrum, bool overwrite = false)
        {
            Write(new MetaDataSpectrumCollection { spectrum }, overwrite);
        }

        /// <inheritdoc />
        public void Write(MetaDataSpectrumCollection spectra, bool overwrite = false)
        {
            // A null or empty collection writes nothing, and no existing file is deleted.
            if ((spectra?.Count ?? 0) <= 0)
                return;

            // Without overwrite, the spectra are appended to an existing container.
            if (overwrite && File.Exists(Filename))
                File.Delete(Filename);

            // create direct
            var bc = new SpectrumContainer(Filename, true);

            foreach (var s in spectra)
            {
                // Each spectrum is appended with ofSameType false, so every blob is written in the
                // full standard sub format.
                if (UseMetaDataForWriting)
                    bc.AppendSpectrum(s, SpectrumContainer.BlobTypes.SpectrumAspectFile, false);
                else
                    bc.AppendSpectrum(s.Spectrum, SpectrumContainer.BlobTypes.SpectrumAspectFile, false);
            }
        }

        /// <summary>
        /// Writing is based on AspectParser.AspectWrite, but writing in one
        /// access significantly increases the write speed. The API cannot be
        /// designed as FP as the data are copied multiple times internally.
        /// </summary>
        /// <param name="spectra">list of spectra with type and meta data info</param>
        /// <param name="ofSameType">spectra of the same sub format can be written
        ///     fast directly as they do not require an internal format conversion.</param>
        public void WriteAtOnce(MetaDataSpectrumCollection spectra, bool ofSameType = false)
        {
            if ((spectra?.Count ?? 0) <= 0)
                return;

            // This always replaces an existing file, even when it is read-only.
            if (File.Exists(Filename))
            {
                // file cannot be deleted if readonly flag was set
                var attributes = File.GetAttributes(Filename);
                File.SetAttributes(Filename, attributes & ~FileAttributes.ReadOnly);
                File.Delete(Filename);
            }

            var bc = new SpectrumContainer(Filename, true);
            var blobs = new List<IBlob>();
            // Only the first blob keeps the full format. Later blobs are downcast only when
            // ofSameType is set.
            for (var i = 0; i < spectra.Count; i++)
                blobs.Add(SpectrumContainer.CreateBlob(spectra[i], SpectrumContainer.BlobTypes.SpectrumAspectFile,
                    ofSameType && 0 < i));
            bc.AppendBlobs(blobs);
        }

        #endregion

        #region IAppendSupport

        /// <summary>
        /// Append the provided spectrum as aspect blob in the current container.
        /// </summary>
        /// <param name="meta">meta data of the spectrum</param>
        /// <param name="ofSameType">All spectra to append will use the the same spectral type wrt to
        /// interpolation. Most efficient when true. The first spectrum/blob is always written
        /// using the full information without downcast.</param>
        public void Append(MetaDataSpectrum meta, bool ofSameType)
        {
            // A new container object is opened on every call. AppendSpectrum forces the full
            // format while the container is still empty.
            var bc = new SpectrumContainer(Filename, true);
            if (UseMetaDataForWriting)
                bc.AppendSpectrum(meta, SpectrumContainer.BlobTypes.SpectrumAspectFile, ofSameType);
            else
                bc.AppendSpectrum(meta.Spectrum, SpectrumContainer.BlobTypes.SpectrumAspectFile, ofSameType);
        }

        #endregion


    }
}
