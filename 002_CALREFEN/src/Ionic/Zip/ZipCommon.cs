using System;
using System.IO;

namespace Ionic.Zip
{
    /// <summary>
    /// Describes the Compression method to use for a given entry in a zip archive.
    /// </summary>
    public enum CompressionMethod
    {
        /// <summary>
        /// No compression.  Stored.
        /// </summary>
        None= 0,
        /// <summary>
        /// DEFLATE compression.
        /// </summary>
        Deflate= 0x08,
    }


    /// <summary>
    /// Options for using Zip64 extensions when saving zip archives.
    /// </summary>
    public enum Zip64Option
    {
        /// <summary>
        /// Never use Zip64 extensions when writing a zip archive.
        /// </summary>
        Default= 0,

        /// <summary>
        /// Never use Zip64 extensions when writing a zip archive.
        /// </summary>
        Never= 0,

        /// <summary>
        /// Use Zip64 extensions only when they are required.
        /// </summary>
        AsNecessary = 1,

        /// <summary>
        /// Always use Zip64 extensions when writing the archive, even if they
        /// are not required.
        /// </summary>
        Always = 2
    }

    /// <summary>
    /// An enum that provides the various encryption algorithms.
    /// </summary>
    public enum EncryptionAlgorithm
    {
        /// <summary>
        /// No encryption at all.
        /// </summary>
        None= 0,

        /// <summary>
        /// Traditional or Classic pkzip encryption.
        /// </summary>
        PkzipWeak,

        /// <summary>
        /// WinZip AES encryption (128 bit key).
        /// </summary>
        WinZipAes128,

        /// <summary>
        /// WinZip AES encryption (256 bit key).
        /// </summary>
        WinZipAes256,
        /// <summary>
        /// The implicit values run None 0, PkzipWeak 1, WinZipAes128 2, WinZipAes256 3, so 4 stays
        /// distinct from all of them.
        /// </summary>
        Unsupported = 4
    }

    /// <summary>
    /// Describes the action to take when extracting a file from a zip archive.
    /// </summary>
    public enum ExtractExistingFileAction
    {
        /// <summary>
        /// Throw an exception when extracting an entry would overwrite an existing file.
        /// </summary>
        Throw,

        /// <summary>
        /// When extracting a zip entry would overwrite an existing file, just overwrite the
        /// file silently.
        /// </summary>
        OverwriteSilently,

        /// <summary>
        /// Do not overwrite an existing file.
        /// </summary>
        DoNotOverwrite,

        /// <summary>
        /// When extracting a zip entry would overwrite an existing file, invoke the
        /// extract progress event so the application can decide.
        /// </summary>
        InvokeExtractProgressEvent,
    }

    /// <summary>
    /// An enum representing the values on a three-way toggle switch
    /// for the various ZIP64 options.
    /// </summary>
    public enum ZipOption
    {
        /// <summary>
        /// A setting that indicates the library should never use Zip64
        /// extensions.
        /// </summary>
        Default = 0,

        /// <summary>
        /// A setting that indicates the library should never use Zip64
        /// extensions.
        /// </summary>
        Never = 0,

        /// <summary>
        /// A setting indicating Zip64 extension should be used when required.
        /// </summary>
        AsNecessary = 1,

        /// <summary>
        /// A setting indicating Zip64 extensions should always be
        /// used, even when not required.
        /// </summary>
        Always
    }


    /// <summary>
    /// Flags indicating which kinds of timestamps are stored for an entry.
    /// </summary>
    [System.Flags]
    public enum ZipEntryTimestamp
    {
        /// <summary>
        /// Flags combine. For example, DOS | Windows is 3, and None means no timestamp is stored.
        /// </summary>
        None = 0,

        /// <summary>
        /// A DOS timestamp is stored.
        /// </summary>
        DOS = 1,

        /// <summary>
        /// Windows (NTFS) file times are stored.
        /// </summary>
        Windows = 2,

        /// <summary>
        /// Unix-type file times are stored.
        /// </summary>
        Unix = 4,

        /// <summary>
        /// File times in InfoZIP's interpretation of Unix time are stored.
        /// </summary>
        InfoZip1 = 8,
    }

    /// <summary>
    /// An enum indicating the source of the file data for a zip entry.
    /// </summary>
    public enum ZipEntrySource
    {
        /// <summary>
        /// The file content for the entry does not exist.
        /// </summary>
        None = 0,

        /// <summary>
        /// The entry data will be (or was) read in from a regular file on disk.
        /// </summary>
        FileSystem = 1,

        /// <summary>
        /// Bits come from a stream that was specified by the application.
        /// </summary>
        Stream = 2,

        /// <summary>
        /// Bits come from an existing zip archive.
        /// </summary>
        ZipFile = 3,

        /// <summary>
        /// Bits will be supplied by the WriteDelegate when the time comes to write the data into a zip archive.
        /// </summary>
        WriteDelegate = 4,

        /// <summary>
        /// Bits come from a stream that is opened and closed just in time.
        /// </summary>
        JitStream = 5,

        /// <summary>
        /// Sources are numbered explicitly, so reordering members does not change the stored or
        /// compared numbers.
        /// </summary>
        ZipOutputStream = 6,
    }

    /// <summary>
    /// Describes the action to take when an error occurs while saving an entry.
    /// </summary>
    public enum ZipErrorAction
    {
        /// <summary>
        /// Throw is 0, which makes it the value of any ZipErrorAction field that was never set.
        /// </summary>
        Throw = 0,
        /// <summary>
        /// Skip leaves out the entry that failed to save.
        /// </summary>
        Skip = 1,
        /// <summary>
        /// Retry attempts to save the same entry again.
        /// </summary>
        Retry = 2,
        /// <summary>
        /// InvokeErrorEvent hands the choice to the application's error event.
        /// </summary>
        InvokeErrorEvent = 3,
    }

    /// <summary>
    /// Decides whether to add or update a zip entry in a zip archive.
    /// </summary>
    internal enum AddOrUpdateAction
    {
        /// <summary>
        /// The entry is only added.
        /// </summary>
        AddOnly = 0,

        /// <summary>
        /// The entry is added, or updated if an entry of the given name already exists.
        /// </summary>
        AddOrUpdate = 1,

    }

    /// <summary>
    /// Gives the direction for the crypto code. Encrypt is 0, so an unset mode means Encrypt.
    /// </summary>
    internal enum CryptoMode
    {
        Encrypt = 0,
        Decrypt = 1,
    }

    /// <summary>
    /// Writes the content of the named entry to the given stream.
    /// </summary>
    public delegate void WriteDelegate(string entryName, Stream stream);

    /// <summary>
    /// Opens a stream that provides the content of the named entry.
    /// </summary>
    public delegate Stream OpenDelegate(string entryName);

    /// <summary>
    /// Closes the stream that provided the content of the named entry.
    /// </summary>
    public delegate void CloseDelegate(string entryName, Stream stream);

    /// <summary>
    /// Returns the compression level to use for a file being added to the archive.
    /// </summary>
    public delegate Ionic.Zlib.CompressionLevel SetCompressionCallback(string localFileName, string fileNameInArchive);
}
