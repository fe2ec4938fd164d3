/*
 * Pairs a name with a block of bytes, typically a file's content, which may be held
 * gzip-compressed in memory. Compressed content is stored as a fixed 16-byte mark followed by the
 * gzip stream. IsCompressed detects that prefix, and GetStream, GetData and Save strip it and
 * decompress, so callers and files on disk always see the original bytes. ReplaceData is the
 * single path that fills Data from a stream, and it serves the stream constructor, Load and
 * CompressIfPossible. ToBase64String and FromBase64String pack the name and the raw stored bytes,
 * compressed or not, into one text and back.
 */
namespace CALREFEN.Common.Data
{
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Text;
    using System.Xml.Serialization;

    using CALREFEN.Common.Utility;

    [Serializable]
    [XmlRoot(ElementName = "NamedByteData")]
    public class NamedByteData : ICloneable
    {
        /// <summary>
        /// A Guid always yields 16 bytes. Those bytes are the prefix that ReplaceData writes in
        /// front of gzip output and that IsCompressed, GetStream and Save look for.
        /// </summary>
        public static readonly byte[] CompressionMark = new Guid("C7908B82-0421-4F80-876B-7E3115C09427")
            .ToByteArray();

        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "Data")]
        public byte[] Data { get; set; }

        public string GetText(Encoding encoding = null)
        {
            if (this.Data == null)
            {
                return null;
            }

            // The default encoding is ASCII, matching the text constructor, so text stored with a
            // different encoding must be read back with that same encoding.
            return (encoding ?? Encoding.ASCII).GetString(this.Data);
        }

        [XmlIgnore]
        public virtual bool IsEmpty
        {
            get
            {
                // Counts as empty only when the name is blank and there are no bytes. A named
                // entry with zero bytes is not empty.
                return string.IsNullOrWhiteSpace(this.Name) && !HasData(this);
            }
        }

        [XmlIgnore]
        public bool IsCompressed
        {
            get
            {
                // The lifted comparison is false for null Data. The length must exceed 16, so data
                // that is exactly the 16-byte mark with no gzip content counts as uncompressed.
                return this.Data?.Length > 16 && this.Data.Take(16).SequenceEqual(CompressionMark);
            }
        }

        public static bool HasData(NamedByteData nbd)
        {
            if (nbd == null)
            {
                return false;
            }

            // Accepts a null instance, so callers can test any reference without checking it
            // first.
            return nbd.Data != null && nbd.Data.Length > 0;
        }

        /// <summary>
        /// Name and data as one Base64 text; FromBase64String reads it back.
        /// </summary>
        public string ToBase64String()
        {
            using (var ms = new MemoryStream())
            {
                using (var writer = new BinaryWriter(ms, Encoding.UTF8, true))
                {
                    writer.Write(this.Name ?? string.Empty);
                    // Layout: BinaryWriter's length-prefixed UTF-8 name, then a 4-byte Int32 byte
                    // count, then the bytes. For example, Name "a" with Data {1,2} gives 1+1+4+2 =
                    // 8 bytes before Base64 encoding.
                    writer.Write(this.Data?.Length ?? 0);
                    writer.Write(this.Data ?? new byte[] { });
                }
                // The writer was opened with leaveOpen and is disposed first. That flushes its
                // output while keeping the MemoryStream usable for ToArray.
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>
        /// The NamedByteData written by ToBase64String; null for an empty text.
        /// </summary>
        public static NamedByteData FromBase64String(string base64)
        {
            if (string.IsNullOrEmpty(base64))
            {
                // A null or empty text yields null rather than an empty instance.
                return null;
            }

            using (var reader = new BinaryReader(new MemoryStream(Convert.FromBase64String(base64)), Encoding.UTF8))
            {
                string name = reader.ReadString();
                int length = reader.ReadInt32();
                // Reads in the same order the data was written. The name/data constructor turns a
                // missing name or bytes into empty values.
                return new NamedByteData(name, reader.ReadBytes(length));
            }
        }

        public NamedByteData()
        {
            this.Name = string.Empty;
            this.Data = new byte[] { };
        }

        public NamedByteData(string name, byte[] data)
        {
            // Both values fall back to empty, so instances made this way never hold a null Name or
            // Data.
            this.Name = name ?? string.Empty;
            this.Data = data ?? new byte[] { };
        }

        /// <summary>
        /// Holds the bytes of data from index offset on.
        /// </summary>
        public NamedByteData(string name, byte[] data, int offset)
            : this(name, data == null ? null : data.Skip(offset).ToArray())
        {
        }

        /// <summary>
        /// Rejects a null, empty or whitespace-only name, reporting all three as
        /// ArgumentNullException. Filling Data is left to ReplaceData.
        /// </summary>
        public NamedByteData(string name, Stream stream, bool compress = false)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException("name");
            }

            this.Name = name;
            this.ReplaceData(stream, compress);
        }

        public NamedByteData(string name, string text, Encoding encoding = null)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException("name");
            }

            // Whitespace-only text is rejected just like null, so this constructor cannot create
            // empty text entries.
            if (string.IsNullOrWhiteSpace(text))
            {
                throw new ArgumentNullException("text");
            }

            this.Name = name;
            this.Data = (encoding ?? Encoding.ASCII).GetBytes(text);
        }

        /// <summary>
        /// Creates a new clone of this instance.
        /// </summary>
        /// <returns>A clone of this instance.</returns>
        public object Clone()
        {
            // Copies the array, so changing the clone's bytes leaves the source alone. It relies
            // on Data being non-null, which every constructor ensures.
            return new NamedByteData()
            {
                Data = this.Data.Clone() as byte[],
                Name = this.Name,
            };
        }

        public void ReplaceData(Stream stream, bool compress)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            if (stream.CanSeek)
            {
                // Rewinds seekable streams so the whole content is read even if the stream was
                // partly consumed. Non-seekable streams are read from their current position.
                stream.Seek(0, SeekOrigin.Begin);
            }

            if (compress == false)
            {
                // no compression
                this.Data = new byte[stream.Length];

                // Stream.Read may return fewer bytes than requested, so the loop keeps reading
                // until the buffer sized from stream.Length is full.
                for (int offset = 0; offset < this.Data.Length; offset += stream.Read(this.Data, offset, this.Data.Length - offset))
                {
                }
            }
            else
            {
                using (var ms = new MemoryStream())
                {
                    // read in the data
                    using (var gs = new GZipStream(ms, CompressionLevel.Optimal, true))
                    {
                        // The GZipStream must be disposed before ms is read, because disposing
                        // writes the final compressed block. leaveOpen keeps ms alive after that.
                        stream.CopyTo(gs);
                    }

                    ms.Seek(0, SeekOrigin.Begin);

                    var markLength = CompressionMark.Length;
                    // The buffer holds the mark plus the gzip output. For example, 100 gzip bytes
                    // give Data of 116 bytes, with the mark in bytes 0 to 15.
                    this.Data = new byte[ms.Length + markLength];
                    Array.Copy(CompressionMark, this.Data, markLength);
                    for (var offset = markLength; offset < this.Data.Length; offset += ms.Read(this.Data, offset, this.Data.Length - offset))
                    {
                    }
                }
            }
        }

        /// <summary>
        /// get a stream to the data the data is decompressed in memory
        /// </summary>
        /// <returns>the stream</returns>
        public Stream GetStream()
        {
            if (this.IsCompressed)
            {
                // The MemoryStream window skips the 16-byte mark, so the GZipStream sees only gzip
                // data. The caller owns the returned stream.
                return new GZipStream(new MemoryStream(this.Data, CompressionMark.Length, this.Data.Length - CompressionMark.Length), CompressionMode.Decompress);
            }

            // if the data is not compressed we can just pass the memory stream to the user
            return new MemoryStream(this.Data);
        }

        /// <summary>
        /// Gets the decompressed data representation of this instance.
        /// </summary>
        /// <returns>The decompressed data.</returns>
        public byte[] GetData()
        {
            // Returns the decompressed bytes whether or not the content is stored compressed.
            using (var memoryStream = new MemoryStream())
            {
                this.GetStream().CopyTo(memoryStream);

                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Loads the specified file.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="compress">A value indicating whether to compress the files content on memory or not.
        /// Defaults to false.</param>
        /// <returns>The loaded file as a named byte data.</returns>
        public static NamedByteData Load(string fileName, bool compress = false)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            // Name is set to the file name without its directory, so SaveToDirectory later
            // recreates the same name.
            using (var rawStream = File.Open(fileName, FileMode.Open, FileAccess.Read))
            {
                var nbd = new NamedByteData()
                {
                    Name = Path.GetFileName(fileName)
                };
                nbd.ReplaceData(rawStream, compress);

                return nbd;
            }
        }

        /// <summary>
        /// Saves the content of this myself.
        /// </summary>
        /// <param name="filename">The name of the file to get save to.</param>
        public void Save(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                throw new ArgumentNullException("filename");
            }

            // Blocks a null Data. An empty array is allowed and produces an empty file.
            if (this.Data == null)
            {
                throw new ArgumentException("Data not set.");
            }

            // FileMode.Create overwrites an existing file. Compressed content is decompressed
            // while writing, so the file holds the original bytes.
            using (var fileStream = File.Open(filename, FileMode.Create, FileAccess.Write))
            {
                if (!this.IsCompressed)
                {
                    fileStream.Write(this.Data, 0, this.Data.Length);
                }
                else
                {
                    using (var gs = new GZipStream(new MemoryStream(this.Data, CompressionMark.Length, this.Data.Length - CompressionMark.Length), CompressionMode.Decompress))
                    {
                        gs.CopyTo(fileStream);
                    }
                }
            }
        }

        public string SaveToTempDir()
        {
            // generate a temporary file and save
            var tempFile = FileSystemUtility.GetTempFileName();
            // The file goes next to the generated temp name, using its base name plus "_" and
            // Name. For example, a temp file tmpAB12.tmp and the name scan.csv give
            // tmpAB12_scan.csv.
            var path = Path.Combine(Path.GetDirectoryName(tempFile), Path.GetFileNameWithoutExtension(tempFile)
                                                                     + "_" + this.Name);
            if (File.Exists(path))
            {
                File.Delete(path);
            }

            this.Save(path);

            // return the path to the caller
            return path;
        }

        public static void DeleteTemp(string tempPath)
        {
            // Does nothing when the file is already gone.
            if (File.Exists(tempPath))
            {
                File.Delete(tempPath);
            }
        }

        public void CompressIfPossible()
        {
            // Data that is already compressed is skipped to avoid double compression. Because
            // IsEmpty also needs a blank name, a named entry with zero bytes still goes through
            // compression and gains the mark plus a gzip header.
            if (!this.IsCompressed && !this.IsEmpty)
            {
                using (var stream = new MemoryStream(this.Data))
                {
                    this.ReplaceData(stream, true);
                }
            }
        }

        public override string ToString()
        {
            if (IsEmpty)
            {
                return string.Empty;
            }

            var length = 0;
            if (this.Data != null)
            {
                length = this.Data.Length;
            }

            // The size uses the stored length, including the mark when compressed, and integer
            // division by 1024. For example, 1536 bytes show as 1 kB, and 5,000,000 bytes show as
            // 4 MB.
            if (length < 1024)
            {
                return $"{this.Name} ({length} Byte)";
            }

            if (length < 1024 * 1024)
            {
                return $"{this.Name} ({length / 1024} kB)";
            }

            if (length < 1024 * 1024 * 1024)
            {
                return $"{this.Name} ({length / 1024 / 1024} MB)";
            }

            return $"{this.Name} ({length / 1024 / 1024 / 1024} GB)";
        }
    }
}
