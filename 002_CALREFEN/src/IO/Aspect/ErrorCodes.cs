namespace CALREFEN.IO.Aspect
{
    /// <summary>
    /// Non-zero results of the spectrum container's file operations; 0 means success.
    /// </summary>
    public enum ErrorCodes
    {
        /// <summary>
        /// The file was not found.
        /// </summary>
        File = 1,

        /// <summary>
        /// The spectra could not be read or written.
        /// </summary>
        Spectra = 2,

        /// <summary>
        /// The spectra are of mixed kinds that cannot be stored together.
        /// </summary>
        Mixed = 3,
    }
}
