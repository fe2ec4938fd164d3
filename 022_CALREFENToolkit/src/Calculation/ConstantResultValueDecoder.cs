using System.Linq;
using CALREFEN.Common.Data;
using CALREFEN.IO;
using CALREFEN.Math.Calculation;

namespace CALREFEN.Toolkit.Calculation
{
    /// <summary>
    /// A static class that can be used to decode a constant value from a result description (e.g. read a spectrum from a HZR file).
    /// </summary>
    public static class ConstantResultValueDecoder
    {
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="description">The description.</param>
        /// <returns></returns>
        /// <exception cref="CalculationException">
        /// Cannot decode spectrum data
        /// or
        /// Unsupported result type {0}
        /// </exception>
        public static object GetValue(ConstantResultDescription description)
        {
            // Only spectrum constants carried as NamedByteData can be decoded. Anything else
            // throws, and Init reports that as a warning.
            if (description.ResultType==ResultType.Spectrum)
            {
                if (description.Data is NamedByteData d)
                {
                    return GetSpectrum(d);
                }

                throw new CalculationException("Cannot decode spectrum data");
            }

            throw new CalculationException("Unsupported result type {0}",description.ResultType);
        }

        /// <summary>
        /// Tries to decode the constant value from the result description.
        /// </summary>
        /// <param name="description">The description.</param>
        /// <param name="value">The value.</param>
        /// <returns><c>true</c> if the value could be decoded</returns>
        public static bool TryGetValue(ConstantResultDescription description, out object value)
        {
            // Any exception, not only CalculationException, becomes false.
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

        /// <summary>
        /// Gets a spectrum from a named byte data object. It is assumed, that there is only one spectrum in the data file.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        /// <exception cref="CalculationException"></exception>
        public static Spectrum GetSpectrum(NamedByteData data)
        {
            // The file type is taken from the data name, and the bytes are written to a temporary
            // directory for the reader.
            var fileTyp = data.Name.ToSpectralFileType();
            var dir = data.SaveToTempDir();
            try
            {
                var spectra = SpectralFilePersistenceService.Read(fileTyp, dir);
                // Exactly one spectrum is expected. More than one throws here, and an empty result
                // makes First throw.
                if (spectra.Count > 1)
                {
                    throw new CalculationException("The file contains more than one spectrum (file = '{0}').", data.Name);
                }
                return spectra.First();
            }
            finally
            {
                // The temporary directory is deleted whether reading succeeds or fails.
                NamedByteData.DeleteTemp(dir);
            }
        }
    }
}
