using System;
using System.Collections.Generic;
using System.IO;

namespace CALREFEN.Common.Repository
{
    /// <summary>
    /// Repository for accessing and working with directories and, transitively, files.
    /// </summary>
    public interface IDirectoryRepository
    {
        /// <summary>
        /// Creates a new repository for a new directory.
        /// </summary>
        /// <param name="directory">Name of directory to create.</param>
        /// <returns>Repository of created directory.</returns>
        IDirectoryRepository CreateRepository(string directory);
        /// <summary>
        /// Gets the directory path for this repository.
        /// </summary>
        /// <returns>Directory path.</returns>
        String GetPath();
        /// <summary>
        /// Gets the path of a file or directory in this repository.
        /// </summary>
        /// <param name="fileOrDirectory">File or directory.</param>
        /// <returns>Path of the file or directory.</returns>
        String GetPath(String fileOrDirectory);
        /// <summary>
        /// Return all files contained in the directory.
        /// </summary>
        IEnumerable<String> GetFiles();
        /// <summary>
        /// Return all files contained in the directory by search pattern.
        /// </summary>
        IEnumerable<String> GetFiles(String searchPattern);
        /// <summary>
        /// Return all directories contained in the directory.
        /// </summary>
        IEnumerable<String> GetDirectories();
        /// <summary>
        /// Return all directories contained in the directory by search pattern.
        /// </summary>
        IEnumerable<String> GetDirectories(String searchPattern);
        /// <summary>
        /// Determines if a file exists in the directory.
        /// </summary>
        /// <param name="file">File for check.</param>
        bool ExistsFile(String file);
        /// <summary>
        /// Determines if a directory exists in the directory.
        /// </summary>
        /// <param name="directory">Directory for check.</param>
        bool ExistsDirectory(String directory);
        /// <summary>
        /// Opens a file for reading. The stream can be used to read the content of the file.
        /// </summary>
        /// <param name="file">File to read.</param>
        Stream Read(String file);
        /// <summary>
        /// Opens a file for writing. The stream can be used to write content to the file.
        /// </summary>
        /// <param name="file">File to write.</param>
        Stream Write(String file);
        /// <summary>
        /// Deletes the file.
        /// </summary>
        /// <param name="file">File to delete.</param>
        void DeleteFile(String file);
        /// <summary>
        /// Deletes the directory.
        /// </summary>
        /// <param name="directory">Directory to delete.</param>
        void DeleteDirectory(String directory);
        /// <summary>
        /// Renames a file.
        /// </summary>
        /// <param name="sourceFile">The file to be renamed.</param>
        /// <param name="destinationFile">The new name of the file.</param>
        void RenameFile(String sourceFile, String destinationFile);
        /// <summary>
        /// Renames a directory.
        /// </summary>
        /// <param name="sourceDirectory">The directory to be renamed.</param>
        /// <param name="destinationDirectory">The new name of the directory.</param>
        void RenameDirectory(String sourceDirectory, String destinationDirectory);
    }
}
