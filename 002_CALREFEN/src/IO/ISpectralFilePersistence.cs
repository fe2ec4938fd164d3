/*
 * Declares how one spectral file is persisted: it reports its format, holds a file name, reads
 * spectra, and writes one metadata spectrum or a collection, without overwriting unless asked.
 */
using System;
using System.Collections.Generic;
using CALREFEN.Common.Data;

namespace CALREFEN.IO
{
    public interface ISpectralFilePersistence : IDisposable
    {
        SpectralFileType FileType { get; }

        IEnumerable<Spectrum> Spectra { get; }

        MetaDataSpectrumCollection MetaSpectra { get; }

        string Filename { get; set; }

        void Read();

        void Write(MetaDataSpectrum spectrum, bool overwrite = false);
        void Write(MetaDataSpectrumCollection spectra, bool overwrite = false);
    }
}
