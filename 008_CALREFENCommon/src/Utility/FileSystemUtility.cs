using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using JetBrains.Annotations;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.IO;
using CALREFEN.Common.Logging;
using Path = System.IO.Path;

namespace CALREFEN.Common.Utility
{
    /// <summary>
    /// All state is static, so the temp settings apply to every caller in the process.
    /// </summary>
    public static class FileSystemUtility
    {
        private static readonly Dictionary<char, string> InvalidePathCharacterMap;

        private static string _applicationTempSubDirectory;

        /// <summary>
        /// The map covers both invalid file-name characters and invalid path characters without
        /// duplicates, because Dictionary.Add throws on a repeated key. If building the map throws,
        /// the map stays empty or partial and encoding leaves those characters unchanged.
        /// </summary>
        static FileSystemUtility()
        {
            InvalidePathCharacterMap = new Dictionary<char, string>();
            List<char> invalideCharacters =
                new List<char>(System.IO.Path.GetInvalidFileNameChars());
            try
            {
                //
                // NOTE: This is required because the invalid names are used both when
                //       combining PATH strings. There invalid PATH characters also have
                //       to be rejected.
                //
                foreach (char ch in System.IO.Path.GetInvalidPathChars())
                    if (!invalideCharacters.Contains(ch))
                        invalideCharacters.Add(ch);

                CreateInvalidPathCharacterMap(invalideCharacters);
            }
            catch
            {
            }

            // With no sub directory, temp directories are created directly in the base temp
            // directory.
            ApplicationTempSubDirectory = null;
        }

        /// <summary>
        /// Create invalide path character map
        /// </summary>
        /// <param name="invalideCharacters"></param>
        private static void CreateInvalidPathCharacterMap(List<char> invalideCharacters)
        {
            InvalidePathCharacterMap.Clear();
            foreach (char ch in invalideCharacters)
                InvalidePathCharacterMap.Add(ch, string.Format("%{0}", ((int) ch).ToString("D3")));
        }

        /// <summary>
        /// Gets the folder path where Zenlelio stores all data to
        /// </summary>
        public static string CalraLinAppDataFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ZENLELIO");

        /// <summary>
        /// Removes all invalid characters from the supplied string.
        /// </summary>
        /// <param name="filename">The string to remove invalid file name characters from.</param>
        /// <param name="replaceChar">Character to replace removed character to make file system compatible</param>
        /// <returns>Processed string</returns>
        [NotNull]
        public static string RemoveInvalidFilePathCharacters(this string filename, string replaceChar = "")
        {
            string invalidChars = new string(System.IO.Path.GetInvalidFileNameChars()) +
                                  new string(System.IO.Path.GetInvalidPathChars());
            var regex = new Regex(string.Format("[{0}]", Regex.Escape(invalidChars)));
            return regex.Replace(filename, replaceChar);
        }

        /// <summary>
        /// Removes all invalid characters from the supplied string except Directory Separators (i.e. '\' and '/')
        /// </summary>
        /// <param name="filename">The string to remove invalid file name characters from.</param>
        /// <param name="replaceChar">Character to replace removed character to make file system compatible</param>
        /// <returns>Processed string</returns>
        [NotNull]
        public static string RemoveInvalidFilePathCharactersExceptDirectorySepatators(string filename,
            string replaceChar = "")
        {
            string invalidChars = new string(System.IO.Path.GetInvalidFileNameChars()) +
                                  new string(Path.GetInvalidPathChars());
            invalidChars = invalidChars.Replace(string.Empty + Path.DirectorySeparatorChar, string.Empty);
            invalidChars = invalidChars.Replace(string.Empty + Path.AltDirectorySeparatorChar, string.Empty);
            var regex = new Regex(string.Format("[{0}]", Regex.Escape(invalidChars)));
            return regex.Replace(filename, replaceChar);
        }

        /// <summary>
        /// Encodes full qualified file names and encodes the invalide characters
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        [NotNull]
        public static string EncodeFilename(this string filename)
        {
            var encodedFilename = filename;
            // '%' is doubled before any codes are added, so a literal '%' cannot be mistaken for a
            // "%NNN" code. DecodeFilename splits on "%%" first. Example: "a%b/c" becomes
            // "a%%b%047c".
            encodedFilename = encodedFilename.Replace("%", "%%");
            foreach (KeyValuePair<char, string> kvp in InvalidePathCharacterMap)
                encodedFilename = encodedFilename.Replace(kvp.Key.ToString(CultureInfo.InvariantCulture), kvp.Value);

            return encodedFilename;
        }

        /// <summary>
        /// Encodes full qualified file names and encodes the invalide characters
        /// </summary>
        /// <param name="filename">Full qualified path name</param>
        /// <param name="ignoreList">List of names which shouldn't be encoded</param>
        /// <returns></returns>
        [NotNull]
        public static string EncodeFilename(string filename, string[] ignoreList)
        {
            var encodedFilename = filename;
            encodedFilename = encodedFilename.Replace("%", "%%");
            // The ignore test runs against the whole, partly encoded string, once per map entry.
            // Once the string contains any ignoreList item, no further characters are encoded. A
            // null ignoreList throws.
            foreach (KeyValuePair<char, string> kvp in InvalidePathCharacterMap)
                if (!ignoreList.Any(item2Ignore => encodedFilename.Contains(item2Ignore)))
                    encodedFilename =
                        encodedFilename.Replace(kvp.Key.ToString(CultureInfo.InvariantCulture), kvp.Value);

            return encodedFilename;
        }

        /// <summary>
        /// Decodes encoded filenames promormed by <see cref="EncodeFilename(System.String)"/>
        /// </summary>
        /// <param name="encodedFilename"></param>
        /// <returns></returns>
        [NotNull]
        public static string DecodeFilename(string encodedFilename)
        {
            // The input is split on "%%" so that each segment's "%NNN" codes are restored on their
            // own. The segments are then joined with a single '%'. Example: "a%%b%047c" gives "a"
            // and "b/c", which join to "a%b/c".
            List<string> splittedEncoded = new List<string>();
            int index = 0;
            string filename;
            for (int i = 0; i < encodedFilename.Length; i++)
            {
                // A lone '%' that is not followed by '%' stays in its segment and is read as part
                // of a code.
                if (encodedFilename[i].Equals('%') && (encodedFilename.Length > i + 1))
                    if (encodedFilename[i + 1].Equals('%'))
                    {
                        splittedEncoded.Add(encodedFilename.Substring(index, i - index));
                        i++;
                        index = i + 1;
                        // A trailing "%%" adds an empty last segment, so the rejoined string ends
                        // with '%'.
                        if (index == encodedFilename.Length)
                            splittedEncoded.Add(string.Empty);
                    }
            }

            if (index < encodedFilename.Length)
                splittedEncoded.Add(encodedFilename.Substring(index));

            for (int i = 0; i < splittedEncoded.Count; i++)
                foreach (KeyValuePair<char, string> kvp in InvalidePathCharacterMap)
                    splittedEncoded[i] = splittedEncoded[i].Replace(kvp.Value,
                        kvp.Key.ToString(CultureInfo.InvariantCulture));

            filename = splittedEncoded[0];
            for (int i = 1; i < splittedEncoded.Count; i++)
                filename = string.Format("{0}%{1}", filename, splittedEncoded[i]);

            return filename;
        }

        /// <summary>
        /// Creates a temporary directory in a directory the caller has write access to
        /// </summary>
        /// <param name="prefix"></param>
        /// <returns>Path of the created temp directory</returns>
        [NotNull]
        public static string CreateTempDirectory(string prefix = "")
        {
            string tempDirPath;
            string applicationTempDir = GetTempDir();

            // loop until a none existing directory was found
            do
            {
                // New GUIDs are tried until the path does not exist. CreateDirectory also creates
                // the sub directory if it is missing.
                if (string.IsNullOrWhiteSpace(ApplicationTempSubDirectory))
                    tempDirPath = Path.Combine(applicationTempDir, prefix + Guid.NewGuid());
                else
                    tempDirPath = Path.Combine(applicationTempDir, ApplicationTempSubDirectory, prefix + Guid.NewGuid());
            } while (Directory.Exists(tempDirPath));

            Directory.CreateDirectory(tempDirPath);
            return tempDirPath;
        }

        /// <summary>
        /// Deletes application tempoerary directory
        /// </summary>
        public static void DeleteApplicationTempDirectory()
        {
            // Without a sub directory the target would be the base temp directory itself, so the
            // call is refused.
            if (string.IsNullOrWhiteSpace(ApplicationTempSubDirectory))
                throw new NotSupportedException("Application temporary sub directory not defined.");

            // Failures are logged as warnings and not rethrown, so the directory may be left
            // partly deleted.
            try
            {
                string tempDirPath = Path.Combine(GetTempDir(), ApplicationTempSubDirectory);
                if (Directory.Exists(tempDirPath))
                {
                    ClearDirectoryRecursivly(tempDirPath);
                    Logger.Trace("ZENLELIO", "Deleted application temp directory: '" + tempDirPath + "'");
                }
            }
            catch (Exception ex)
            {
                Logger.Warning(ex);
            }
        }

        /// <summary>
        /// Clears all contents of a directory (i.e. subdirectories containing subdirectories or files)
        /// </summary>
        /// <param name="directoryPath">Directory to be cleared</param>
        public static void ClearDirectoryRecursivly(string directoryPath)
        {
            // Attributes are reset to Normal first so that read-only files and directories can be
            // removed.
            CalrefenFile.SetAttributes(directoryPath, FileAttributes.Normal);

            string[] files = Directory.GetFiles(directoryPath);
            string[] subDirectories = Directory.GetDirectories(directoryPath);

            foreach (string file in files)
            {
                CalrefenFile.SetAttributes(file, FileAttributes.Normal);
                CalrefenFile.Delete(file);
            }

            foreach (string subDirectory in subDirectories)
                ClearDirectoryRecursivly(subDirectory);

            // The non-recursive delete succeeds only because the files and subdirectories were
            // removed above.
            Directory.Delete(directoryPath, false);
        }

        /// <summary>
        /// Clears all contents of a single directory (i.e. subdirectories or files)
        /// </summary>
        /// <param name="directoryPath">Directory to be cleared</param>
        public static void ClearDirectory(string directoryPath)
        {
            // A missing directory is a no-op. The directory itself is kept and only its contents
            // are removed.
            if (!Directory.Exists(directoryPath))
                return;

            var directory = new DirectoryInfo(directoryPath);

            // Read-only flags are cleared across the whole tree before deleting, because deleting
            // read-only entries can fail.
            foreach (FileSystemInfo info in directory.GetFileSystemInfos("*", SearchOption.AllDirectories))
                info.Attributes = FileAttributes.Normal;

            foreach (FileInfo file in directory.GetFiles())
                file.Delete();

            foreach (DirectoryInfo subDirectory in directory.GetDirectories())
                subDirectory.Delete(true);
        }

        /// <summary>
        /// Null means GetTempDir uses the system temp path.
        /// </summary>
        public static string ApplicationTempBaseDirectory { get; set; }

        public static string ApplicationTempSubDirectory
        {
            get => _applicationTempSubDirectory;
            set
            {
                // An empty or whitespace value is stored as given and means no sub directory.
                // Otherwise invalid characters, including both separators, are stripped, so the
                // sub directory is always a single level ("My/App" becomes "MyApp"). A value made
                // only of invalid characters throws.
                if (string.IsNullOrWhiteSpace(value))
                    _applicationTempSubDirectory = value;
                else
                {
                    _applicationTempSubDirectory = RemoveInvalidFilePathCharacters(value, "");
                    if (string.IsNullOrWhiteSpace(_applicationTempSubDirectory))
                        throw new ArgumentException(
                            "Specified application sub directory consists of invalid path characters");
                }
            }
        }

        /// <summary>
        /// Writes content to a textfile within the specified temp directory
        /// </summary>
        /// <param name="fileName">Name of the temp file</param>
        /// <param name="content">Content of the temp file</param>
        /// <returns>Path of the created temp file</returns>
        public static string WriteToTempFile(string fileName, string content)
        {
            // The file goes into the base temp directory, never into ApplicationTempSubDirectory.
            string tempFilePath = Path.Combine(GetTempDir(), fileName);
            CalrefenFile.WriteAllText(tempFilePath, content);
            return tempFilePath;
        }

        /// <summary>
        /// Derives an unqiue file path by appending suffixes based on existing file paths.
        /// </summary>
        /// <param name="filepath">Base file path which is checkted for existance</param>
        /// <returns>Derived non existing file path</returns>
        [NotNull]
        public static string DeriveUniqueFilePath(string filepath)
        {
            if (!CalrefenFile.Exists(filepath))
                return filepath;

            string path = Path.GetDirectoryName(filepath);
            string extension = Path.GetExtension(filepath);
            string filename = Path.GetFileNameWithoutExtension(filepath);
            // Numbering starts at 2: "log.txt" becomes "log (2).txt", then "log (3).txt".
            int i = 2;
            while (true)
            {
                // Path.GetDirectoryName returns null for a root path, and "" keeps Path.Combine
                // from throwing.
                string p = Path.Combine(path ?? "",
                    filename + " (" + i.ToString(CultureInfo.InvariantCulture) + ")" + extension);
                if (!CalrefenFile.Exists(p))
                    return p;

                i++;
            }
        }

        /// <summary>
        /// Derives a file path which is not existing by appending suffixes to the given one.
        /// </summary>
        /// <param name="directoryPath">Base filepath to operate on</param>
        /// <returns>Derived directory path</returns>
        [NotNull]
        public static string DeriveUniqueDirectoryPath(string directoryPath)
        {
            if (!Directory.Exists(directoryPath))
                return directoryPath;

            int i = 2;
            while (true)
            {
                // The suffix goes after the whole path: "C:\Data\Run" becomes "C:\Data\Run (2)".
                string p = directoryPath + " (" + i.ToString(CultureInfo.InvariantCulture) + ")";
                if (!Directory.Exists(p))
                    return p;

                i++;
            }
        }

        /// <summary>
        /// Get a Timestring formatted as follows: "dd:mm:yyyy hh:mm:ss:ms"
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        [NotNull]
        public static string GetFullFormatedTimestampString(DateTime dateTime)
        {
            // Day comes before month. Every field is zero-padded, with the year to four digits and
            // milliseconds to three.
            return string.Format("{0:D2}:{1:D2}:{2:D4} {3:D2}:{4:D2}:{5:D2}:{6:D3}", dateTime.Day, dateTime.Month,
                dateTime.Year, dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Millisecond);
        }

        /// <summary>
        /// Get a Timestring formatted as follows: "yyyy-mm-dd_hh-mm-ss-ms"
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        [NotNull]
        public static string GetFileTimestampString(DateTime dateTime)
        {
            // Only '-' and '_' are used, so the result is valid in file names. Fixed widths with
            // the year first make the text sort in time order.
            return string.Format("{0:D4}-{1:D2}-{2:D2}_{3:D2}-{4:D2}-{5:D2}-{6:D3}", dateTime.Year, dateTime.Month,
                dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Millisecond);
        }

        /// <summary>
        /// Get or creates folder path for device data.
        /// </summary>
        /// <param name="serialNumber">Serial Number of Device</param>
        /// <returns>Path of the data directory</returns>
        [NotNull]
        public static string GetDeviceDataDir(string serialNumber)
        {
            // Invalid characters are stripped, so "A/B" and "AB" share a directory. An
            // ArgumentException is thrown when nothing is left after stripping.
            string sn = RemoveInvalidFilePathCharacters(serialNumber, "");
            if (string.IsNullOrEmpty(sn))
                throw new ArgumentException();

            string devicePath = Path.Combine(CalraLinAppDataFolder, "CALREFEN", "Devices", "SN" + sn);
            // CreateDirectory does nothing when the directory already exists, so repeated calls
            // return the same path.
            Directory.CreateDirectory(devicePath);
            return devicePath;
        }

        /// <summary>
        /// Returns a random file path in the current temporary directory (<see cref="GetTempDir" />).
        /// </summary>
        /// <returns>Generated file path</returns>
        [NotNull]
        public static string GetTempFileName()
        {
            // Only a name is generated; no file is created.
            return Path.Combine(GetTempDir(), Path.GetRandomFileName());
        }

        /// <summary>
        /// Get temporary directory.
        /// </summary>
        /// <returns>Existing temporary directory path</returns>
        [NotNull]
        public static string GetTempDir()
        {
            // Select path temp path
            string tempPath = ApplicationTempBaseDirectory ?? System.IO.Path.GetTempPath();

            // Make sure that there are chances to get a valid temp directory
            // Should never happen but it must be ensured
            if (string.IsNullOrWhiteSpace(tempPath))
                tempPath = Path.Combine(
                    Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)), "temp");

            // The base temp directory is created if it is absent, so callers always receive an
            // existing path.
            if (!Directory.Exists(tempPath))
                Directory.CreateDirectory(tempPath);

            return tempPath;
        }

        public static void CopyDirectory(string sourceDirName, string destDirName, bool copySubDirs = true,
            bool throwIfSourceDirDoesNotExits = true)
        {
            var dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                if (throwIfSourceDirDoesNotExits)
                    throw new DirectoryNotFoundException(
                        "Source directory does not exist or could not be found: " + sourceDirName);
                return;
            }

            // The subdirectory list is read before the destination is created. A new destination
            // inside the source is therefore not copied into itself.
            var dirs = dir.GetDirectories();
            if (!Directory.Exists(destDirName))
                Directory.CreateDirectory(destDirName);

            foreach (FileInfo file in dir.GetFiles())
            {
                var tempPath = Path.Combine(destDirName, file.Name);
                // overwrite is false, so a file that already exists at the target makes CopyTo
                // throw an IOException.
                file.CopyTo(tempPath, false);
            }

            if (copySubDirs)
                foreach (DirectoryInfo subdir in dirs)
                {
                    var tempPath = Path.Combine(destDirName, subdir.Name);
                    // Recursive calls always copy subdirectories and always throw on a missing
                    // source, whatever the caller passed.
                    CopyDirectory(subdir.FullName, tempPath, true);
                }
        }

        /// <summary>
        /// Append '\' to path if not available yet
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string AppendBackSlash(string path)
        {
            // Determin all accepted path separators
            string separatorA = System.IO.Path.DirectorySeparatorChar.ToString();
            // The separator appended is the one the path already uses. On Windows, "C:/x" becomes
            // "C:/x/" and "C:\x" becomes "C:\x\". A path containing '/' gets '/'. Trailing
            // whitespace is trimmed first.
            string separatorB = System.IO.Path.AltDirectorySeparatorChar.ToString();

            // Trim any trailing spaces
            path = path.TrimEnd();

            // return unmodified path if it ends with any of the accepted path separator
            if (path.EndsWith(separatorA) || path.EndsWith(separatorB))
                return path;
            // check if B path separator is used and in use
            if (path.Contains(separatorB))
                return path + separatorB;

            // default to A path separator
            return path + separatorA;
        }

        /// <summary>
        /// Deletes a directory with all its contents, optionally resetting read-only attributes first.
        /// </summary>
        public static void DeleteCompleteDirectory(string dir, bool ignoreReadonly)
        {
            // Without ignoreReadonly, a read-only entry can make the recursive delete throw.
            if (!ignoreReadonly)
            {
                Directory.Delete(dir, true);
                return;
            }

            // The root's own attributes are reset here because GetFileSystemInfos covers only its
            // descendants.
            var directory = new DirectoryInfo(dir) {Attributes = FileAttributes.Normal};

            foreach (FileSystemInfo info in directory.GetFileSystemInfos("*", SearchOption.AllDirectories))
                info.Attributes = FileAttributes.Normal;

            directory.Delete(true);
        }

        /// <summary>
        /// Serial number of the volume whose root is the given drive letter, as the platform's
        /// implementation reads it.
        /// </summary>
        public static string GetVolumeSerial(char root)
        {
            return PlatformSpecificImplementationRegistry.Get<IFileSystemUtilityPlatformSpecifics>().GetVolumeSerial(root);
        }

        /// <summary>
        /// Gives everyone full control of the directory, as the platform's implementation does it.
        /// </summary>
        public static void SetFullControlRightsToDirectory(string directory)
        {
            PlatformSpecificImplementationRegistry.Get<IFileSystemUtilityPlatformSpecifics>().SetFullControlRightsToDirectory(directory);
        }

        /// <summary>
        /// Folder of the program's entry assembly (of the calling assembly where there is none).
        /// </summary>
        public static string GetEntryAssemblyPath()
        {
            return Path.GetDirectoryName((System.Reflection.Assembly.GetEntryAssembly() ?? System.Reflection.Assembly.GetCallingAssembly()).Location);
        }

        /// <summary>
        /// Get the relative path from one path to another
        /// User must ensure that path is not already relative to relativeTo and relative to
        /// is a full qualified path
        /// </summary>
        /// <param name="relativeTo">Path from which relative path is determined</param>
        /// <param name="path">Path to make relative</param>
        /// <returns></returns>
        [NotNull]
        public static string GetRelativePath(string relativeTo, string path)
        {
            // The trailing separator makes relativeTo a directory URI. Without it, MakeRelativeUri
            // treats the last segment as a file. The result uses '/' and URI escaping: relativeTo
            // "C:\a" with path "C:\a\b c\d.txt" gives "b%20c/d.txt".
            if (!relativeTo.EndsWith(Path.DirectorySeparatorChar.ToString()) &&
                !relativeTo.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                relativeTo += Path.DirectorySeparatorChar;

            var ToUri = new Uri(Path.GetFullPath(relativeTo));
            var FromUri = new Uri(Path.GetFullPath(path));
            Uri relativeUri = ToUri.MakeRelativeUri(FromUri);
            return relativeUri.ToString();
        }
    }
}
