/*
 * Routes log messages to two named log4net loggers, an application logger and a test logger, each
 * backed by a FileAppender of the same name whose file path is cached in a static field. The Log
 * methods write to a logger only while its cached path is non-null, so a logger stays silent until
 * its path property has been read with a result or set. Path getters look the appender up in the
 * repository loaded by SetConfiguration, and setters redirect the appender and reopen it.
 * ConfigTestLogger moves test logging to a new directory, flushing and writing a stop message and
 * a start message around the switch.
 */
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Repository;
using log4net.Util;
using CALREFEN.Common.Utility;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using EvraFen.Utilities;
using Tool.TestCenter.Core.Protocol;

namespace Tool.TestCenter.Core.Logging
{
    public static class TcLog4NetWrapper
    {
        /// <summary>
        /// Prefix of test log file names, placed before the part built by the file-name helpers.
        /// </summary>
        static private readonly string _preFixFileNameTestLogger = "T";
        /// <summary>
        /// Prefix of application log file names from GetLogFileNameAppLogger.
        /// </summary>
        static private readonly string _preFixFileNameAppLogger = "A";
        /// <summary>
        /// Suffix of every name from GetLogFileNameBaseLegacy: application logs and test logs built
        /// without a data store.
        /// </summary>
        static private readonly string _postFixFileNameAppLogger = "TestCenter";
        /// <summary>
        /// These two names are used both as logger names for LogManager.GetLogger and as appender
        /// names matched by ordinal comparison, so the configuration has to use each name for both.
        /// </summary>
        static private readonly string _configNameAppLogger = "AppLogger";
        static private readonly string _configNameTestLogger = "TestLogger";

        #region Private Members
        /// <summary>
        /// Resolved on every access; log4net hands back the same logger for the same name, so
        /// nothing is kept here.
        /// </summary>
        private static ILog _appLogger => LogManager.GetLogger(_configNameAppLogger);

        private static ILog _testLogger => LogManager.GetLogger(_configNameTestLogger);
        #endregion

        #region Public Methods
        /// <summary>
        /// Builds "A" plus the legacy base with no identifier and the current time; activeSlot 0
        /// yields "A_yyyyMMdd-HHmmss_slot1_TestCenter.log" with the timestamp filled in, and a
        /// negative slot drops the slot part.
        /// </summary>
        public static string GetLogFileNameAppLogger(int activeSlot)
        {
            return _preFixFileNameAppLogger + GetLogFileNameBaseLegacy(string.Empty, null, activeSlot);
        }

        /// <summary>
        /// Loads the XML configuration into the default repository; the cached path fields are not
        /// cleared, so paths read before reconfiguring keep their values.
        /// </summary>
        public static void SetConfiguration(string configFullPath)
        {
            XmlConfigurator.Configure(new FileInfo(configFullPath));
        }

        /// <summary>
        /// The getter fills the cache from the configured appender on first use; a null lookup is
        /// not stored, so the next read tries again.
        /// </summary>
        public static string FilePathAppLogger
        {
            get
            {
                return _filePathAppLogger ?? (_filePathAppLogger = GetFilePathAppender(_configNameAppLogger));
            }
            set
            {
                // Because the comparison ignores letter case, a path that differs only in case
                // neither reopens the appender nor changes the cache. Setting null while a path is
                // cached clears the field, and the Log methods then stop writing to this logger.
                if (string.Compare(value, _filePathAppLogger, StringComparison.InvariantCultureIgnoreCase) != 0)
                {
                    SetFilePathAppender(value, _configNameAppLogger);
                    _filePathAppLogger = value;
                }
            }
        }

        public static string FilePathTestLogger
        {
            // Same lazy lookup and redirect rules as FilePathAppLogger, applied to the test
            // logger's appender.
            get { return _filePathTestLogger ?? (_filePathTestLogger = GetFilePathAppender(_configNameTestLogger)); }
            set
            {
                if (string.Compare(value, _filePathTestLogger, StringComparison.InvariantCultureIgnoreCase) != 0)
                {
                    SetFilePathAppender(value, _configNameTestLogger);
                    _filePathTestLogger = value;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)] // << Needed to logging the caller method
        public static void ConfigTestLogger(string pathToLogDir, TcQualityDataStore store, string databaseIdentifier,
            string logContext)
        {
            #region stop Logging
            // The stop message is written only when the requested path differs from the current
            // test log path and a path is known, including one resolved from the configuration;
            // the flush waits up to 5000 ms so buffered lines reach the old file before the
            // appender is redirected.
            if (string.Compare(pathToLogDir, FilePathTestLogger, StringComparison.InvariantCultureIgnoreCase) != 0) // Other path => new filename
            {
                if (FilePathTestLogger != null) // was started
                {
                    LogInfo($"Stop logging for '{FilePathTestLogger}'", logContext);
                    Flush(5000);
                }
            }

            // An empty or whitespace directory ends test logging: the property setter clears the
            // cached path, so later Log calls skip the test logger.
            if (string.IsNullOrWhiteSpace(pathToLogDir))
            {
                FilePathTestLogger = null;
                return;
            }
            #endregion

            #region start Logging
            if (!Directory.Exists(pathToLogDir))
                Directory.CreateDirectory(pathToLogDir);
            // A data store takes precedence and names the file from its Configuration,
            // SerialNumber and Date; without one, databaseIdentifier and the current time are
            // used.
            var fileName = store != null ? GetLogFileNameTestLogger(store) : GetLogFileNameTestLogger(databaseIdentifier);
            // Assigning the property redirects and reopens the appender before the start message
            // is written, so that message lands in the new file.
            FilePathTestLogger = Path.Combine(pathToLogDir, fileName);
            LogInfo($"Start logging for '{FilePathTestLogger}'", logContext);
            #endregion

        }

        /// <summary>
        /// TaskIdentifier is set on the calling thread's log4net context before writing, so any
        /// layout that prints it shows this call's context; the Warn and Error methods below follow
        /// the same pattern.
        /// </summary>
        public static void LogInfo(string message, string context)
        {
            ThreadContext.Properties["TaskIdentifier"] = context;
            if (_filePathAppLogger != null)
                _appLogger?.LogInfo(message);
            if (_filePathTestLogger != null)
                _testLogger?.LogInfo(message);
        }

        public static void LogWarn(string message, string context)
        {
            ThreadContext.Properties["TaskIdentifier"] = context;
            if (_filePathAppLogger != null)
                _appLogger?.LogWarn(message);
            if (_filePathTestLogger != null)
                _testLogger?.LogWarn(message);
        }

        /// <summary>
        /// Error messages are dropped unless the logger has both Error and Fatal enabled, as
        /// checked by the private extension.
        /// </summary>
        public static void LogError(string message, string context)
        {
            ThreadContext.Properties["TaskIdentifier"] = context;
            if (_filePathAppLogger != null)
                _appLogger?.LogError(message);
            if (_filePathTestLogger != null)
                _testLogger?.LogError(message);
        }

        public static void LogError(Exception e, string context)
        {
            ThreadContext.Properties["TaskIdentifier"] = context;
            if (_filePathAppLogger != null)
                _appLogger?.LogError(e);
            if (_filePathTestLogger != null)
                _testLogger?.LogError(e);
        }

        /// <summary>
        /// Returns the result of LogManager.Flush, which is true when the buffered appenders
        /// finished within ms milliseconds.
        /// </summary>
        public static bool Flush(int ms)
        {
            return LogManager.Flush(ms);
        }

        /// <summary>
        /// Lists the public properties of info by reflection as "Name: value" pairs joined by "; ".
        /// An object with A = 1 and B = null gives "A: 1; B: ", and a null argument gives "null".
        /// </summary>
        public static string GetMembersAsString(object info)
        {
            if (info == null)
                return "null";
            return String.Join("; ", info.GetType().GetProperties().Select(x => $"{x.Name}: {x.GetValue(info)}"));
        }


        #endregion

        #region Private Methods
        private static string GetLogFileNameTestLogger(string identifier)
        {
            return _preFixFileNameTestLogger + GetLogFileNameBaseLegacy(identifier, null, -1);
        }

        /// <summary>
        /// Example: Configuration "X" and SerialNumber "42" give "T_X_42_" followed by the stamp of
        /// the store date and ".log"; slot -1 leaves out the slot part.
        /// </summary>
        private static string GetLogFileNameTestLogger(TcQualityDataStore store)
        {
            return _preFixFileNameTestLogger + GetLogFileNameBaseQDS(store.Configuration + "_" + store.SerialNumber, store.Date, -1);
        }


        /// <summary>
        /// Cached appender paths; null means every public Log method skips the matching logger.
        /// </summary>
        private static string _filePathAppLogger;
        private static string _filePathTestLogger;

        /// <summary>
        /// These extension guards keep a missing logger or a disabled level from reaching log4net.
        /// </summary>
        private static void LogInfo(this ILog logger, string message)
        {
            if (logger == null || !logger.IsInfoEnabled)
                return;
            logger.Info(message);
        }

        private static void LogWarn(this ILog logger, string message)
        {
            if (logger == null || !logger.IsWarnEnabled)	
                return;
            logger.Warn(message);
        }

        private static void LogError(this ILog logger, string message)
        {
            if (logger == null || !logger.IsErrorEnabled || !logger.IsFatalEnabled)
                return;
            logger.Error(message);
        }

        private static void LogError(this ILog logger, Exception e)
        {
            if (logger == null || !logger.IsErrorEnabled || !logger.IsFatalEnabled)
                return;
            logger.Error(e);
        }

        /// <summary>
        /// Example: identifier "DB1" and slot -1 give "_yyyyMMdd-HHmmss_DB1_TestCenter.log", with
        /// the timestamp taken from dateTime or, when that is null, from CalrefenDateTime.Now. Slot
        /// 2 adds "_slot3", since slots are shown one-based.
        /// </summary>
        private static string GetLogFileNameBaseLegacy(string identifier, DateTime? dateTime, int activeSlot)
        {
            var idString = string.IsNullOrEmpty(identifier) ? "" : "_" + identifier;
            var activeSlotString = activeSlot >= 0 ? $"_slot{activeSlot + 1}" : "";
            dateTime ??= CalrefenDateTime.Now;
            return ($"_{dateTime:yyyyMMdd-HHmmss}{activeSlotString}{idString}_{_postFixFileNameAppLogger}.log");
        }

        /// <summary>
        /// Puts the identifier before the timestamp and takes the stamp format from
        /// DateTimeUtility. The whole name, slot and extension included, then passes through
        /// FileUtility.RemoveInvalidFileNameCharacters.
        /// </summary>
        private static string GetLogFileNameBaseQDS(string identifier, DateTime? dateTime, int activeSlot)
        {
            var idString = string.IsNullOrEmpty(identifier) ? "" : "_" + identifier;
            var activeSlotString = activeSlot >= 0 ? $"_slot{activeSlot + 1}" : "";
            dateTime ??= CalrefenDateTime.Now;
            return FileUtility.RemoveInvalidFileNameCharacters($"{idString}_{DateTimeUtility.GetFileNameTimeStampWithoutMilliseconds(dateTime.Value)}{activeSlotString}.log");
        }


        /// <summary>
        /// Only the first FileAppender whose name equals appenderName exactly gets the new file,
        /// and ActivateOptions reopens it there; if no appender matches, nothing changes. The
        /// method also sets the global "tab" property to a tab character, which pattern layouts can
        /// read as a property.
        /// </summary>
        private static void SetFilePathAppender(string filePathFull, string appenderName)
        {
            ILoggerRepository repo = LogManager.GetRepository();
            GlobalContext.Properties["tab"] = "\t";
            foreach (var appender in repo.GetAppenders().OfType<FileAppender>())
            {
                var nm = appender.Name;
                if (!string.IsNullOrEmpty(nm) && appenderName.Equals(appender.Name))
                {
                    appender.File = filePathFull;
                    appender.ActivateOptions();
                    return;
                }
            }
        }

        /// <summary>
        /// Considers only file appenders with a file set. An empty appenderName returns the first
        /// of them; otherwise the first with an ordinal name match is returned, or null.
        /// </summary>
        private static string GetFilePathAppender(string appenderName)
        {
            ILoggerRepository repo = LogManager.GetRepository();
            var fileAppenders = repo.GetAppenders().OfType<FileAppender>().Where(x => !string.IsNullOrEmpty(x.File))
                .ToList();
            if (string.IsNullOrEmpty(appenderName))
                return fileAppenders.FirstOrDefault()?.File;
            return fileAppenders.Where(x => string.CompareOrdinal(x.Name, appenderName) == 0).Select(x => x.File)
                .FirstOrDefault();
        }
        #endregion
    }
}
