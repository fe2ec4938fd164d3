using CALREFEN.Driver.Spectrometer;

namespace CALREFEN.IO
{
    /// <summary>
    /// Persistence service to deal with spectra files
    ///
    /// INFO: Write methods are not threadsafe. Read method is threadsafe.
    /// </summary>
    public interface ISpectralFilePersistenceService
    {
        /// <summary>
        /// Reads a spectra from file.
        /// </summary>
        /// <param name="fileType">The type of the file.</param>
        /// <param name="filename">Name of the source file.</param>
        /// <returns></returns>
        MetaDataSpectrumCollection Read(SpectralFileType fileType, string filename);

        /// <summary>
        /// Writes the spec to a file.
        /// </summary>
        /// <param name="fileType">Type of the file.</param>
        /// <param name="filename">Target filename.</param>
        /// <param name="spectrum">The spectrum.</param>
        void Write(SpectralFileType fileType, string filename, MetaDataSpectrum spectrum);

        /// <summary>
        /// Translates a file extensions to type.
        /// </summary>
        /// <param name="path">Path to translate</param>
        /// <returns>SpectraFileType if known.</returns>
        SpectralFileType TranslateType(string path);

        /// <summary>
        /// Writes the spec to a file.
        /// </summary>
        /// <param name="fileType">Type of the file.</param>
        /// <param name="filename">Target filename.</param>
        /// <param name="overwrite"></param>
        /// <param name="spectrum">The spectrum.</param>
        void Write(SpectralFileType fileType, string filename, MetaDataSpectrum spectrum, bool overwrite);

        /// <summary>
        /// Writes the spec to a file.
        /// </summary>
        /// <param name="fileType">Type of the file.</param>
        /// <param name="filename">Target filename.</param>
        /// <param name="spectra">The spectrum.</param>
        /// <param name="overwrite"></param>
        void Write(SpectralFileType fileType, string filename, MetaDataSpectrumCollection spectra, bool overwrite);
    }
}
