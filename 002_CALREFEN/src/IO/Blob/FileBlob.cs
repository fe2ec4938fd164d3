/*
 * Exposes an existing file on disk as an IBlob and writes any IBlob out to a file. The constructor
 * checks that the file exists and sets Header to the file name, or to the full path when asked.
 * GetData opens the file once and rewinds it on later calls. WriteToFile uses the blob's Header as
 * the target path unless a path is given. The stream is released by Dispose or by the finalizer.
 */
using System;
using System.Diagnostics;
using System.IO;
using CALREFEN.Common.IO;

namespace CALREFEN.IO.Blob
{
    public class FileBlob : IBlob, IDisposable
    {
        #region Fields

        private System.IO.FileStream _stream;

        private readonly string _path;

        #endregion Fields

        #region Constructors

        public FileBlob(string path, bool preserverPathInformation = false)
        {
            if (!CalrefenFile.Exists(path))
            {
                throw new FileNotFoundException($"Find \"{path}\" does not exist!");
            }

            this._path = path;
            // WriteToFile uses Header as its default path, so keeping only the file name writes
            // relative to the current directory.
            this.Header = preserverPathInformation ? path : System.IO.Path.GetFileName(path);
        }


        #endregion Constructors

        #region Destructors

        ~FileBlob()
        {
            ReleaseUnmanagedResources();
        }

        #endregion Destructors

        #region Properties

        /// <summary>
        /// Uses the runtime type, so subclasses report their own full name.
        /// </summary>
        public string Type => GetType().FullName;

        public string Header { get; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Callers share one FileStream, so each call rewinds to 0 any stream handed out earlier.
        /// </summary>
        public Stream GetData()
        {
            if (this._stream == null)
            {
                this._stream = CalrefenFile.OpenRead(this._path);
            }
            else
            {
                this._stream.Seek(0, SeekOrigin.Begin);
            }

            return this._stream;
        }

        public static string WriteToFile(IBlob blob)
        {
            return WriteToFile(blob, null, true);
        }

        public static string WriteToFile(IBlob blob, bool overrideExisting = true, bool createDirectories = true)
        {
            return WriteToFile(blob, null, overrideExisting, createDirectories);
        }

        /// <summary>
        /// FileMode.Create truncates an existing file, while CreateNew throws IOException if the
        /// file already exists.
        /// </summary>
        public static string WriteToFile(IBlob blob, string filePath = null, bool overrideExisting = true, bool createDirectories = true)
        {
            var stopWatch = Stopwatch.StartNew();
            // A blank filePath falls back to blob.Header, for example a FileBlob's file name.
            string path = string.IsNullOrWhiteSpace(filePath) ? blob.Header : filePath;
            string dir = System.IO.Path.GetDirectoryName(path);
            if (dir != null && createDirectories && !System.IO.Directory.Exists(dir))
            {
                System.IO.Directory.CreateDirectory(dir);
            }

            var fileMode = overrideExisting ? FileMode.Create : FileMode.CreateNew;
            using (var fileStream = CalrefenFile.Open(path, fileMode,
                                              FileAccess.Write, FileShare.None))
            {
                // Copies from the blob stream's current position to its end.
                blob.GetData().CopyTo(fileStream);
            }

            return path;
        }

        public void Dispose()
        {
            ReleaseUnmanagedResources();
            GC.SuppressFinalize(this);
        }


        private void ReleaseUnmanagedResources()
        {
            this._stream?.Close();
        }

        #endregion Methods
    }
}
