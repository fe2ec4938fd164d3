/*
 * Unit-test helpers: one-time console logging, extraction of embedded test data beside the test
 * assembly, and reset of scratch directories. PrepareFile returns an existing target file
 * untouched. Otherwise it copies the matching manifest resource of the calling assembly into a new
 * file, and deletes that file again if anything fails.
 */
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;

namespace CALREFEN
{
    [ExcludeFromCodeCoverage]
    public class CalrefenTestBase
    {
        public const string LogCategory = "UnitTest";
        /// <summary>
        /// Static guard, so repeated ConfigureLogging calls from many test classes register the
        /// console logger only once.
        /// </summary>
        private static bool _isLoggingConfigured = false;
        protected static void ConfigureLogging()
        {
            if (_isLoggingConfigured) return;
            var consoleLogger = new ConsoleOutputLogger(_writeTimestampToConsole: true);
            consoleLogger.SetLogLevel(LogLevel.Information);
            consoleLogger.GetOrCreateLoggingCategory(LogCategory);
            Logger.AddLogger(consoleLogger);
            Logger.SetLogLevel(LogLevel.Information);
            _isLoggingConfigured = true;
        }

        protected string PrepareFile(string path, bool useOriginalPath = true)
        {
            // The assembly whose method called PrepareFile; its location gives the base directory
            // and its file name gives the resource prefix.
            var callingAssembly = Assembly.GetCallingAssembly();
            var assemblyLocation = Path.GetDirectoryName(callingAssembly.Location);
            if (assemblyLocation == null)
            {
                throw new DirectoryNotFoundException("The assembly location could not be found.");
            }

            var resultPath = path;
            if (!useOriginalPath)
            {
                // Only the target file name is flattened; the resource name below is still built
                // from the full path.
                resultPath = Path.GetFileName(path);
                Logger.Trace(LogCategory, $"Using target file '{resultPath}' instead of '{path}'. The base directory is '{assemblyLocation}'.");
            }
            
            var filePath = Path.Combine(FileSystemUtility.AppendBackSlash(assemblyLocation), resultPath);
            // An existing file is reused as is, so its contents are not refreshed from the
            // resource.
            if (File.Exists(filePath))
            {
                Logger.Trace(LogCategory, $"File '{filePath}' already exists.");
                return filePath;
            }
            var directory = Path.GetDirectoryName(filePath);
            
            if (!Directory.Exists(directory) && directory != null)
            {
                Directory.CreateDirectory(directory);
            }

            try
            {
                // Resource names use dots for folders, e.g. assembly Tests.dll with path
                // Data\a.xml gives Tests.Data.a.xml.
                var resource = $"{Path.GetFileNameWithoutExtension(callingAssembly.Location)}.{path.Replace('\\', '.')}";
                // The file is created before the resource is looked up, so a missing resource
                // leaves an empty file that the catch block removes before rethrowing.
                using (var fileStrem = File.Create(filePath))
                using (var resourceStream = callingAssembly.GetManifestResourceStream(resource))
                {
                    if (resourceStream == null)
                    {
                        throw new FileNotFoundException($"The testdata file '{resource}' could not be found.", resultPath);
                    }
                    Logger.Trace(LogCategory, $"Extracting resource '{resource}' to '{filePath}'.");
                    resourceStream.CopyTo(fileStrem);
                }
            }
            catch (Exception)
            {
                //Make sure we do not leave a broken file behind.
                try
                {
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }
                catch (Exception)
                {
                    //Ignore
                }
                throw;
            }            

            return filePath;
        }

        protected static void PrepareTestDirectory(string testDirectory)
        {
            // Clears first, then creates, leaving an empty directory ready for the test.
            ClearTestDirectory(testDirectory);
            Directory.CreateDirectory(testDirectory);
        }

        protected static void ClearTestDirectory(string testDirectory)
        {
            if (Directory.Exists(testDirectory))
            {
                FileSystemUtility.ClearDirectoryRecursivly(testDirectory);
            }
        }
    }
}
