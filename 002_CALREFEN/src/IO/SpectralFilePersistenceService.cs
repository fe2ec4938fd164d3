using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.Data;
using CALREFEN.IO.Aspect;

namespace CALREFEN.IO
{
    /// <summary>
    /// Capsules SpectralFilePersistence.
    /// </summary>
    public class SpectralFilePersistenceService
    {
        /// <summary>
        /// Reads the Spectra in the specified file.
        /// </summary>
        /// <param name="fileType"></param>
        /// <param name="filename"></param>
        public static List<Spectrum> Read(SpectralFileType fileType, String filename)
        {
            using (var fp = fileType.GetFilePersistence())
            {
                fp.Filename = filename;
                fp.Read();

                // A persistence that returns no spectra yields an empty list instead of null.
                var spectra = fp.Spectra?.ToList();

                if (spectra == null)
                    spectra = new List<Spectrum>();

                foreach (var spec in spectra)
                {
                    // Every spectrum read is validated before it is returned, and the persistence
                    // is disposed only after that, even if a validation throws.
                    spec.Validate();
                }

                return spectra;
            }
        }

        /// <summary>
        /// Writes the specified Spectrum.
        /// </summary>
        /// <param name="fileType"></param>
        /// <param name="filename"></param>
        /// <param name="spectrum"></param>
        /// <param name="overwrite"></param>
        public static void Write(SpectralFileType fileType, String filename, MetaDataSpectrum spectrum, bool overwrite)
        {
            // A single spectrum is wrapped in a collection so that writing always goes through the
            // same path as for several spectra.
            Write(fileType, filename, new MetaDataSpectrumCollection{spectrum}, overwrite);
        }

        /// <summary>
        /// Writes the specified Spectra.
        /// </summary>
        /// <param name="fileType"></param>
        /// <param name="filename"></param>
        /// <param name="spectra"></param>
        /// <param name="overwrite"></param>
        public static void Write(SpectralFileType fileType, String filename, MetaDataSpectrumCollection spectra, bool overwrite)
        {
            using (var fp = fileType.GetFilePersistence())
            {
                fp.Filename = filename;
                fp.Write(spectra, overwrite);
            }
        }
    }
}
