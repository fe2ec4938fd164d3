using CALREFEN.IO.Blob;

namespace CALREFEN.IO.Aspect
{
    /// <summary>
    /// Represents a file inside a container. As several container types are to
    /// be supported and FileBlob already provide read/write facilities as static
    /// methods this class provides a seal against underlying types/changes.
    /// </summary>
    public class EmbeddedFile
    {
        readonly IBlob _blob;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="blob"></param>
        public EmbeddedFile(IBlob blob)
        {
            // The header of an embedded file blob is taken as its file name.
            _blob = blob;
            Filename = blob.Header;
        }

        public string Filename { get; }

        /// <summary>
        /// Save the file to the desired location.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="overrideExisting"></param>
        /// <param name="createDirectories"></param>
        public void Save(string path, bool overrideExisting = true, bool createDirectories = true)
            => FileBlob.WriteToFile(_blob, path, overrideExisting, createDirectories);
    }
}
