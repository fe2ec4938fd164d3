namespace CALREFEN.IO
{
    /// <summary>
    /// File extensions for each file type.
    /// </summary>
    public class SpectralFileExtensions
    {
        /// <summary>
        /// File extension for aspect spectral files.
        /// </summary>
        public const string ASPECT = ".dat";

        /// <summary>
        /// File extension for csv spectral files.
        /// </summary>
        public const string CSV = ".csv";

        /// <summary>
        /// File extension for gaml spectral files.
        /// </summary>
        public const string GAML = ".gaml";

        /// <summary>
        /// File extension for grams spectral files.
        /// </summary>
        public const string GRAMS = ".spc";

        /// <summary>
        /// File extension for xml spectral files.
        /// </summary>
        public const string XML = ".xml";

        /// <summary>
        /// File extension for blob spectral files.
        /// </summary>
        public const string BLOB = ".sdat";
    }
}
