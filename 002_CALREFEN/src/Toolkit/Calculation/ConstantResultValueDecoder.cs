/*
 * Turns a constant result description back into a value. Only spectrum results are supported, and
 * their data must be a named byte blob holding a spectral file. GetSpectrum writes the bytes to a
 * temp file, reads it with the file type derived from the blob's name, and deletes the temp file
 * afterwards.
 */
using System.Linq;
using CALREFEN.Common.Data;
using CALREFEN.IO;
using CALREFEN.Math.Calculation;

namespace CALREFEN.Toolkit.Calculation
{
    public static class ConstantResultValueDecoder
    {
        public static object GetValue(ConstantResultDescription description)
        {
            switch (description.ResultType)
            {
                case ResultType.Spectrum:
                    // Data that is not NamedByteData, including null, falls through to the
                    // exception below.
                    if ((description.Data as NamedByteData) is NamedByteData ndb)
                    {
                        return GetSpectrum(ndb);
                    }

                    throw new CalculationException("Cannot decode spectrum data");

                default:
                    throw new CalculationException("Unsupported result type {0}", description.ResultType);
            }
        }

        /// <summary>
        /// Any exception from GetValue, including unsupported result types and file read errors,
        /// becomes a false return with a null value.
        /// </summary>
        public static bool TryGetValue(ConstantResultDescription description, out object value)
        {
            try
            {
                value = GetValue(description);
                return true;
            }
            catch
            {
                value = null;
                return false;
            }
        }

        public static Spectrum GetSpectrum(NamedByteData data)
        {
            var spectralFilePersistenceService = new SpectralFilePersistenceService();
            var fileType = spectralFilePersistenceService.TranslateType(data.Name);
            var filePath = data.SaveToTempDir();
            try
            {
                var spectruns = new SpectrumCollection(spectralFilePersistenceService.Read(fileType, filePath).Select(x => x.Spectrum));
                // A file holding several spectra is rejected rather than one being picked.
                if(spectruns.Count > 1)
                    throw new CalculationException("The file contains more than one spectrum (file = '{0}').", data.Name);

                return spectruns.First();
            }
            finally
            {
                // The temp file is deleted whether reading succeeded or threw.
                NamedByteData.DeleteTemp(filePath);
            }
        }
    }
}
