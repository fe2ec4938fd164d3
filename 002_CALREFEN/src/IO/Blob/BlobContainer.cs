/*
 * Stores many blobs in one append-only file. The file starts with a marshalled ContainerHeader at
 * offset 0. After it come records, each made of an 8-byte data length, the raw data, and then the
 * blob's Type and Header strings written by BinaryWriter. Append locks the instance, writes
 * records from the header's Eof onward and rewrites the header last, so a reader that stops at the
 * stored Eof does not reach records appended after the last header write. GetBlobs walks the
 * records up to Eof and yields either lazy blobs that memory-map their data on demand or eager
 * ones that hold a MemoryStream. BlobCount, Version and IsBlobContainerFile read only the header.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Text;
using CALREFEN.Common.IO;

using static System.Diagnostics.Trace;

namespace CALREFEN.IO.Blob
{
    internal class BlobContainer
    {
        #region Fields

        /// <summary>
        /// Every header that is read must carry this id; ReadOrCreateContainerHeader throws for any
        /// other value.
        /// </summary>
        public static Guid KnownMagicId = new Guid("0651dff7-01d9-4b11-9f17-56d5e572dda4");

        /// <summary>
        /// Stamped into headers created for new files; Version reports whatever value the file
        /// itself stores.
        /// </summary>
        internal static int CurrentVersion = 1;

        /// <summary>
        /// Byte size of the marshalled ContainerHeader. The first record starts at this offset, and
        /// it is the Eof of an empty container. The value changes if the struct's fields change.
        /// </summary>
        private static readonly long HeaderSize = Marshal.SizeOf(typeof(ContainerHeader));

        /// <summary>
        /// Only Append takes this lock; GetBlobs and the property reads do not.
        /// </summary>
        private readonly object _syncRoot = new object();
        /// <summary>
        /// -1 means not read yet. Version caches the first value it reads successfully and keeps
        /// retrying while reads fail.
        /// </summary>
        private int _version = -1;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// The constructor does not create the file. With createIfNotExistent true a missing path
        /// is accepted, and the first Append creates the file.
        /// </summary>
        public BlobContainer(string path, bool createIfNotExistent = true)
        {
            if (!CalrefenFile.Exists(path) && !createIfNotExistent)
            {
                throw new FileNotFoundException($"Container {path} does not exist!");
            }

            // For a bare file name this is empty, and Append then skips creating a folder.
            this.Directory = System.IO.Path.GetDirectoryName(path);
            this.Path = path;
        }

        #endregion Constructors

        #region Properties

        public string Directory { get; }

        public string Path { get; protected set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Writes each non-empty item as one record and then updates Eof and the blob count in the
        /// header. Empty streams are skipped and not counted.
        /// </summary>
        public void Append(IEnumerable<IBlob> items)
        {
            lock (this._syncRoot)
            {
                var stopWatch = Stopwatch.StartNew();
                int written = 0;
                if (!string.IsNullOrEmpty(this.Directory) && !System.IO.Directory.Exists(this.Directory))
                {
                    System.IO.Directory.CreateDirectory(this.Directory);
                }
                // FileShare.Read lets GetBlobs and header reads run during an append. A newly
                // created file is shorter than HeaderSize, so it gets a fresh header.
                using (FileStream fs = CalrefenFile.Open(this.Path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read))
                {
                    var header = this.ReadOrCreateContainerHeader(fs);
                    var bw = new BinaryWriter(fs, Encoding.UTF8);
                    // On a new file Eof equals HeaderSize, so seeking there leaves space at the
                    // front that WriteContainerHeader fills at the end.
                    fs.Seek(header.Eof, SeekOrigin.Begin);
                    foreach (var item in items)
                    {
                        System.IO.Stream stream = item.GetData();
                        long start = header.Eof;
                        long dataStart = header.Eof + sizeof(long);
                        long dataLen = 0;
                        long streamPosition = fs.Position;

                        // A placeholder length is written first because the data length is only
                        // known after CopyTo finishes.
                        fs.Write(BitConverter.GetBytes(dataLen), 0, sizeof(long));
                        stream.CopyTo(fs);
                        long end = fs.Position;
                        dataLen = end - dataStart;

                        if (end != dataStart)
                        {
                            bw.Write(item.Type);
                            bw.Write(item.Header);

                            streamPosition = fs.Position;
                            // Seeks back to the record start, patches the length and returns to
                            // the end. Example: start 40 with 100 data bytes and 10 string bytes
                            // gives dataStart 48, end 148 and streamPosition 158. Seeking by -118
                            // lands on 40, the write moves the position to 48, and seeking by +110
                            // returns to 158.
                            fs.Seek(-(streamPosition - start), SeekOrigin.Current);
                            fs.Write(BitConverter.GetBytes(dataLen), 0, sizeof(long));
                            fs.Seek(streamPosition - start - sizeof(long), SeekOrigin.Current);

                            ++written;
                        }
                        else
                        {
                            // Backs up over the placeholder so the next record, or Eof, starts
                            // where this record would have. The zero bytes stay in the file beyond
                            // Eof until they are overwritten.
                            fs.Seek(-sizeof(long), SeekOrigin.Current);
                        }

                        header.Eof = fs.Position;
                    }

                    // The header is written only after all items are processed. An exception
                    // inside the loop therefore leaves the stored Eof and count unchanged.
                    header.Blobs += written;
                    this.WriteContainerHeader(fs, header);
                }
                WriteLine($"Wrote {written} blob(s) in {stopWatch.ElapsedMilliseconds} ms.");
            }
        }

        public void Append(IBlob item)
        {
            this.Append(new[] { item });
        }

        /// <summary>
        /// Iterator: the file opens on the first MoveNext and stays open until enumeration ends or
        /// is disposed. With lazyRetrieval each Blob keeps the record offset and length, and maps
        /// the file only when GetData is called. Otherwise the data is read into memory.
        /// </summary>
        public IEnumerable<IBlob> GetBlobs(bool lazyRetrieval = true)
        {
            using (FileStream fs = CalrefenFile.Open(this.Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                long position = HeaderSize;
                var br = new BinaryReader(fs, Encoding.UTF8);
                // Throws for a foreign magic id. A file shorter than the header yields a fresh
                // header whose Eof equals HeaderSize, so nothing is enumerated.
                var header = this.ReadOrCreateContainerHeader(fs);
                fs.Seek(position, SeekOrigin.Begin);

                while (fs.Position < header.Eof)
                {
                    long length = 0;
                    string type, blobHeader;
                    MemoryStream ms = null;
                    // yield return cannot appear inside a try block that has a catch clause, so
                    // each record is parsed into locals here and yielded afterwards. Any read
                    // failure, such as a truncated record, silently ends the enumeration.
                    try
                    {
                        position = fs.Position;
                        length = br.ReadInt64();
                        // Data longer than int.MaxValue cannot fit in a byte array, so it is
                        // returned lazily even when eager retrieval was requested.
                        if (lazyRetrieval || length > int.MaxValue)
                        {
                            fs.Seek(length, SeekOrigin.Current);
                        }
                        else
                        {
                            byte[] buffer = new byte[length];
                            fs.Read(buffer, 0, (int)length);
                            ms = new MemoryStream(buffer);
                        }

                        type = br.ReadString();
                        blobHeader = br.ReadString();
                    }
                    catch (Exception)
                    {
                        yield break;
                    }
                    if (ms == null)
                    {
                        // position is the record start including the length prefix; Blob.GetData
                        // skips those 8 bytes.
                        yield return new Blob(this.Path, position, length, type, blobHeader);
                    }
                    else
                    {
                        yield return new Blob(this.Path, ms, type, blobHeader);
                    }
                }
            }
        }

        /// <summary>
        /// Returns 0 when the file is missing and throws for an unknown magic id.
        /// </summary>
        public long BlobCount
        {
            get
            {
                if (!CalrefenFile.Exists(this.Path))
                {
                    return 0;
                }

                using (var fs = CalrefenFile.OpenRead(this.Path))
                {
                    var header = this.ReadOrCreateContainerHeader(fs);

                    return header.Blobs;
                }
            }
        }

        /// <summary>
        /// A file shorter than the header reports CurrentVersion, because
        /// ReadOrCreateContainerHeader builds a new header for it. Any read error leaves -1, so the
        /// next call tries again.
        /// </summary>
        public int Version
        {
            get
            {
                if (this._version < 0)
                {
                    try
                    {
                        using (var fs = CalrefenFile.OpenRead(this.Path))
                        {
                            var header = this.ReadOrCreateContainerHeader(fs);
                            this._version = header.ContainerVersion;
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }

                return this._version;
            }
        }

        /// <summary>
        /// True only when the file exists and its header has the known magic id and a positive
        /// version. Every exception, including an unknown format, gives false.
        /// </summary>
        public static bool IsBlobContainerFile(string path)
        {
            if (!CalrefenFile.Exists(path))
            {
                return false;
            }

            try
            {
                var blobs = new BlobContainer(path, false);
                return blobs.Version > 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Marshals the struct into a pinned byte buffer and overwrites the start of the stream.
        /// The stream position ends just after the header.
        /// </summary>
        private void WriteContainerHeader(Stream stream, ContainerHeader containerHeader)
        {
            var bytes = new byte[Marshal.SizeOf(containerHeader.GetType())];
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            Marshal.StructureToPtr(containerHeader, handle.AddrOfPinnedObject(), true);
            stream.Seek(0, SeekOrigin.Begin);
            stream.Write(bytes, 0, bytes.Length);
            handle.Free();
        }

        /// <summary>
        /// A length below HeaderSize, such as a new empty file, counts as an empty container rather
        /// than an error.
        /// </summary>
        private ContainerHeader ReadOrCreateContainerHeader(FileStream fs)
        {
            if (fs.Length < HeaderSize)
            {
                return this.CreateContainerHeader();
            }
            else
            {
                fs.Seek(0, SeekOrigin.Begin);
                var result = ReadStruct<ContainerHeader>(new BinaryReader(fs));
                if (result.MagicId != KnownMagicId)
                {
                    throw new Exception("Unknown container format!");
                }

                return result;
            }
        }

        private ContainerHeader CreateContainerHeader()
        {
            var result = new ContainerHeader
            {
                ContainerVersion = CurrentVersion,
                MagicId = KnownMagicId,
                Blobs = 0,
                Eof = HeaderSize
            };

            return result;
        }

        /// <summary>
        /// Reads Marshal.SizeOf(T) bytes from the current position and reinterprets them through a
        /// pinned buffer. The layout must match what WriteContainerHeader produced.
        /// </summary>
        private static T ReadStruct<T>(BinaryReader binaryReader)
            where T : struct
        {
            var size = Marshal.SizeOf(typeof(T));
            var bytes = new byte[size];
            binaryReader.Read(bytes, 0, bytes.Length);

            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            var theStructure = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            handle.Free();

            return theStructure;
        }

        /// <summary>
        /// Blob yielded by GetBlobs. It is backed either by an in-memory stream or by a read-only
        /// memory-mapped view of its record in the container file.
        /// </summary>
        internal class Blob : IBlob, IDisposable
        {
            private readonly long _beginPosition;

            private readonly long _dataLength;

            private readonly string _path;

            /// <summary>
            /// _file and _mmf are opened on the first GetData call and released in Dispose.
            /// </summary>
            private MemoryMappedFile _mmf;

            private System.IO.FileStream _file;

            private System.IO.Stream _data;

            public Blob(string path, long beginPosition, long dataLength, string blobType, string blobHeader)
            {
                this.Type = blobType;
                this.Header = blobHeader;
                this._path = path;
                this._beginPosition = beginPosition;
                this._dataLength = dataLength;

                this._data = null;
            }

            public Blob(string path, System.IO.Stream data, string blobType, string blobHeader)
            {
                this.Type = blobType;
                this.Header = blobHeader;
                this._path = path;
                this._data = data ?? throw new ArgumentException("Stream must not be null!");
            }

            /// <summary>
            /// Returns the same stream on every call without rewinding it. For lazy blobs the view
            /// starts after the 8-byte length prefix and spans exactly the data length, so the
            /// trailing Type and Header strings are excluded.
            /// </summary>
            public System.IO.Stream GetData()
            {
                if (this._data != null)
                {
                    return this._data;
                }

                if (this._file == null)
                {
                    this._file = CalrefenFile.Open(this._path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                }

                if (this._mmf == null)
                {
                    // leaveOpen is true, so disposing the map does not close _file; Dispose closes
                    // it separately. Capacity 0 maps the file at its current size.
                    this._mmf = MemoryMappedFile.CreateFromFile(this._file,
                                                                null,
                                                                0,
                                                                MemoryMappedFileAccess.Read,
                                                                HandleInheritability.Inheritable,
                                                                true);
                }

                return this._data ?? (this._data =
                           this._mmf.CreateViewStream(
                          this._beginPosition + sizeof(long),
                          this._dataLength,
                          MemoryMappedFileAccess.Read));
            }

            public void Dispose()
            {
                this._data?.Close();
                this._file?.Close();
                this._mmf?.Dispose();
            }

            #region Properties

            public string Type { get; }

            public string Header { get; }

            #endregion Properties
        }

        /// <summary>
        /// Marshalled with sequential layout. Its field order and types define both the on-disk
        /// header and HeaderSize, so changing them makes existing files unreadable.
        /// </summary>
        public struct ContainerHeader
        {
            #region Fields

            public int ContainerVersion;

            public Guid MagicId;

            /// <summary>
            /// Counts only the non-empty items that were appended.
            /// </summary>
            public long Blobs;

            /// <summary>
            /// Byte offset just past the last complete record, where the next record starts.
            /// </summary>
            public long Eof;

            #endregion Fields
        }

        #endregion Methods
    }
}
