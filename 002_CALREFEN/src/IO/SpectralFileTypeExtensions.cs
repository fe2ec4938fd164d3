/*
 * Translates between SpectralFileType values, file extensions and the persistence objects that
 * read and write each format. GetFileExtension and ToSpectralFileType are near inverses, but both
 * .txt and .csv map to CSV, so a .txt name comes back as ".csv". GetFilePersistence supplies the
 * reader or writer that SpectralFilePersistenceService uses inside a using block.
 */
using System;
using System.IO;
using CALREFEN.IO.Aspect;
using CALREFEN.IO.Csv;
using CALREFEN.IO.Grams;

namespace CALREFEN.IO
{
    public static class SpectralFileTypeExtensions
    {
        /// <summary>
        /// Gets the file extension.
        /// </summary>
        /// <param name="spectralFileType">Type of the spectral file.</param>
        public static string GetFileExtension(this SpectralFileType spectralFileType)
        {
            // SerialAspect uses the BLOB extension ".sdat"; any value without a case here throws
            // ArgumentException.
            switch (spectralFileType)
            {
                case SpectralFileType.Aspect:
                    return SpectralFileExtensions.ASPECT;
                case SpectralFileType.CSV:
                    return SpectralFileExtensions.CSV;
                case SpectralFileType.GAML:
                    return SpectralFileExtensions.GAML;
                case SpectralFileType.GRAMS:
                    return SpectralFileExtensions.GRAMS;
                case SpectralFileType.SerialAspect:
                    return SpectralFileExtensions.BLOB;
                default:
                    throw new ArgumentException("Unknown spectral file type.");
            }
        }

        /// <summary>
        /// Gets the file persistor.
        /// </summary>
        /// <param name="spectralFileType">Type of the spectral file.</param>
        public static ISpectralFilePersistence GetFilePersistence(this SpectralFileType spectralFileType)
        {
            // Each call creates a new persistence object, which the caller is responsible for
            // disposing; values without a case throw ArgumentException.
            switch (spectralFileType)
            {
                case SpectralFileType.Aspect:
                    return new AspectFilePersistence();
                case SpectralFileType.CSV:
                    return new CsvSpectralFilePersistence();
                case SpectralFileType.GRAMS:
                    return new GramsFilePersistor();
                case SpectralFileType.SerialAspect:
                    return new SerialAspectFilePersistence();
                default:
                    throw new ArgumentException("Unknown spectral file type.");
            }
        }

        /// <summary>
        /// Gets the SpectralFileType by file name.
        /// </summary>
        /// <param name="path">The path.</param>
        public static SpectralFileType ToSpectralFileType(this string path)
        {
            // Path.GetExtension returns the extension including its dot, or an empty string. A
            // null path therefore becomes an empty extension and ends in the
            // NotSupportedException. Only the last extension counts, so "scan.dat.csv" is CSV.
            var fileExtension = Path.GetExtension(path ?? string.Empty);

            // Comparisons ignore case, so "SCAN.SPC" maps to GRAMS and "a.Dat" maps to Aspect.
            if (string.Compare(fileExtension, SpectralFileExtensions.ASPECT, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return SpectralFileType.Aspect;
            }
            if (string.Compare(fileExtension, SpectralFileExtensions.CSV, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return SpectralFileType.CSV;
            }
            if (string.Compare(fileExtension, SpectralFileExtensions.GRAMS, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return SpectralFileType.GRAMS;
            }
            if (string.Compare(fileExtension, SpectralFileExtensions.BLOB, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return SpectralFileType.SerialAspect;
            }
            //text files are treated as csv file format
            if (string.Compare(fileExtension, ".txt", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return SpectralFileType.CSV;
            }

            if (string.Compare(fileExtension, SpectralFileExtensions.GAML, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return SpectralFileType.GAML;
            }

            // Any other extension, such as ".xml", or a name without an extension reaches this
            // line; the message quotes the given path.
            throw new NotSupportedException("unknown spectra file type in '" + path + "'");
        }
    }
}
