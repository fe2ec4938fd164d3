/*
 * Adds convenience operations to any IDirectoryRepository, built only from its read, write,
 * existence, delete, listing and CreateRepository members. They cover text and byte I/O, reads
 * that fall back to a default, touching, clearing, copying files and whole trees in and out, and
 * choosing an unused file name. In the import and export methods, an overwrite flag of false skips
 * an existing destination, and true deletes it before copying. Every stream is opened and disposed
 * inside the method that uses it.
 */
namespace CALREFEN.Common.Repository
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Threading.Tasks;
    using CALREFEN.Common.IO;

    public static class IDirectoryRepositoryExtensions
    {
        public static string ReadText(this IDirectoryRepository repository, string file)
        {
            using (var fileStream = repository.Read(file))
            using (var streamReader = new StreamReader(fileStream))
            {
                // Without an explicit encoding, StreamReader reads UTF-8 and switches encoding
                // when the content starts with a byte order mark.
                return streamReader.ReadToEnd();
            }
        }

        public static string ReadText(this IDirectoryRepository repository, string file, string defaultValue)
        {
            try
            {
                // A missing file and any exception during the check or the read both return
                // defaultValue, so callers cannot tell the two apart.
                if (!repository.ExistsFile(file))
                {
                    return defaultValue;
                }
                return repository.ReadText(file);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Read is called repeatedly until the buffer for the whole length is filled or the stream
        /// ends.
        /// </summary>
        public static byte[] ReadBytes(this IDirectoryRepository repository, string file)
        {
            using (var fileStream = repository.Read(file))
            {
                // Sizing the buffer from Length requires a stream that reports its length.
                var bytes = new byte[fileStream.Length];
                var offset = 0;
                int read;
                // Example: a 10-byte file read as 6 bytes and then 4 leaves offset at 10, and the
                // loop ends. If the stream ends early, the rest of the array stays zero.
                while (offset < bytes.Length && (read = fileStream.Read(bytes, offset, bytes.Length - offset)) > 0)
                {
                    offset += read;
                }
                return bytes;
            }
        }

        public static byte[] ReadBytes(this IDirectoryRepository repository, string file, byte[] defaultValue)
        {
            try
            {
                if (!repository.ExistsFile(file))
                {
                    return defaultValue;
                }
                return repository.ReadBytes(file);
            }
            catch
            {
                return defaultValue;
            }
        }

        public static void WriteText(this IDirectoryRepository repository, string file, string text)
        {
            using (var fileStream = repository.Write(file))
            using (var streamWriter = new StreamWriter(fileStream))
            {
                // Without an explicit encoding, StreamWriter writes UTF-8 with no byte order mark;
                // disposing it flushes and closes the underlying stream.
                streamWriter.Write(text);
            }
        }

        public static void WriteBytes(this IDirectoryRepository repository, string file, byte[] bytes)
        {
            using (var fileStream = repository.Write(file))
            {
                fileStream.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Creates an empty file, or rewrites an existing one with its own content, so only its
        /// timestamp changes.
        /// </summary>
        public static void TouchFile(this IDirectoryRepository repository, string file)
        {
            if (repository.ExistsFile(file))
            {
                // ReadBytes runs in full as an argument before WriteBytes opens the write stream,
                // so the content is in memory before the file is replaced.
                repository.WriteBytes(file, repository.ReadBytes(file));
                return;
            }

            // Opening and then disposing the write stream produces the empty file.
            using (repository.Write(file))
            {
            }
        }

        public static void Clear(this IDirectoryRepository repository)
        {
            // Deletes files first and then subdirectories, each through the repository, so the
            // repository's own checks apply.
            foreach (var file in repository.GetFiles())
            {
                repository.DeleteFile(file);
            }
            foreach (var directory in repository.GetDirectories())
            {
                repository.DeleteDirectory(directory);
            }
        }

        public static async Task ClearAsync(this IDirectoryRepository repository)
        {
            // File and directory deletions run concurrently on the thread pool; the returned task
            // completes once both have finished.
            var deleteFiles = Task.Run(
                () =>
                    {
                        foreach (var file in repository.GetFiles())
                        {
                            repository.DeleteFile(file);
                        }
                    });
            var deleteDirectories = Task.Run(
                () =>
                {
                    foreach (var directory in repository.GetDirectories())
                    {
                        repository.DeleteDirectory(directory);
                    }
                });
            await deleteFiles;
            await deleteDirectories;
        }

        public static void ImportDirectory(this IDirectoryRepository repository, string directoryPath, bool overwrite = true)
        {
            // This check comes first because the FileSystemDirectoryRepository constructor would
            // otherwise create the missing source directory and import nothing.
            if (!Directory.Exists(directoryPath))
            {
                throw new DirectoryNotFoundException(string.Format("The directory '{0}' to import into '{1}' doesn't exist!", directoryPath, repository));
            }
            repository.ImportRepository(new FileSystemDirectoryRepository(directoryPath), overwrite);
        }

        public static void ImportRepository(this IDirectoryRepository targetRepository, IDirectoryRepository sourceRepository, bool overwrite = true)
        {
            foreach (var file in sourceRepository.GetFiles())
            {
                if (targetRepository.ExistsFile(file))
                {
                    if (!overwrite)
                    {
                        continue;
                    }
                    // Deleting before Write means the target starts from an empty file.
                    targetRepository.DeleteFile(file);
                }
                using (var readStream = sourceRepository.Read(file))
                using (var writeStream = targetRepository.Write(file))
                {
                    readStream.CopyTo(writeStream);
                }
            }
            foreach (var directory in sourceRepository.GetDirectories())
            {
                // Recurses into each subdirectory. With the file-system repository,
                // CreateRepository creates the target subdirectory, so empty source subdirectories
                // are reproduced too.
                targetRepository.CreateRepository(directory).ImportRepository(sourceRepository.CreateRepository(directory), overwrite);
            }
        }

        public static void ImportFile(this IDirectoryRepository repository, string filePath, bool overwrite = true)
        {
            if (!CalrefenFile.Exists(filePath))
            {
                throw new FileNotFoundException(string.Format("The file '{0}' to import into '{1}' doesn't exist!", filePath, repository), filePath);
            }
            // Example: C:\in\report.csv is stored as report.csv.
            repository.ImportFile(filePath, Path.GetFileName(filePath), overwrite);
        }

        public static void ImportFile(this IDirectoryRepository repository, string filePath, string destinationName, bool overwrite = true)
        {
            if (!CalrefenFile.Exists(filePath))
            {
                throw new FileNotFoundException(string.Format("The file '{0}' to import into '{1}' doesn't exist!", filePath, repository), filePath);
            }
            // With overwrite false, an existing destination is left untouched and nothing is
            // copied.
            if (repository.ExistsFile(destinationName))
            {
                if (!overwrite)
                {
                    return;
                }
                repository.DeleteFile(destinationName);
            }
            using (var writeStream = repository.Write(destinationName))
            using (var readStream = CalrefenFile.OpenRead(filePath))
            {
                readStream.CopyTo(writeStream);
            }
        }

        public static void ExportFile(this IDirectoryRepository repository, string fileName, string destinationDirectoryPath, bool overwrite = true)
        {
            if (!repository.ExistsFile(fileName))
            {
                throw new FileNotFoundException(string.Format("The file '{0}' to export from '{1}' doesn't exist!", fileName, repository), fileName);
            }
            // fileName is used unchanged as the name under destinationDirectoryPath.
            var destinationFilePath = Path.Combine(destinationDirectoryPath, fileName);
            if (CalrefenFile.Exists(destinationFilePath))
            {
                if (!overwrite)
                {
                    return;
                }
                // Deleting first means the copy goes into a fresh file rather than over the old
                // content.
                CalrefenFile.Delete(destinationFilePath);
            }
            using (var readStream = repository.Read(fileName))
            using (var writeStream = CalrefenFile.OpenWrite(destinationFilePath))
            {
                readStream.CopyTo(writeStream);
                readStream.Flush();
                writeStream.Flush();
            }
        }

        public static string GetUniqueName(this IDirectoryRepository repository, string fileName)
        {
            if (!repository.ExistsFile(fileName))
            {
                return fileName;
            }
            var extension = Path.GetExtension(fileName);
            var filenameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
            // Numbering starts at 2 and climbs until a free name appears. Example: with log.txt
            // and "log (2).txt" present, "log.txt" gives "log (3).txt".
            var currentNumber = 2;
            while (true)
            {
                // The invariant culture keeps the number's digits independent of the current
                // culture. Only files are checked, so a directory with the candidate name does not
                // count as taken.
                var tryFilename = filenameWithoutExtension + " (" + (currentNumber.ToString(CultureInfo.InvariantCulture)) + ")" + extension;
                if (!repository.ExistsFile(tryFilename))
                {
                    return tryFilename;
                }
                currentNumber++;
            }
        }
    }
}
