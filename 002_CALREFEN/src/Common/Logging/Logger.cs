/*
 * Static front end for logging: it holds the registered ILogger sinks and sends each message to
 * all of them. The Error, Warning and Information overloads supply the current time and the
 * default category when these are omitted, and all of them end in WriteInternal. WriteInternal
 * counts the message by level and passes it to WriteToLogger, where each sink applies its own
 * per-category level filter. The static constructor runs Reset, which reads the Logger.Trace and
 * Logger.LogLevel application settings; sinks registered later receive DefaultLogLevel through
 * AddLogger. Exceptions raised while counting and inside sinks are swallowed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Utility;

namespace CALREFEN.Common.Logging
{
    public class Logger
    {
        /// <summary>
        /// Category used by the overloads given none; every LoggerBase also starts with it at
        /// Warning.
        /// </summary>
        public const string DefaultLoggingCategory = "ZENLELIO";

        /// <summary>
        /// Registered sinks; locked for every read and change of the list.
        /// </summary>
        static readonly List<ILogger> _loggers;

        #region Static Fields

        private static bool _traceOn;

        /// <summary>
        /// Per-level totals, incremented in WriteInternal before any sink filters, so they include
        /// messages that no sink writes.
        /// </summary>
        public static long NumErrorsLogged;
        public static long NumWarningsLogged;
        public static long NumInformationsLogged;

        #endregion Static Fields

        #region Constructor

        /// <summary>
        /// Warning is set before Reset because Reset passes DefaultLogLevel as the fallback when
        /// the Logger.LogLevel setting is absent or unparseable.
        /// </summary>
        static Logger()
        {
            _loggers = new List<ILogger>();
            DefaultLogLevel = LogLevel.Warning;
            Reset();
        }

        #endregion Constructor

        #region Public Properties

        public static bool TraceOn
        {
            get { return _traceOn; }
            set { _traceOn = value; }
        }

        public static LogLevel DefaultLogLevel { get; set; }

        /// <summary>
        /// Merged snapshot of every sink's categories; when two sinks share a name, the sink
        /// registered first supplies the entry. The entries are the sinks' own objects, not copies.
        /// </summary>
        public static Dictionary<string, LoggingCategory> LoggingCategories
        {
            get
            {
                lock (_loggers)
                {
                    var loggingCategories = new Dictionary<string, LoggingCategory>();
                    foreach (var logger in _loggers)
                    {
                        foreach (var kvp in logger.LoggingCategories)
                        {
                            if (!loggingCategories.ContainsKey(kvp.Key))
                            {
                                loggingCategories.Add(kvp.Value.Name, kvp.Value);
                            }
                        }
                    }

                    return loggingCategories;
                }
            }
        }

        public static IEnumerable<ILogger> Loggers
        {
            get
            {
                lock (_loggers)
                {
                    // Returns a copy, so WriteToLogger and other callers iterate without holding
                    // the lock.
                    return new List<ILogger>(_loggers);
                }
            }
        }

        #endregion Public Properties

        #region Public Events

        public static event PropertyChangedEventHandler PropertyChanged;

        #endregion Public Events

        #region Protected Methods

        protected static void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(null, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Protected Methods

        #region Public Methods

        /// <summary>
        /// Clears all sinks, then reapplies the settings with the current DefaultLogLevel and
        /// TraceOn as fallbacks; with no sinks left, the level only takes effect through
        /// DefaultLogLevel for sinks added later.
        /// </summary>
        public static void Reset()
        {
            ClearLoggers();
            ApplyLoggingConfigurationFromApplicationSettingsOrSetDefaults(DefaultLogLevel, TraceOn);
        }

        /// <summary>
        /// A Logger.Trace value that bool.TryParse accepts overrides traceOn; otherwise traceOn is
        /// used. A parseable Logger.LogLevel becomes DefaultLogLevel and is pushed to all sinks;
        /// when that setting is absent or unparseable, defaultLogLevel is pushed to the current
        /// sinks only, and DefaultLogLevel keeps its value.
        /// </summary>
        public static void ApplyLoggingConfigurationFromApplicationSettingsOrSetDefaults(LogLevel defaultLogLevel,
            bool traceOn)
        {
            #region Log trace state

            if (ApplicationSettings.GetAppSetting("Logger.Trace") != null)
            {
                bool appSettingTraceOn;
                _traceOn = bool.TryParse(ApplicationSettings.GetAppSetting("Logger.Trace"),
                    out appSettingTraceOn)
                    ? appSettingTraceOn
                    : traceOn;
            }
            else
            {
                _traceOn = traceOn;
            }

            #endregion Log trace state

            #region Log level

            if (ApplicationSettings.GetAppSetting("Logger.LogLevel") != null)
            {
                LogLevel appSettingLogLevel;
                // Enum.TryParse without ignoreCase is case-sensitive and also accepts numeric
                // strings, so "Warning" parses but "warning" falls through to the error branch.
                if (Enum.TryParse(ApplicationSettings.GetAppSetting("Logger.LogLevel"),
                    out appSettingLogLevel))
                {
                    DefaultLogLevel = appSettingLogLevel;
                    SetLogLevel(appSettingLogLevel);
                }
                else
                {
                    // This error reaches only sinks registered at this point; when run from the
                    // static constructor there are none, so it is only counted, or traced if
                    // TraceOn is set.
                    Error("Unable to parse log level from application setting \"Logger.LogLevel\", provided value was " + ApplicationSettings.GetAppSetting("Logger.LogLevel") + ", possible values are: " +
                          "\"" + LogLevel.Error +
                          "\", \"" + LogLevel.Warning +
                          "\", \"" + LogLevel.Information +
                          "\". " +
                          "Falling back to default log level: " + defaultLogLevel);
                    SetLogLevel(defaultLogLevel);
                }
            }
            else
            {
                SetLogLevel(defaultLogLevel);
            }

            #endregion Log level
        }

        /// <summary>
        /// Overwrites every category level on every registered sink, including levels set per
        /// category; DefaultLogLevel is left unchanged.
        /// </summary>
        public static void SetLogLevel(LogLevel logLevel)
        {
            lock (_loggers)
            {
                foreach (var logger in _loggers)
                {
                    logger.SetLogLevel(logLevel);
                }
            }
        }

        /// <summary>
        /// The same instance is added only once. Registration overwrites all of the sink's category
        /// levels with DefaultLogLevel.
        /// </summary>
        public static void AddLogger(ILogger logger)
        {
            lock (_loggers)
            {
                if (!_loggers.Contains(logger))
                {
                    _loggers.Add(logger);
                    logger.SetLogLevel(DefaultLogLevel);
                }
            }
        }

        public static void RemoveLogger(ILogger logger)
        {
            lock (_loggers)
            {
                if (_loggers.Contains(logger))
                {
                    _loggers.Remove(logger);
                }
            }
        }

        public static void ClearLoggers()
        {
            lock (_loggers)
            {
                _loggers.Clear();
            }
        }

        /// <summary>
        /// A level other than Error, Warning or Information is dropped and not counted.
        /// </summary>
        public static void Write(LogLevel logLevel, DateTime timestamp, string category, string message)
        {
            switch (logLevel)
            {
                case LogLevel.Error:
                    Error(timestamp, category, message);
                    break;

                case LogLevel.Warning:
                    Warning(timestamp, category, message);
                    break;

                case LogLevel.Information:
                    Information(timestamp, category, message);
                    break;
            }
        }

        public static void Error(DateTime timestamp, string category, string message)
        {
            WriteInternal(timestamp, category, message, LogLevel.Error);
        }

        public static void Error(string category, string message)
        {
            Error(DateTime.Now, category, message);
        }

        public static void Error(string message)
        {
            Error(DateTime.Now, DefaultLoggingCategory, message);
        }

        public static void Error(Exception exception)
        {
            Error(exception.GetWellFormatedExceptionTree());
        }

        public static void Warning(DateTime timestamp, string category, string message)
        {
            WriteInternal(timestamp, category, message, LogLevel.Warning);
        }

        public static void Warning(string category, string message)
        {
            Warning(DateTime.Now, category, message);
        }

        public static void Warning(string message)
        {
            Warning(DateTime.Now, DefaultLoggingCategory, message);
        }

        public static void Warning(Exception exception)
        {
            Warning(exception.ToString());
        }

        /// <summary>
        /// force is passed to each sink, and LoggerBase then writes the message whatever the
        /// category's level; only the Information overloads take it.
        /// </summary>
        public static void Information(DateTime timestamp, string category, string message, bool force = false)
        {
            WriteInternal(timestamp, category, message, LogLevel.Information, force);
        }

        public static void Information(string category, string message, bool force = false)
        {
            Information(DateTime.Now, category, message, force);
        }

        public static void Information(string message, bool force = false)
        {
            Information(DateTime.Now, DefaultLoggingCategory, message, force);
        }

        public static void Information(Exception exception, bool force = false)
        {
            Information(exception.ToString(), force);
        }

        /// <summary>
        /// Writes only while TraceOn is set, and labels the line TRACE whatever the message's
        /// level.
        /// </summary>
        public static void Trace(string category, string message)
        {
            if (TraceOn)
            {
                System.Diagnostics.Trace.WriteLine(GetTimeString(DateTime.Now) + " [" + category + "] [TRACE] : " +
                                    message);
            }
        }

        /// <summary>
        /// Renders the low maxLength bits of input, highest first, with a space after each group of
        /// four counted from the right. E.g. input 10 with maxLength 8: bits 7 to 4 give 0000, a
        /// space follows at i = 4, then bits 3 to 0 give 1010, so the result is "0000 1010".
        /// </summary>
        public static string ConvertByteToBinaryString(ulong input, int maxLength = 32)
        {
            var builder = new StringBuilder(maxLength);

            for (var i = maxLength - 1; i >= 0; i--)
            {
                builder.Append((input >> i & 1) == 1 ? "1" : "0");
                if (i <= 0 || i % 4 != 0)
                {
                    continue;
                }

                builder.Append(" ");
            }
            return builder.ToString();
        }

        /// <summary>
        /// Zero-padded year-month-day, a space, then the GetTimeString time.
        /// </summary>
        public static string GetDateTimeString(DateTime dateTime)
        {
            return string.Format("{0:D4}-{1:D2}-{2:D2} {3}",
                dateTime.Year,
                dateTime.Month,
                dateTime.Day,
                GetTimeString(dateTime));
        }

        /// <summary>
        /// Two-digit hour, minute and second, then three-digit milliseconds: 9 h 5 min 3 s 42 ms
        /// gives 09:05:03.042.
        /// </summary>
        public static string GetTimeString(DateTime dateTime)
        {
            return string.Format("{0:D2}:{1:D2}:{2:D2}.{3:D3}",
                dateTime.Hour,
                dateTime.Minute,
                dateTime.Second,
                dateTime.Millisecond);
        }

        /// <summary>
        /// Calls to this method are left out of builds without the DEBUG symbol; each line carries
        /// the calling thread's managed id.
        /// </summary>
        [Conditional("DEBUG")]
        public static void DebugTrace(string message)
        {
            System.Diagnostics.Trace.WriteLine(string.Format("[DT][{0}][ThreadID {1}] {2}",
                GetTimeString(DateTime.Now), Thread.CurrentThread.ManagedThreadId, message));
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// The catch-all means this method never throws, so logging cannot fail the caller even if
        /// counting or taking the sink snapshot does.
        /// </summary>
        private static void WriteInternal(DateTime timestamp, string category, string message, LogLevel logLevel, bool force = false)
        {
            try
            {
                switch (logLevel)
                {
                    case LogLevel.Error:
                        NumErrorsLogged++;
                        break;

                    case LogLevel.Warning:
                        NumWarningsLogged++;
                        break;

                    case LogLevel.Information:
                        NumInformationsLogged++;
                        break;
                }

                WriteToLogger(timestamp, category, message, logLevel, force);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each sink's exception is caught on its own, so one failing sink does not stop the rest.
        /// The Trace fallback runs only when TraceOn is set and no TraceOutputLogger is registered,
        /// so a message is not traced twice; the fallback ignores level filtering.
        /// </summary>
        private static void WriteToLogger(DateTime timestamp, string category, string message, LogLevel logLevel,
            bool force = false)
        {
            var traceWritten = false;
            foreach (var logger in Loggers)
            {
                if (logger is TraceOutputLogger)
                {
                    traceWritten = true;
                }

                try
                {
                    logger.Write(timestamp, category, message, logLevel, force);
                }
                catch (Exception)
                {
                }
            }

            if (TraceOn && !traceWritten)
            {
                Trace(category, message);
                traceWritten = true;
            }
        }
        #endregion Private Methods

        public static void WriteToTempFile(string fileName, string content)
        {
            try
            {
                FileSystemUtility.WriteToTempFile(fileName, content);
            }
            catch
            {
            }
        }
    }
}
