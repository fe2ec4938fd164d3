using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CALREFEN.Toolkit.Storage
{
    /// <summary>
    /// Defines an abstraction of a <see cref="IDirectoryRepository"/> based on the file system.
    /// </summary>
    public class FileSystemDirectoryRepository : IDirectoryRepository
    {
        /// <summary>
        /// Root directory of this repository.
        /// </summary>
        private readonly string _directoryPath;

        /// <summary>
        /// Create a new <see cref="FileSystemDirectoryRepository"/> instance with the specified directory path.
        /// </summary>
        /// <param name="directoryPath">The directory path of the repository.</param>
        internal FileSystemDirectoryRepository(string directoryPath)
        {
            // The path is made absolute, so relative paths depend on the current directory at
            // construction time. The directory is created if it is missing.
            _directoryPath = Path.GetFullPath(directoryPath);
            if (!Directory.Exists(_directoryPath))
            {
                Directory.CreateDirectory(_directoryPath);
            }
        }

        /// <summary>
        /// Determines the <see cref="IDirectoryRepository"/> stored in the directory.
        /// </summary>
        /// <param name="directory">The name of the directory.</param>
        /// <returns>Returns created <see cref="IDirectoryRepository"/>.</returns>
        public IDirectoryRepository CreateRepository(string directory)
        {
            // Passing an existing or a new subdirectory name gives the same result, because the
            // constructor creates the folder.
            EnsureIsNotNullOrEmpty(directory);

            return new FileSystemDirectoryRepository(Path.Combine(_directoryPath, directory));
        }

        /// <summary>
        /// Gets the path of the current <see cref="FileSystemDirectoryRepository"/>.
        /// </summary>
        /// <returns>Returns the path of the <see cref="FileSystemDirectoryRepository"/>.</returns>
        public string GetPath()
        {
            return _directoryPath;
        }

        /// <summary>
        /// Gets path of file.
        /// </summary>
        /// <param name="fileOrDirectory">The name of the file.</param>
        public string GetPath(string fileOrDirectory)
        {
            EnsureIsNotNullOrEmpty(fileOrDirectory);

            // The name must already exist as either a file or a directory, so GetPath cannot be
            // used for new names.
            if (!ExistsFile(fileOrDirectory) && !ExistsDirectory(fileOrDirectory))
            {
                throw new ArgumentException(
                    "File or directory '" + fileOrDirectory + "' doesn't exist in the directory '" + _directoryPath + "!", "fileOrDirectory");
            }

            return GetFileSystemPath(fileOrDirectory);
        }

        /// <summary>
        /// Gets the stored file names.
        /// </summary>
        /// <returns>Returns a <see cref="IEnumerable{T}"/> of file names.</returns>
        public IEnumerable<string> GetFiles()
        {
            // Only the top level is listed, and entries are returned as bare names relative to
            // this repository.
            return Directory.EnumerateFiles(_directoryPath).Select(GetFilename);
        }

        /// <summary>
        /// Gets the stored file names that match a given search pattern, e.g. "*.png".
        /// </summary>
        /// <param name="searchPattern">The pattern to be matched, e.g. "*.png."</param>
        /// <returns>Returns a <see cref="IEnumerable{T}"/> of file names.</returns>
        public IEnumerable<string> GetFiles(string searchPattern)
        {
            return Directory.EnumerateFiles(_directoryPath, searchPattern).Select(GetFilename);
        }

        /// <summary>
        /// Gets the stored directory names.
        /// </summary>
        /// <returns>Returns a <see cref="IEnumerable{T}"/> of directory names.</returns>
        public IEnumerable<string> GetDirectories()
        {
            return Directory.EnumerateDirectories(_directoryPath).Select(GetFilename);
        }

        /// <summary>
        /// Gets the stored directory names.
        /// </summary>
        /// <param name="searchPattern">The pattern to be matched, e.g. "b*."</param>
        /// <returns>Returns a <see cref="IEnumerable{T}"/> of directory names.</returns>
        public IEnumerable<string> GetDirectories(string searchPattern)
        {
            return Directory.EnumerateDirectories(_directoryPath, searchPattern).Select(GetFilename);
        }

        /// <summary>
        /// Checks whether the file exists.
        /// </summary>
        /// <param name="file">The file to be checked.</param>
        /// <returns>Returns <c>true</c> if the file exists, otherwise <c>false</c>.</returns>
        public bool ExistsFile(string file)
        {
            if (string.IsNullOrEmpty(file))
            {
                return false;
            }

            // An absolute path in the name makes Path.Combine ignore the root.
            return File.Exists(GetFileSystemPath(file));
        }

        /// <summary>
        /// Checks whether the directory exists.
        /// </summary>
        /// <param name="directory">The directory to be checked.</param>
        /// <returns>Returns <c>true</c> if the directory exists, otherwise <c>false</c>.</returns>
        public bool ExistsDirectory(string directory)
        {
            if (string.IsNullOrEmpty(directory))
            {
                return false;
            }

            return Directory.Exists(GetFileSystemPath(directory));
        }

        /// <summary>
        /// Opens a <see cref="Stream"/> for reading a file.
        /// </summary>
        /// <param name="file">The name of the file.</param>
        /// <returns>Returns <see cref="Stream"/>.</returns>
        public Stream Read(string file)
        {
            EnsureIsNotNullOrEmpty(file);

            if (!ExistsFile(file))
            {
                throw new ArgumentException("File '" + file + "' doesn't exist in the directory '" + _directoryPath + "!", "file");
            }

            // FileShare.Read lets other readers open the file at the same time, but not writers.
            return new FileStream(GetPath(file), FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        /// <summary>
        /// Opens a <see cref="Stream"/> for writing a file.
        /// </summary>
        /// <param name="file">The name of the file.</param>
        /// <returns>Returns <see cref="Stream"/>.</returns>
        public Stream Write(string file)
        {
            EnsureIsNotNullOrEmpty(file);

            // FileMode.Create truncates an existing file, and the name need not exist beforehand.
            return new FileStream(GetFileSystemPath(file), FileMode.Create, FileAccess.Write, FileShare.Read);
        }

        /// <summary>
        /// Deletes a file in the directory.
        /// </summary>
        /// <param name="file">The name of the file to delete.</param>
        public void DeleteFile(string file)
        {
            EnsureIsNotNullOrEmpty(file);

            // GetPath throws ArgumentException if the file is missing, so deleting a missing file
            // is not silent.
            File.Delete(GetPath(file));
        }

        /// <summary>
        /// Deletes a directory and all it's items.
        /// </summary>
        /// <param name="directory">The name of the directory to delete.</param>
        public void DeleteDirectory(string directory)
        {
            EnsureIsNotNullOrEmpty(directory);

            // The directory is deleted recursively, with everything it contains.
            Directory.Delete(GetPath(directory), true);
        }

        /// <summary>
        /// Renames a file in the directory.
        /// </summary>
        /// <param name="sourceFile">The name of the file to rename.</param>
        /// <param name="destinationFile">The new name of the file.</param>
        public void RenameFile(string sourceFile, string destinationFile)
        {
            EnsureIsNotNullOrEmpty(sourceFile);
            EnsureIsNotNullOrEmpty(destinationFile);

            string sourcePath = GetPath(sourceFile);
            string destinationPath = GetFileSystemPath(destinationFile);
            if (string.Equals(sourcePath, destinationPath, StringComparison.Ordinal))
            {
                return;
            }
            // An existing destination is deleted before the move, because File.Move does not
            // overwrite.
            if (File.Exists(destinationPath) && !IsSameEntry(sourcePath, destinationPath))
            {
                File.Delete(destinationPath);
            }
            File.Move(sourcePath, destinationPath);
        }

        /// <summary>
        /// Renames a directory in the directory.
        /// </summary>
        /// <param name="sourceDirectory">The name of the directory to rename.</param>
        /// <param name="destinationDirectory">The new name of the directory.</param>
        public void RenameDirectory(string sourceDirectory, string destinationDirectory)
        {
            EnsureIsNotNullOrEmpty(sourceDirectory);
            EnsureIsNotNullOrEmpty(destinationDirectory);

            string sourcePath = GetPath(sourceDirectory);
            string destinationPath = GetFileSystemPath(destinationDirectory);
            if (string.Equals(sourcePath, destinationPath, StringComparison.Ordinal))
            {
                return;
            }
            // An existing destination directory and all of its contents are deleted first.
            if (Directory.Exists(destinationPath) && !IsSameEntry(sourcePath, destinationPath))
            {
                Directory.Delete(destinationPath, true);
            }
            Directory.Move(sourcePath, destinationPath);
        }

        /// <summary>
        /// Gets string representation of the current <see cref="IDirectoryRepository"/>.
        /// </summary>
        public override string ToString()
        {
            return _directoryPath;
        }

        /// <summary>
        /// Checks whether the passed input parameter is not null or empty and throws
        /// <see cref="ArgumentNullException"/> in case the paramter is not valid.
        /// </summary>
        /// <param name="input">The parameter to check.</param>
        private void EnsureIsNotNullOrEmpty(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                // The message embeds the input, which is always null or empty at this point.
                throw new ArgumentNullException("input", "Parameter '" + input + "' is not a valid file or directory name!");
            }
        }

        /// <summary>
        /// Gets combined directory path and file name as path.
        /// </summary>
        /// <param name="path">The file or directory name.</param>
        private string GetFileSystemPath(string path)
        {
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
            if (!string.Equals(source, destination, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            // Names differing only in case are one entry unless the parent lists both separately.
            string[] entries = Directory.GetFileSystemEntries(Path.GetDirectoryName(destination));
            return !(entries.Contains(source, StringComparer.Ordinal) && entries.Contains(destination, StringComparer.Ordinal));
        }

        /// <summary>
        /// Extracts the file or directory name from a path.
        /// </summary>
        private string GetFilename(string filePath)
        {
            // Every occurrence of the root path and every backslash is removed, so the result is
            // the entry name only at the top level.
            return filePath.Replace(_directoryPath, string.Empty).Replace("\\", string.Empty);
        }
    }
}
