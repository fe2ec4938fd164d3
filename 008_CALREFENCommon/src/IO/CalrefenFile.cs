/*
 * Routes the framework's file access through stateless static forwards, giving callers one entry
 * point instead of System.IO. Most members pass their arguments unchanged to the matching File
 * method, so exceptions, encodings and sharing follow that method. The Open overload with
 * FileOptions builds a FileStream itself, SetIsReadOnly goes through FileInfo, and OpenWriteText
 * first creates the target folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CALREFEN.Common.IO
{
    /// <summary>
    /// The file operations the framework uses, in one place. Each call goes to System.IO.File;
    /// OpenWriteText also creates the missing folders of the path.
    /// </summary>
    public static class CalrefenFile
    {
        /// <summary>
        /// File.Exists returns false instead of throwing for a null, empty or invalid path, or when
        /// access is denied, so false does not prove the file is absent.
        /// </summary>
        public static bool Exists(string path) => File.Exists(path);

        public static void Delete(string path) => File.Delete(path);

        /// <summary>
        /// Throws IOException when the destination already exists; the overload with overwrite set
        /// to true replaces it.
        /// </summary>
        public static void Copy(string sourceFileName, string destFileName) => File.Copy(sourceFileName, destFileName);

        public static void Copy(string sourceFileName, string destFileName, bool overwrite) => File.Copy(sourceFileName, destFileName, overwrite);

        public static void Move(string sourceFileName, string destFileName) => File.Move(sourceFileName, destFileName);

        /// <summary>
        /// An existing file is truncated to zero length.
        /// </summary>
        public static FileStream Create(string path) => File.Create(path);

        public static StreamWriter CreateText(string path) => File.CreateText(path);

        public static StreamWriter AppendText(string path) => File.AppendText(path);

        public static FileStream Open(string path, FileMode mode) => File.Open(path, mode);

        public static FileStream Open(string path, FileMode mode, FileAccess access) => File.Open(path, mode, access);

        public static FileStream Open(string path, FileMode mode, FileAccess access, FileShare share) => File.Open(path, mode, access, share);

        /// <summary>
        /// Passes a 4096-byte buffer size so that options such as WriteThrough or DeleteOnClose
        /// reach the stream.
        /// </summary>
        public static FileStream Open(string path, FileMode mode, FileAccess access, FileShare share, FileOptions options) =>
            new FileStream(path, mode, access, share, 4096, options);

        public static FileStream OpenRead(string path) => File.OpenRead(path);

        public static StreamReader OpenText(string path) => File.OpenText(path);

        /// <summary>
        /// Does not truncate: writing 3 bytes to a 10-byte file leaves bytes 4 to 10 in place.
        /// </summary>
        public static FileStream OpenWrite(string path) => File.OpenWrite(path);

        /// <summary>
        /// Opens a text writer on the path, appending or overwriting, in the given encoding
        /// (UTF-8 without BOM if none).
        /// </summary>
        public static StreamWriter OpenWriteText(string path, bool openAppend = false, Encoding encoding = null)
        {
            // A bare name like run.log gives an empty directory and a root gives null, so no
            // folder is created; C:\logs\a\run.log gives C:\logs\a, and CreateDirectory builds
            // each missing level.
            string directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
            // UTF8Encoding(false) writes no byte-order mark; openAppend false truncates an
            // existing file.
            return new StreamWriter(path, openAppend, encoding ?? new UTF8Encoding(false));
        }

        public static byte[] ReadAllBytes(string path) => File.ReadAllBytes(path);

        public static string[] ReadAllLines(string path) => File.ReadAllLines(path);

        public static string ReadAllText(string path) => File.ReadAllText(path);

        public static string ReadAllText(string path, Encoding encoding) => File.ReadAllText(path, encoding);

        public static void WriteAllBytes(string path, byte[] bytes) => File.WriteAllBytes(path, bytes);

        public static void WriteAllLines(string path, IEnumerable<string> contents) => File.WriteAllLines(path, contents);

        public static void WriteAllText(string path, string contents) => File.WriteAllText(path, contents);

        public static void WriteAllText(string path, string contents, Encoding encoding) => File.WriteAllText(path, contents, encoding);

        public static void AppendAllText(string path, string contents) => File.AppendAllText(path, contents);

        public static void AppendAllLines(string path, IEnumerable<string> contents) => File.AppendAllLines(path, contents);

        /// <summary>
        /// Replaces the whole attribute set, so passing ReadOnly alone clears Hidden or Archive.
        /// </summary>
        public static void SetAttributes(string path, FileAttributes fileAttributes) => File.SetAttributes(path, fileAttributes);

        /// <summary>
        /// Sets or clears the read-only attribute, keeping the other attributes.
        /// </summary>
        public static void SetIsReadOnly(string path, bool isReadOnly) => new FileInfo(path).IsReadOnly = isReadOnly;

        public static DateTime GetCreationTimeUtc(string path) => File.GetCreationTimeUtc(path);

        public static void SetLastWriteTimeUtc(string path, DateTime lastWriteTimeUtc) => File.SetLastWriteTimeUtc(path, lastWriteTimeUtc);
    }
}
