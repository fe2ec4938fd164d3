/*
 * Routes filtered log messages to NLog. NLog writes them to one file, starts an archive once the
 * file passes a size limit and keeps a bounded number of compressed archives. The constructor
 * replaces NLog's global configuration with one rule that sends every level from every logger name
 * to that file, so level filtering happens only in the base class.
 */
using System.IO;

using NLog;
using NLog.Config;
using NLog.Targets;

using CALREFEN.Common.IO;
using CALREFEN.Common.Repository;

namespace CALREFEN.Common.Logging
{
    public class RollingFileLogger : LoggerBase
    {
        private const string LoggerName = "RollingFileLogger";

        private const int DefaultMaxLogFileSizeMb = 20;
        private const int DefaultMaxArchiveFiles = 50;

        private readonly string _filePath;

		public RollingFileLogger(IDirectoryRepository repository, string fileName, int maxLogFileSizeMb = DefaultMaxLogFileSizeMb, int maxArchiveFiles = DefaultMaxArchiveFiles)
            : this(Path.Combine(repository.GetPath(),fileName),maxLogFileSizeMb,maxArchiveFiles)
        {
        }
        public RollingFileLogger(string filePath, int maxLogFileSizeMb = DefaultMaxLogFileSizeMb,
            int maxArchiveFiles = DefaultMaxArchiveFiles)
        {
            _filePath = filePath;
            var fileTarget = new FileTarget(LoggerName)
            {
                FileName = filePath,
                ArchiveAboveSize = maxLogFileSizeMb*1024*1024, // megabytes
                MaxArchiveFiles = maxArchiveFiles,
                EnableArchiveFileCompression = true
            };
            var config = new LoggingConfiguration();
            config.AddRule(NLog.LogLevel.Trace, NLog.LogLevel.Fatal, fileTarget, "*");
            // Because this configuration is global, the most recently constructed instance decides
            // where all NLog output goes.
            LogManager.Configuration = config;
        }

        public void RemoveUncompressedArchivedFiles()
        {
            var directoryName = Path.GetDirectoryName(_filePath);
            var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(_filePath);
            var fileExtension = Path.GetExtension(_filePath);
            // Matches files in the log's directory named like the log with an extra dotted part,
            // such as "app.1.log" for "app.log", and deletes each one.
            foreach (var archivedFile in Directory.EnumerateFiles(directoryName, fileNameWithoutExtension + ".*" + fileExtension))

            {
                CalrefenFile.Delete(archivedFile);
            }
        }

		protected override void WriteInternal(System.DateTime timestamp, string category, string message, LogLevel logLevel)
		{
            // The category becomes the NLog logger name; the given timestamp is not passed on.
            var logger = LogManager.GetLogger(category);
            switch (logLevel)
            {
                case LogLevel.Debug:
                    logger.Debug(message);
                    break;
                case LogLevel.Information:
                    logger.Info(message);
                    break;
                case LogLevel.Warning:
                    logger.Warn(message);
                    break;
                case LogLevel.Error:
                    logger.Error(message);
                    break;
                default:
                    break;
            }
        }
    }
}
