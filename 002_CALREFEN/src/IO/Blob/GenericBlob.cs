using System;
using System.IO;

namespace CALREFEN.IO.Blob
{
    /// <summary>
    /// A simple memory backed generic blob
    /// </summary>
    public class GenericBlob : IBlob
    {
        /// <summary>
        /// The blob type, as passed into the constructor
        /// </summary>
        public string Type { get; }

        /// <summary>
        /// The blob header as passed into the constructor
        /// </summary>
        public string Header { get; }

        // Underlying stream used to hold the blob data
        private Stream _data;

        /// <summary>
        /// Retrieve the underlying blob data. If no data has been set, null is returned.
        /// </summary>
        /// <returns></returns>
        public Stream GetData()
        {
            // The lock only guards swapping the reference. Callers share the returned stream and
            // its position with every other reader.
            lock (_dataLock)
            {
                return _data;
            } 
        }

        // synchronization for data
        private readonly object _dataLock = new object();

        /// <summary>
        /// Create a new GenericBlob
        /// </summary>
        /// <param name="type">Blob type</param>
        /// <param name="header">Blob header</param>
        /// <param name="data">Blob data as stream. Without any preprocessing the application</param>
        public GenericBlob(string type, string header, Stream data)
        {
            Type = type;
            Header = header;
            // The lock orders this write against later GetData and Dispose calls from other
            // threads.
            lock (_dataLock)
            {
                _data = data;
            }
        }

        /// <summary>
        /// Disposing the stream and clearing the field under the lock means GetData returns null
        /// afterwards instead of a disposed stream. Disposing twice is harmless because of the null
        /// check.
        /// </summary>
        public void Dispose()
        {
            lock (_dataLock)
            {
                _data?.Dispose();
                _data = null;
            }
        }
    }
}
