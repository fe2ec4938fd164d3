using System;
using System.Globalization;
using System.IO;

namespace CALREFEN.Toolkit.Storage
{
    /// <summary>
    /// Provides extension methods for an <see cref="IDirectoryRepository"/> storing files.
    /// </summary>
    public static class IDirectoryRepositoryExtensions
    {
        /// <summary>
        /// Reads a file to the end as a <see cref="string"/>.
        /// </summary>
        /// <param name="repository">The repository containing the file to read.</param>
        /// <param name="file">The file to read.</param>
        /// <returns>Returns the content of the file.</returns>
        public static string ReadText(this IDirectoryRepository repository, string file)
        {
            using (Stream stream = repository.Read(file))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Reads a file to the end as a <see cref="string"/> and returns a default value on error.
        /// </summary>
        /// <param name="repository">The repository containing the file to read.</param>
        /// <param name="file">The file to read.</param>
        /// <param name="defaultValue">The value to return on error.</param>
        /// <returns>Returns the content of the file.</returns>
        public static string ReadText(this IDirectoryRepository repository, string file, string defaultValue)
        {
            try
            {
                // Missing files and any read error both give the default value.
                return repository.ExistsFile(file) ? repository.ReadText(file) : defaultValue;
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Reads a file to the end as a <see cref="byte"/> array.
        /// </summary>
        /// <param name="repository">The repository containing the file to read.</param>
        /// <param name="file">The file to read.</param>
        /// <returns>Returns the content of the file.</returns>
        public static byte[] ReadBytes(this IDirectoryRepository repository, string file)
        {
            using (Stream stream = repository.Read(file))
            {
                // Stream length decides the buffer size; Read is called until it is filled or the
                // stream ends.
                byte[] data = new byte[stream.Length];
                int offset = 0;
                int read;
                while (offset < data.Length && (read = stream.Read(data, offset, data.Length - offset)) > 0)
                {
                    offset += read;
                }
                return data;
            }
        }

        /// <summary>
        /// Reads a file to the end as a <see cref="byte"/> array and returns a default value on error.
        /// </summary>
        /// <param name="repository">The repository containing the file to read.</param>
        /// <param name="file">The file to read.</param>
        /// <param name="defaultValue">The value to return on error.</param>
        /// <returns>Returns the content of the file.</returns>
        public static byte[] ReadBytes(this IDirectoryRepository repository, string file, byte[] defaultValue)
        {
            try
            {
                return repository.ExistsFile(file) ? repository.ReadBytes(file) : defaultValue;
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Writes a <see cref="string"/> into a file.
        /// </summary>
        /// <param name="repository">The repository containing the file to write.</param>
        /// <param name="file">The file to write.</param>
        /// <param name="text">The string to write.</param>
        public static void WriteText(this IDirectoryRepository repository, string file, string text)
        {
            using (Stream stream = repository.Write(file))
            {
                // Disposing the writer flushes the text and closes the stream; the outer using
                // then disposes it a second time.
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.Write(text);
                }
            }
        }

        /// <summary>
        /// Writes a <see cref="byte"/> array into a file.
        /// </summary>
        /// <param name="repository">The repository containing the file to write.</param>
        /// <param name="file">The file to write.</param>
        /// <param name="bytes">The bytes to write.</param>
        public static void WriteBytes(this IDirectoryRepository repository, string file, byte[] bytes)
        {
            using (Stream stream = repository.Write(file))
            {
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Touches a given file, which creates it if it doesn't exist or updates it if it exists.
        /// </summary>
        /// <param name="repository">The repository containing the file to touch.</param>
        /// <param name="file">The file to touch.</param>
        public static void TouchFile(this IDirectoryRepository repository, string file)
        {
            if (repository.ExistsFile(file))
            {
                repository.WriteBytes(file, repository.ReadBytes(file));
                return;
            }

            // Opening and closing of the stream sets the file timestamp
            using (repository.Write(file))
            {
                // Nothing more to do here - the stream is opened and there is a using statement for opening and closing a file
            }
        }

        /// <summary>
        /// Clears all contents of the repository.
        /// </summary>
        /// <param name="repository">The repository to clear.</param>
        public static void Clear(this IDirectoryRepository repository)
        {
            // Files are deleted before directories; subdirectories are deleted recursively by
            // DeleteDirectory.
            foreach (string file in repository.GetFiles())
            {
                repository.DeleteFile(file);
            }
            foreach (string directory in repository.GetDirectories())
            {
                repository.DeleteDirectory(directory);
            }
        }

        /// <summary>
        /// Imports the content of the directory into the repository, overwriting existing directories and files.
        /// </summary>
        /// <param name="repository">The repository to import the contents into.</param>
        /// <param name="directoryPath">The directory to import.</param>
        /// <param name="overwrite">Specifies whether or not to overwrite existing files and directories.</param>
        public static void ImportDirectory(this IDirectoryRepository repository, string directoryPath, bool overwrite = true)
        {
            if (!Directory.Exists(directoryPath))
            {
                throw new DirectoryNotFoundException(string.Format("The directory '{0}' to import into '{1}' doesn't exist!", directoryPath, repository));
            }

            // The source folder is wrapped in a repository; its constructor would create the
            // folder, so the existence check comes first.
            ImportRepository(repository, new FileSystemDirectoryRepository(directoryPath), overwrite);
        }

        /// <summary>
        /// Imports the contents of the source repository into the target repository, overwriting existing directories and files.
        /// </summary>
        /// <param name="targetRepository">The target repository to import the contents into.</param>
        /// <param name="sourceRepository">The source repository to import.</param>
        /// <param name="overwrite">Specifies whether or not to overwrite existing files and directories.</param>
        public static void ImportRepository(this IDirectoryRepository targetRepository, IDirectoryRepository sourceRepository, bool overwrite = true)
        {
            foreach (string file in sourceRepository.GetFiles())
            {
                if (targetRepository.ExistsFile(file))
                {
                    if (!overwrite)
                    {
                        continue;
                    }

                    // The delete before writing is not needed, because Write truncates the file
                    // anyway.
                    targetRepository.DeleteFile(file);
                }

                using (Stream source = sourceRepository.Read(file))
                {
                    using (Stream target = targetRepository.Write(file))
                    {
                        source.CopyTo(target);
                    }
                }
            }

            foreach (string directory in sourceRepository.GetDirectories())
            {
                // CreateRepository creates the target subdirectory, so the whole tree is copied
                // even when it contains no files.
                ImportRepository(targetRepository.CreateRepository(directory), sourceRepository.CreateRepository(directory), overwrite);
            }
        }

        /// <summary>
        /// Imports the specified file into the repository.
        /// </summary>
        /// <param name="repository">The target repository.</param>
        /// <param name="filePath">The file to import.</param>
        /// <param name="overwrite">Specifies whether or not to overwrite an existing file.</param>
        public static void ImportFile(this IDirectoryRepository repository, string filePath, bool overwrite = true)
        {
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException(string.Format("The file '{0}' to import into '{1}' doesn't exist!", filePath, repository), filePath);
            }

            ImportFile(repository, filePath, Path.GetFileName(filePath), overwrite);
        }

        /// <summary>
        /// Imports the specified file into the repository with the specified name.
        /// </summary>
        /// <param name="repository">The target repository.</param>
        /// <param name="filePath">The file to import.</param>
        /// <param name="destinationName">The name of the file written into the repository.</param>
        /// <param name="overwrite">Specifies whether or not to overwrite an existing file.</param>
        public static void ImportFile(this IDirectoryRepository repository, string filePath, string destinationName, bool overwrite = true)
        {
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException(string.Format("The file '{0}' to import into '{1}' doesn't exist!", filePath, repository), filePath);
            }

            // An existing destination is kept when overwrite is false; the call returns without a
            // write.
            if (repository.ExistsFile(destinationName))
            {
                if (!overwrite)
                {
                    return;
                }

                repository.DeleteFile(destinationName);
            }
            using (Stream target = repository.Write(destinationName))
            {
                using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    fileStream.CopyTo(target);
                }
            }
        }

        /// <summary>
        /// Determines a unique file name within the repository.
        /// </summary>
        /// <param name="repository">The repository to check for.</param>
        /// <param name="fileName">The original desired file name, which might be altered to a unique name.</param>
        /// <returns>Returns the original <paramref name="fileName"/> or a unique file name.</returns>
        public static string GetUniqueName(this IDirectoryRepository repository, string fileName)
        {
            if (!repository.ExistsFile(fileName))
            {
                return fileName;
            }

            string extension = Path.GetExtension(fileName);
            string filename = Path.GetFileNameWithoutExtension(fileName);
            // Numbering starts at 2, so "a.txt" becomes "a (2).txt", then "a (3).txt". The loop
            // runs until a free name is found.
            int number = 2;
            while (true)
            {
                string uniqueName = filename + " (" + number.ToString(CultureInfo.InvariantCulture) + ")" + extension;
                if (!repository.ExistsFile(uniqueName))
                {
                    return uniqueName;
                }
                number++;
            }
        }
    }
}
