using System;
using System.IO;
using System.Text.RegularExpressions;

namespace EvraFen.Utilities
{
    /// <summary>
    /// Only static members; the class is abstract so it cannot be created.
    /// </summary>
    public abstract class FileUtility
    {
        /// <summary>
        /// Removes the invalid file name characters.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <returns>The filename without invalid filename characters.</returns>
        public static string RemoveInvalidFileNameCharacters(string filename)
        {
            // Commas and semicolons are removed as well, on top of the characters the system
            // forbids in file and path names.
            var invalidChars = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars()) + ",;";
            // Regex.Escape keeps characters such as '\' and '|' literal inside the character
            // class.
            var regex = new Regex($"[{Regex.Escape(invalidChars)}]");
            // Throws on a null file name. 'µ' is swapped for a plain 'u' after the other
            // characters are removed.
            return regex.Replace(filename, String.Empty).Replace("µ", "u");
        }

        /// <summary>
        /// Creates the directory for full path to file.
        /// </summary>
        /// <param name="fullPathToFile">The full path to file.</param>
        /// <exception cref="ArgumentNullException">fullPathToFile</exception>
        /// <exception cref="ArgumentException">
        /// Path '" + fullPathToFile + "' is not rooted. Only rooted paths allowed.
        /// or
        /// Can not determine directory for path '" + fullPathToFile + "'.'
        /// </exception>
        public static void CreateDirectoryForFullPathToFile(string fullPathToFile)
        {
            if (fullPathToFile == null)
            {
                throw new ArgumentNullException("fullPathToFile");
            }

            // A relative path would be taken from the current working directory, so it is
            // rejected.
            if (!Path.IsPathRooted(fullPathToFile))
            {
                throw new ArgumentException("Path '" + fullPathToFile + "' is not rooted. Only rooted paths allowed.");
            }

            string directory = Path.GetDirectoryName(fullPathToFile);
            // A root such as "C:\" has no parent directory and ends up here.
            if (string.IsNullOrWhiteSpace(directory))
            {
                throw new ArgumentException("Can not determine directory for path '" + fullPathToFile + "'.");
            }

            // Directory.CreateDirectory also creates every missing parent folder, and does nothing
            // if the folder already exists.
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }

        /// <summary>
        /// Creates the directory if it does not exist.
        /// </summary>
        /// <param name="fullPathToDirectory">The full path to directory.</param>
        /// <exception cref="ArgumentNullException">fullPathToDirectory</exception>
        /// <exception cref="ArgumentException">Path '" + fullPathToDirectory + "' is not rooted. Only rooted paths allowed.</exception>
        public static void CreateDirectory(string fullPathToDirectory)
        {
            if (fullPathToDirectory == null)
            {
                throw new ArgumentNullException("fullPathToDirectory");
            }

            if (!Path.IsPathRooted(fullPathToDirectory))
            {
                throw new ArgumentException("Path '" + fullPathToDirectory + "' is not rooted. Only rooted paths allowed.");
            }

            if (!Directory.Exists(fullPathToDirectory))
            {
                Directory.CreateDirectory(fullPathToDirectory);
            }
        }
    }
}
