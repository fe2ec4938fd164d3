using System;
using System.IO;

namespace CALREFEN.IO.Blob
{
    /// <summary>
    /// Disposable, so whoever holds a blob must dispose it. Type says how to parse the stream that
    /// GetData returns.
    /// </summary>
    public interface IBlob : IDisposable
    {
        /// <summary>
        ///     Gets the type of this BLOB.
        /// </summary>
        string Type { get; }

        /// <summary>
        ///     Gets a description header of the data. This is a short text describing the content of the data.
        /// </summary>
        string Header { get; }

        /// <summary>
        ///     Gets data as a stream. Use type of this blob to parse.
        /// </summary>
        /// <returns>A stream of the data.</returns>
        Stream GetData();
    }
}
