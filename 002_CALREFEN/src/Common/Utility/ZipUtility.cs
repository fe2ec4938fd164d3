using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using CALREFEN.Common.Data;
using Ionic.Zip;

namespace CALREFEN.Common.Utility
{
    /// <summary>
    /// Only static members are declared, and the abstract modifier keeps the class from being
    /// instantiated.
    /// </summary>
    public abstract class ZipUtility
    {
        public static void CreateZipFromDirectory(string pathToDirectory, string pathToZipFile, string zipComment)
        {
            using (ZipFile zip = new ZipFile())
            {
                // The contents of the directory are added at the archive root, not under the
                // directory's own name.
                zip.AddDirectory(pathToDirectory);
                if (zipComment != null)
                {
                    zip.Comment = zipComment;
                }

                zip.Save(pathToZipFile);
            }
        }

        /// <summary>
        /// Every zip file can store a comment.
        /// </summary>
        /// <param name="pathToZipFile"></param>
        /// <returns></returns>
        public static string GetZipFileComment(string pathToZipFile)
        {
            using (ZipFile zip = ZipFile.Read(pathToZipFile))
            {
                return zip.Comment;
            }
        }
        
        /// <summary>
        /// Set a new comment for the zip file.
        /// </summary>
        /// <param name="pathToZipFile"></param>
        /// <param name="comment"></param>
        public static void SetZipFileComment(string pathToZipFile, string comment)
        {
            using (ZipFile zip = ZipFile.Read(pathToZipFile))
            {
                zip.Comment = comment;
                // Save() without arguments rewrites the archive it was read from.
                zip.Save();
            }
        }

        public static void CreateZipFromFileList(IEnumerable<string> fileNames, string pathToZipFile, string zipComment)
        {
            using (ZipFile zip = new ZipFile())
            {
                zip.AddFiles(fileNames, ""); // empty string -- means the file is to be added with no containing directory. 
                if (zipComment != null)
                {
                    zip.Comment = zipComment;
                }

                zip.Save(pathToZipFile);
            }
        }

        /// <summary>
        ///  Zip any stream to a memory stream which contains only one zip entry.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="entryName"></param>
        /// <param name="zipComment"></param>
        public static MemoryStream ZipData(Stream input, string entryName, string zipComment)
        {
            // Rewinding zips the whole input. A non-seekable stream is zipped from its current
            // position.
            if (input.CanSeek) input.Seek(0, SeekOrigin.Begin);
            MemoryStream ms = new MemoryStream();
            using (ZipFile zip = new ZipFile())
            {
                // DotNetZip reads the input stream during Save, so it must stay open until then.
                // The caller keeps ownership of it.
                zip.AddEntry(entryName, input);
                if (zipComment != null)
                {
                    zip.Comment = zipComment;
                }

                zip.Save(ms);
            }
            
            // after zipping, the stream position is at the end of the stream, so it would 
            // return no data. Set stream position to the beginning of the stream again.
            ms.Seek(0, SeekOrigin.Begin);
            // The caller owns the returned stream and must dispose it.
            return ms;
        }

        public static byte[] ZipData(byte[] input, string entryName, string zipComment)
        {
            using (MemoryStream ms = new MemoryStream(input))
            {
                using (MemoryStream msZipped = ZipData(ms, entryName, zipComment))
                {
                    msZipped.Seek(0, SeekOrigin.Begin);
                    // The int cast limits the zipped result to what fits in a single byte array.
                    return new BinaryReader(msZipped).ReadBytes((int)msZipped.Length);
                }
            }
        }

        /// <summary>
        /// Unzip a stream containing a zip file and extract a zip entry stored under a given index.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="entryIndex"></param>
        /// <param name="entryName"> the zip entry name that was unzipped</param>
        /// <returns>the unzipped data</returns>        
        public static MemoryStream UnzipData(Stream input, int entryIndex, out string entryName)
        {
            if (input.CanSeek) input.Seek(0, SeekOrigin.Begin);
            MemoryStream ms = new MemoryStream();

            using (ZipFile zip = ZipFile.Read(input))
            {
                // An index past the last entry returns null instead of throwing. A negative index
                // is not caught here and fails at the indexer.
                if (zip.Entries.Count <= entryIndex)
                {
                    ms.Close();
                    entryName = null;
                    return null;
                }

                ZipEntry ze = zip[entryIndex];
                entryName = ze.FileName;
                // Extraction must happen before the ZipFile is disposed, since entry data is read
                // from the input stream.
                ze.Extract(ms);
            }

            ms.Seek(0, SeekOrigin.Begin);
            return ms;
        }

        public static MemoryStream UnzipData(Stream input, string entryName)
        {
            if (input.CanSeek) input.Seek(0, SeekOrigin.Begin);
            MemoryStream ms = new MemoryStream();

            using (ZipFile zip = ZipFile.Read(input))
            {
                // A missing entry name gives null, with the empty output stream already closed.
                if (!zip.ContainsEntry(entryName))
                {
                    ms.Close();
                    return null;
                }

                zip[entryName].Extract(ms);
            }

            ms.Seek(0, SeekOrigin.Begin);
            return ms;
        }

        public static byte[] UnzipData(byte[] input, string entryName)
        {
            return UnzipData(input, 0, input.Length, entryName);
        }
        public static void UnzipAllData(byte[] input, string pathToDirectory)
        {
            using (MemoryStream msZipped = new MemoryStream(input, 0, input.Length))
            {
                using (ZipFile zip = ZipFile.Read(msZipped))
                {
                    var entries = zip.Entries;
                    foreach (var entry in entries)
                    {
                        entry.Extract(pathToDirectory);
                    }
                }
            }
        }

        public static byte[] UnzipData(byte[] input, int copyBeginIndex, int bytes2Copy, string entryName)
        {
            using (MemoryStream msZipped = new MemoryStream(input, copyBeginIndex, bytes2Copy))
            {
                using (MemoryStream msUnzipped = UnzipData(msZipped, entryName))
                {
                    if (msUnzipped == null)
                    {
                        // A missing entry gives an empty array here, not null as in
                        // ExtractEntryAsBytes.
                        return new byte[0];
                    }

                    msUnzipped.Seek(0, SeekOrigin.Begin);
                    return new BinaryReader(msUnzipped).ReadBytes((int) msUnzipped.Length);
                }
            }
        }

        /// <summary>
        /// Unzips a byte array containing a ZIP file and returns the entry stored under the given index.
        /// The method does not take a stream because we cannot use a stream for method overloading.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="copyBeginIndex"></param>
        /// <param name="bytes2Copy"></param>
        /// <param name="entryIndex"></param>
        /// <param name="entryName"> the zip entry name that was unzipped</param>
        public static byte[] UnzipData(byte[] input, int copyBeginIndex, int bytes2Copy, int entryIndex, out string entryName)
        {
            // Improving robustness: the method may still throw exceptions. An example would be if a stream is being zipped
            // without being seeked to its beginning.
            try
            {
                using (MemoryStream msZipped = new MemoryStream(input, copyBeginIndex, bytes2Copy))
                {
                    using (MemoryStream msUnzipped = UnzipData(msZipped, entryIndex, out entryName))
                    {
                        if (msUnzipped == null)
                        {
                            return new byte[0];
                        }

                        msUnzipped.Seek(0, SeekOrigin.Begin);
                        return new BinaryReader(msUnzipped).ReadBytes((int) msUnzipped.Length);
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, including an invalid byte range, yields an empty array. entryName
                // tells the cases apart: null means no entry at that index, "Invalid" means an
                // exception.
                entryName = @"Invalid";
                return new byte[0];
            }
        }

        // check if it is a zip file: this implementation is based on the original DotNetZip idea of IsZipFile:
        public static bool IsZipFile(string fileName)
        {
            bool result = false;

            result = ZipFile.IsZipFile(fileName);

            return result;
        }


        /// <summary>
        /// Version that extracts all the contents of a ZIP archive
        /// </summary>
        /// <param name="fileName"> The ZIP archive path to-extract</param>
        /// <param name="baseDirectory"> The base directory of extraction</param>
        public static void ExtractZipFile(string fileName, string baseDirectory)
        {
            using (ZipFile zip = ZipFile.Read(fileName))
            {
                foreach (var entry in zip.Entries)
                {
                    entry.Extract(baseDirectory);
                }
            }
        }

        public static void ExtractZipFile(string fileName, string baseDirectory, string fileNameMask)
        {
            using (ZipFile zip = ZipFile.Read(fileName))
            {
                foreach (var entry in zip.Entries)
                {
                    // The mask is an unanchored regular expression tested against the full entry
                    // path. For example, "xml" also matches "dir/a.xml.bak".
                    if (!Regex.IsMatch(entry.FileName, fileNameMask, RegexOptions.IgnoreCase))
                        continue;

                    // Existing files are overwritten here, whereas ExtractZipFile uses the
                    // library's default handling of existing files.
                    entry.Extract(baseDirectory, ExtractExistingFileAction.OverwriteSilently);
                }
            }
        }

        /// <summary>
        /// This version extracts the first matcing filename string (with the first occurance is a ZIP).
        /// It can be used to unpack the application version string from receieved OTA. It assumes the OTA ZIPs contain a single
        /// XML file with the version string in it.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="baseDirectory"></param>
        /// <param name="fileNameMask"> Regex assumed in the mask string</param>
        public static string ExtractFirstMatchInZipFile(string fileName, string baseDirectory, string fileNameMask)
        {
            using (ZipFile zip = ZipFile.Read(fileName))
            {
                foreach (var entry in zip.Entries)
                {
                    if (!Regex.IsMatch(entry.FileName, fileNameMask, RegexOptions.IgnoreCase))
                        continue;

                    entry.Extract(baseDirectory, ExtractExistingFileAction.OverwriteSilently);
                    // Only the first matching entry is extracted. The returned path keeps the
                    // entry's directory part as stored in the archive.
                    return Path.Combine(baseDirectory, entry.FileName);
                }
            }

            // Null is returned when no entry matches the mask.
            return null;
        }

        /// <summary>
        /// Zips the files, each without its directory, and returns the zip bytes named zipName.
        /// </summary>
        public static NamedByteData GetZipFileAsNamedByteData(string zipName, IEnumerable<string> fileNames)
        {
            using (ZipFile zip = new ZipFile())
            using (var ms = new MemoryStream())
            {
                zip.AddFiles(fileNames, "");
                zip.Save(ms);
                // ToArray copies the whole buffer regardless of the stream position left by Save.
                return new NamedByteData(zipName, ms.ToArray());
            }
        }

        /// <summary>
        /// Zips the contents of a directory into pathToZipFile, replacing any file already there
        /// (such as a fresh temp file).
        /// </summary>
        public static void CreateZipFileFromDirectory(string pathToZipFile, string pathToDirectory, bool includeBaseDirectory, System.IO.Compression.CompressionLevel compressionLevel)
        {
            // System.IO.Compression.ZipFile.CreateFromDirectory throws if the destination exists,
            // so an existing file is removed first.
            if (File.Exists(pathToZipFile))
                File.Delete(pathToZipFile);

            // Unlike the rest of the class, this uses System.IO.Compression rather than DotNetZip,
            // so no comment or password can be set.
            System.IO.Compression.ZipFile.CreateFromDirectory(pathToDirectory, pathToZipFile, compressionLevel, includeBaseDirectory);
        }

        /// <summary>
        /// Writes the files into a new zip file, each without its directory.
        /// </summary>
        public static void CreateZipFileFromFileList(string pathToZipFile, IEnumerable<string> fileNames)
        {
            CreateZipFromFileList(fileNames, pathToZipFile, null);
        }

        /// <summary>
        /// Writes the files into a new password-protected zip file, each without its directory.
        /// </summary>
        public static void CreateEncryptedZipFileFromFileList(string pathToZipFile, string password, IEnumerable<string> fileNames)
        {
            using (ZipFile zip = new ZipFile())
            {
                // The password must be set before adding files, because it applies to entries
                // added after it.
                zip.Password = password;
                zip.AddFiles(fileNames, "");
                zip.Save(pathToZipFile);
            }
        }

        /// <summary>
        /// Writes each stream as an entry of the given name into a new password-protected zip file.
        /// </summary>
        public static void CreateEncryptedZipFileFromStreamList(string pathToZipFile, string password, IEnumerable<(string nameWithExtension, Stream fileDataStream)> entries)
        {
            using (ZipFile zip = new ZipFile())
            {
                zip.Password = password;
                foreach (var entry in entries)
                {
                    // Each stream is rewound and is read only during Save, so all of them must
                    // stay open until the archive is written.
                    if (entry.fileDataStream.CanSeek) entry.fileDataStream.Seek(0, SeekOrigin.Begin);
                    zip.AddEntry(entry.nameWithExtension, entry.fileDataStream);
                }
                zip.Save(pathToZipFile);
            }
        }

        /// <summary>
        /// A zip file, as bytes, holding the data as its one entry.
        /// </summary>
        public static byte[] CreateZipFileBytesFromBytes(byte[] data, string entryName)
        {
            return ZipData(data, entryName, null);
        }

        /// <summary>
        /// The paths of all entries of a zip file given as bytes.
        /// </summary>
        public static List<string> GetEntryPaths(byte[] zipBytes)
        {
            using (var input = new MemoryStream(zipBytes))
            using (ZipFile zip = ZipFile.Read(input))
            {
                var paths = new List<string>();
                foreach (var entry in zip.Entries)
                {
                    paths.Add(entry.FileName);
                }
                return paths;
            }
        }

        /// <summary>
        /// The data of the entry stored under the index, or null if the zip file has no such entry.
        /// </summary>
        public static byte[] ExtractEntryAsBytes(byte[] zipBytes, int entryIndex, out string entryName)
        {
            using (var input = new MemoryStream(zipBytes))
            using (MemoryStream unzipped = UnzipData(input, entryIndex, out entryName))
            {
                // A null result from UnzipData, meaning no such index, passes through as null.
                return unzipped?.ToArray();
            }
        }

        /// <summary>
        /// The data of a password-protected entry, or null if the zip file has no entry of that name.
        /// </summary>
        public static byte[] ExtractEncryptedEntryAsBytes(byte[] zipBytes, string entryName, string password)
        {
            using (var input = new MemoryStream(zipBytes))
            using (ZipFile zip = ZipFile.Read(input))
            {
                if (!zip.ContainsEntry(entryName))
                {
                    return null;
                }
                using (var output = new MemoryStream())
                {
                    // Extraction throws if the password does not match.
                    zip[entryName].ExtractWithPassword(output, password);
                    return output.ToArray();
                }
            }
        }

        /// <summary>
        /// The data of the first entry whose name matches the mask (a regular expression, case ignored),
        /// or null if none does.
        /// </summary>
        public static byte[] ExtractFirstMatchAsBytes(byte[] zipBytes, string fileNameMask)
        {
            using (var input = new MemoryStream(zipBytes))
            {
                return ExtractFirstMatchAsBytes(input, fileNameMask);
            }
        }

        public static byte[] ExtractFirstMatchAsBytes(Stream input, string fileNameMask)
        {
            // The input stream is not disposed here. The caller owns it.
            using (ZipFile zip = ZipFile.Read(input))
            {
                foreach (var entry in zip.Entries)
                {
                    if (!Regex.IsMatch(entry.FileName, fileNameMask, RegexOptions.IgnoreCase))
                        continue;

                    using (var output = new MemoryStream())
                    {
                        entry.Extract(output);
                        return output.ToArray();
                    }
                }
            }
            // Null is returned when no entry matches the mask.
            return null;
        }

        public static void DeleteCompleteDirectory(string dir, bool ignoreReadonly)
        {
            if (!ignoreReadonly)
            {
                // Directory.Delete throws on read-only files, which is why the other branch clears
                // attributes first.
                Directory.Delete(dir, true);
            }
            else
            {
                // Every file and subdirectory, at any depth, is set to Normal so that the
                // recursive delete is not blocked by read-only attributes.
                var baseDir = new DirectoryInfo(dir) {Attributes = FileAttributes.Normal};

                foreach (var info in baseDir.GetFileSystemInfos("*", SearchOption.AllDirectories))
                {
                    info.Attributes = FileAttributes.Normal;
                }

                baseDir.Delete(true);

            }
        }

    }
}
