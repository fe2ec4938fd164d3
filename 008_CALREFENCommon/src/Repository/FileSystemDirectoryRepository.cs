/*
 * Implements IDirectoryRepository on one absolute directory on disk, creating that directory when
 * needed. Every name passed in is combined with this root, and the listings return bare names with
 * the root stripped off. Operations that need an existing entry resolve it through GetPath, which
 * throws ArgumentException when no file or directory of that name exists; Write and the rename
 * destinations only combine paths. Before moving, the renames delete a different entry already at
 * the destination. They use IsSameEntry so that a case-only rename on a case-insensitive file
 * system is not taken for a clash.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CALREFEN.Common.IO;
using CALREFEN.Common.Logging;

namespace CALREFEN.Common.Repository
{
    public class FileSystemDirectoryRepository : IDirectoryRepository
    {
        public FileSystemDirectoryRepository(string directoryPath)
        {
            // Resolving to a full path once keeps GetFilename's prefix stripping in line with the
            // paths enumerated under this root. CreateDirectory also creates any missing parent
            // directories.
            _directoryPath = Path.GetFullPath(directoryPath);
            if (!Directory.Exists(_directoryPath))
            {
                Directory.CreateDirectory(_directoryPath);
            }
        }

        public IDirectoryRepository CreateRepository(string directory)
        {
            EnsureIsNotNullOrEmpty(nameof(directory), directory);
            // With this class, creating the child repository creates the subdirectory on disk at
            // once.
            return new FileSystemDirectoryRepository(Path.Combine(_directoryPath, directory));
        }

        public string GetPath()
        {
            return _directoryPath;
        }

        public string GetPath(string fileOrDirectory)
        {
            EnsureIsNotNullOrEmpty(nameof(fileOrDirectory), fileOrDirectory);
            if ((!ExistsFile(fileOrDirectory)) && (!ExistsDirectory(fileOrDirectory)))
            {
                throw new ArgumentException("File or directory '" + fileOrDirectory + "' doesn't exist in the directory '" + _directoryPath + "'!", nameof(fileOrDirectory));
            }
            return GetFileSystemPath(fileOrDirectory);
        }

        public IEnumerable<string> GetFiles()
        {
            return Directory.EnumerateFiles(_directoryPath).Select(GetFilename);
        }

        public IEnumerable<string> GetFiles(string searchPattern)
        {
            return Directory.EnumerateFiles(_directoryPath, searchPattern).Select(GetFilename);
        }

        public IEnumerable<string> GetDirectories()
        {
            return Directory.EnumerateDirectories(_directoryPath).Select(GetFilename);
        }

        public IEnumerable<string> GetDirectories(string searchPattern)
        {
            return Directory.EnumerateDirectories(_directoryPath, searchPattern).Select(GetFilename);
        }

        public bool ExistsFile(string file)
        {
            if (string.IsNullOrEmpty(file))
            {
                return false;
            }
            return CalrefenFile.Exists(GetFileSystemPath(file));
        }

        public bool ExistsDirectory(string directory)
        {
            if (string.IsNullOrEmpty(directory))
            {
                return false;
            }
            return Directory.Exists(GetFileSystemPath(directory));
        }

        public Stream Read(string file)
        {
            EnsureIsNotNullOrEmpty(nameof(file), file);
            if (!ExistsFile(file))
            {
                // Logs the files that do exist before throwing, so the log shows which names would
                // have matched.
                Logger.Information("File '" + file + "' doesn't exist in directory '" + _directoryPath + "'. Available files:" + Environment.NewLine + string.Join(Environment.NewLine, GetFiles()), false);
                throw new ArgumentException("File '" + file + "' doesn't exist in directory '" + _directoryPath + "'!");
            }
            return CalrefenFile.OpenRead(GetPath(file));
        }

        public Stream Write(string file)
        {
            EnsureIsNotNullOrEmpty(nameof(file), file);
            // FileMode.Create truncates an existing file or creates a new one, and FileShare.Read
            // lets others read the file while the stream is open.
            return CalrefenFile.Open(GetFileSystemPath(file), FileMode.Create, FileAccess.Write, FileShare.Read, FileOptions.None);
        }

        public void DeleteFile(string file)
        {
            EnsureIsNotNullOrEmpty(nameof(file), file);
            // Going through GetPath means that deleting a missing file throws ArgumentException.
            CalrefenFile.Delete(GetPath(file));
        }

        public void DeleteDirectory(string directory)
        {
            EnsureIsNotNullOrEmpty(nameof(directory), directory);
            try
            {
                // Deletes recursively. On any failure it logs and tries exactly once more, and an
                // exception from the second attempt propagates to the caller.
                Directory.Delete(GetPath(directory), true);
            }
            catch (Exception exception)
            {
                Logger.Error("Error deleting directory " + directory + ", doing one more try: " + exception.Message);
                Directory.Delete(GetPath(directory), true);
            }
        }

        public void RenameFile(string sourceFile, string destinationFile)
        {
            EnsureIsNotNullOrEmpty(nameof(sourceFile), sourceFile);
            EnsureIsNotNullOrEmpty(nameof(destinationFile), destinationFile);
            var sourceFilePath = GetPath(sourceFile);
            var destinationFilePath = GetFileSystemPath(destinationFile);
            // Only identical strings end the rename early. The comparison is ordinal, so renaming
            // "a.txt" to "A.txt" goes on to the steps below.
            if (string.Equals(sourceFilePath, destinationFilePath, StringComparison.Ordinal))
            {
                return;
            }
            // Example: renaming a.txt to A.txt on a case-insensitive disk finds the destination
            // present, but IsSameEntry reports a single entry, so the source itself is not deleted
            // before the move.
            if (CalrefenFile.Exists(destinationFilePath) && !IsSameEntry(sourceFilePath, destinationFilePath))
            {
                CalrefenFile.Delete(destinationFilePath);
            }
            CalrefenFile.Move(sourceFilePath, destinationFilePath);
        }

        public void RenameDirectory(string sourceDirectory, string destinationDirectory)
        {
            EnsureIsNotNullOrEmpty(nameof(sourceDirectory), sourceDirectory);
            EnsureIsNotNullOrEmpty(nameof(destinationDirectory), destinationDirectory);
            var sourceDirPath = GetPath(sourceDirectory);
            var destinationDirPath = GetFileSystemPath(destinationDirectory);
            if (string.Equals(sourceDirPath, destinationDirPath, StringComparison.Ordinal))
            {
                return;
            }
            // Uses the same guard as RenameFile; a different directory already at the destination
            // is removed with all of its contents.
            if (Directory.Exists(destinationDirPath) && !IsSameEntry(sourceDirPath, destinationDirPath))
            {
                Directory.Delete(destinationDirPath, true);
            }
            Directory.Move(sourceDirPath, destinationDirPath);
        }

        public override string ToString()
        {
            return _directoryPath;
        }

        private static void EnsureIsNotNullOrEmpty(string parameter, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                // An empty string raises ArgumentNullException as well.
                throw new ArgumentNullException(parameter, "Parameter '" + value + "' is not a valid file or directory name!");
            }
        }

        private string GetFileSystemPath(string path)
        {
            // Path.Combine returns the second argument unchanged when it is an absolute path, so
            // such a name is not placed under the root.
            return Path.Combine(_directoryPath, path);
        }

        /// <summary>
        /// Checks whether two paths refer to the same file system entry.
        /// </summary>
        private static bool IsSameEntry(string sourcePath, string destinationPath)
        {
            string source = Path.GetFullPath(sourcePath);
            string destination = Path.GetFullPath(destinationPath);
            if (string.Equals(source, destination, StringComparison.Ordinal))
            {
                return true;
            }
            // Paths that differ by more than letter case are always different entries.
            if (!string.Equals(source, destination, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            // Names differing only in case are one entry unless the parent lists both separately.
            string[] entries = Directory.GetFileSystemEntries(Path.GetDirectoryName(destination));
            // On a case-sensitive file system both spellings can exist side by side. Only when the
            // parent lists both spellings exactly are they two entries; otherwise one spelling
            // reaches the other's entry.
            return !(entries.Contains(source, StringComparer.Ordinal) && entries.Contains(destination, StringComparer.Ordinal));
        }

        private string GetFilename(string filePath)
        {
            // Removes every occurrence of the root and then every separator. The listings are
            // non-recursive, so they only pass direct children here.
            return filePath.Replace(_directoryPath, string.Empty).Replace(Path.DirectorySeparatorChar.ToString(), string.Empty);
        }

        /// <summary>
        /// Absolute root path, fixed at construction.
        /// </summary>
        private readonly string _directoryPath;
    }
}
