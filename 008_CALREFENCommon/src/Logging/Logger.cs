/*
 * Static front end for all logging. A caller passes a level, category and message; the counter for
 * that level is incremented, and the message goes to every registered logger, which filters it by
 * its own categories. Settings for the trace switch, the level and trace forwarding are read at
 * type initialization and again on Reset, and SetLogLevel pushes one level to every logger. The
 * logger list is guarded by its own lock and copied before each write, so loggers can be added or
 * removed while messages are written.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;

using CALREFEN.Common.Extensions;
using CALREFEN.Common.IO;
using CALREFEN.Common.Utility;

namespace CALREFEN.Common.Logging
{
    public class Logger
    {
        /// <summary>
        /// Category used by the overloads that take no category; LoggerBase also registers it up
        /// front.
        /// </summary>
        public const string DefaultLoggingCategory = "ZENLELIO";
        private static readonly List<ILogger> _loggers;

        static Logger()
        {
            // The list is created before Reset because Reset locks and clears it; DefaultLogLevel
            // is set first so Reset has a fallback level.
            _loggers = new List<ILogger>();
            DefaultLogLevel = LogLevel.Warning;
            Reset();
        }

        private static bool _traceOn;

        public static bool TraceOn
        {
            get
            {
                return _traceOn;
            }
            set
            {
                _traceOn = value;
            }
        }

        /// <summary>
        /// Unregisters every logger, so loggers must be added again afterwards, then re-reads the
        /// settings with the current DefaultLogLevel and TraceOn as fallbacks.
        /// </summary>
        public static void Reset()
        {
            ClearLoggers();
            ApplyLoggingConfigurationFromApplicationSettingsOrSetDefaults(DefaultLogLevel, TraceOn);
        }

        /// <summary>
        /// When true, Trace also forwards its messages to the loggers at Debug level.
        /// </summary>
        public static bool WriteTraceAsDebugToLoggers { get; set; }

        public static void ApplyLoggingConfigurationFromApplicationSettingsOrSetDefaults(LogLevel defaultLogLevel, bool traceOn)
        {
            // An absent or unparsable setting falls back to the traceOn argument; bool.TryParse
            // accepts true or false in any letter case.
            var traceSetting = ApplicationSettings.GetAppSetting("Logger.Trace", true);
            if (traceSetting != null)
            {
                if (!bool.TryParse(traceSetting, out _traceOn))
                {
                    _traceOn = traceOn;
                }
            }
            else
            {
                _traceOn = traceOn;
            }

            var loggingLevelSetting = ApplicationSettings.GetAppSetting("Logger.LogLevel", true);
            if (loggingLevelSetting != null)
            {
                LogLevel logLevel;
                // Enum.TryParse matches names case-sensitively and also accepts numeric strings;
                // only a successful parse changes DefaultLogLevel, which AddLogger later gives to
                // new loggers.
                if (Enum.TryParse(loggingLevelSetting, out logLevel))
                {
                    DefaultLogLevel = logLevel;
                    SetLogLevel(logLevel);
                }
                else
                {
                    // The error goes only to the loggers registered at that moment, and during
                    // type initialization there are none. The fallback level is applied, but
                    // DefaultLogLevel keeps its previous value.
                    Error("Unable to parse log level from application setting \"Logger.LogLevel\", "
                        + "provided value was " + loggingLevelSetting + ", "
                        + "possible values are: \"" + LogLevel.Error.ToString() + "\", \"" + LogLevel.Warning.ToString() + "\", \"" + LogLevel.Information.ToString() + "\". "
                        + "Falling back to default log level: " + defaultLogLevel.ToString());
                    SetLogLevel(defaultLogLevel);
                }
            }
            else
            {
                SetLogLevel(defaultLogLevel);
            }

            // Left unchanged when the setting is absent; any value other than a parsable true
            // turns it off.
            if (ApplicationSettings.GetAppSetting("Logger.WriteTraceAsDebugToLoggers", true) != null)
            {
                bool writeTracerAsDebug;
                WriteTraceAsDebugToLoggers = bool.TryParse(ApplicationSettings.GetAppSetting("Logger.WriteTraceAsDebugToLoggers", true), out writeTracerAsDebug) && writeTracerAsDebug;
            }
        }

        /// <summary>
        /// Applies the level to every registered logger, and LoggerBase subclasses overwrite all
        /// their categories with it; DefaultLogLevel is not changed here.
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
        /// Level given to each logger when AddLogger registers it.
        /// </summary>
        public static LogLevel DefaultLogLevel { get; set; }

        public static Dictionary<string, LoggingCategory> LoggingCategories
        {
            get
            {
                lock (Logger._loggers)
                {
                    var toReturn = new Dictionary<string, LoggingCategory>();
                    foreach (var logger in _loggers)
                    {
                        foreach (var keyValuePair in logger.LoggingCategories)
                        {
                            // Merges categories across loggers into a new dictionary on each call;
                            // when two loggers hold the same key, the entry from the earlier
                            // logger in the list is kept.
                            if (!toReturn.ContainsKey(keyValuePair.Key))
                            {
                                toReturn.Add(keyValuePair.Value.Name, keyValuePair.Value);
                            }
                        }
                    }

                    return toReturn;
                }
            }
        }

        public static IEnumerable<ILogger> Loggers
        {
            get
            {
                lock (_loggers)
                {
                    // Returns a snapshot copy, so callers can iterate it without holding the lock.
                    return new List<ILogger>(_loggers);
                }
            }
        }

        public static void AddLogger(ILogger logger)
        {
            lock (_loggers)
            {
                // Adding the same instance twice is ignored; a newly added logger receives
                // SetLogLevel(DefaultLogLevel).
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
        /// Dispatches by level to the matching overload. force only matters for Information, and
        /// any other level value, Debug included, writes nothing.
        /// </summary>
        public static void Write(LogLevel logLevel, DateTime timestamp, string category, string message, bool force = false)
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
                    Information(timestamp, category, message, force);
                    break;
            }
        }
        
        /// <summary>
        /// Running counts of messages passed to WriteInternal per level, taken before any logger
        /// filtering; Debug and Trace messages are not counted.
        /// </summary>
        public static long NumErrorsLogged;
        public static long NumWarningsLogged;
        public static long NumInformationsLogged;

        public static void Error(DateTime timestamp, string category, string message)
        {
            WriteInternal(timestamp, category, message, LogLevel.Error);
        }

        public static void Error(string category, string message)
        {
            Error(CalrefenDateTime.Now, category, message);
        }

        public static void Error(string message)
        {
            Error(CalrefenDateTime.Now, Logger.DefaultLoggingCategory, message);
        }

        /// <summary>
        /// Errors log the formatted exception tree, while the Warning, Information and Debug
        /// overloads use Exception.ToString.
        /// </summary>
        public static void Error(Exception exception)
        {
            Error(exception.GetWellFormatedExceptionTree());
        }

        public static void Error(string category, Exception exception)
        {
            Error(category, exception.GetWellFormatedExceptionTree());
        }

        public static void Warning(DateTime timestamp, string category, string message)
        {
            WriteInternal(timestamp, category, message, LogLevel.Warning);
        }

        public static void Warning(string category, string message)
        {
            Warning(CalrefenDateTime.Now, category, message);
        }

        public static void Warning(string message)
        {
            Warning(CalrefenDateTime.Now, Logger.DefaultLoggingCategory, message);
        }

        public static void Warning(Exception exception)
        {
            Warning(exception.ToString());
        }

        /// <summary>
        /// force makes LoggerBase subclasses write the message whatever their category levels are.
        /// </summary>
        public static void Information(DateTime timestamp, string category, string message, bool force = false)
        {
            WriteInternal(timestamp, category, message, LogLevel.Information, force);
        }

        public static void Information(string category, string message, bool force = false)
        {
            Information(CalrefenDateTime.Now, category, message, force);
        }

        public static void Information(string message, bool force = false)
        {
            Information(CalrefenDateTime.Now, Logger.DefaultLoggingCategory, message, force);
        }

        public static void Information(Exception exception, bool force = false)
        {
            Information(exception.ToString(), force);
        }

        public static void Debug(DateTime timestamp, string category, string message, bool force = false)
        {
            WriteInternal(timestamp, category, message, LogLevel.Debug, force);
        }

        public static void Debug(string category, string message, bool force = false)
        {
            Debug(CalrefenDateTime.Now, category, message, force);
        }

        public static void Debug(string message, bool force = false)
        {
            Debug(CalrefenDateTime.Now, Logger.DefaultLoggingCategory, message, force);
        }

        public static void Debug(Exception exception, bool force = false)
        {
            Debug(exception.ToString(), force);
        }
        
        /// <summary>
        /// Does nothing unless TraceOn. The line goes to System.Diagnostics.Trace, and to the
        /// loggers too when WriteTraceAsDebugToLoggers is set.
        /// </summary>
        public static void Trace(string category, string message)
        {
            if (TraceOn)
            {
                System.Diagnostics.Trace.WriteLine(Logger.GetTimeString(CalrefenDateTime.Now) + " [" + category + "] [TRACE] : " + message);

                if (WriteTraceAsDebugToLoggers)
                {
                    // The message is forced so loggers do not filter it out, and trace is false so
                    // WriteToLogger does not write the same Trace line twice; this path skips the
                    // counters.
                    WriteToLogger(CalrefenDateTime.Now, category, message, LogLevel.Debug, true, false);
                }
            }
        }
        
        /// <summary>
        /// Renders the lowest maxLength bits, most significant first, with a space before each
        /// group of four counted from the right. Example: input 5 with maxLength 8 gives "0000
        /// 0101".
        /// </summary>
        public static string ConvertByteToBinaryString(UInt64 input, int maxLength = 32)
        {
            var tmp = new StringBuilder(maxLength);

            for (var i = maxLength - 1; i >= 0; --i)
            {
                tmp.Append((input >> i & 0x01) == 0x01 ? "1" : "0");

                if (i > 0 && (i % 4) == 0)
                {
                    tmp.Append(' ');
                }
            }

            return tmp.ToString();
        }

        public static string GetDateTimeString(DateTime dateTime)
        {
            return string.Format("{0:D4}-{1:D2}-{2:D2} {3}", dateTime.Year, dateTime.Month, dateTime.Day, GetTimeString(dateTime));
        }

        /// <summary>
        /// Example: 9 h 5 min 3 s 7 ms renders as "09:05:03.007".
        /// </summary>
        public static string GetTimeString(DateTime dateTime)
        {
            return string.Format("{0:D2}:{1:D2}:{2:D2}.{3:D3}", dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Millisecond);
        }

        #region Helper methods

        /// <summary>
        /// Calls to this method are removed when the calling code is compiled without the DEBUG
        /// symbol.
        /// </summary>
        [Conditional("DEBUG")]
        public static void DebugTrace(string message)
        {
            System.Diagnostics.Trace.WriteLine(string.Format("[DT][{0}][ThreadID {1}] {2}", GetTimeString(CalrefenDateTime.Now), Environment.CurrentManagedThreadId, message));
        }

        /// <summary>
        /// Swallows every exception, so logging never throws into the caller.
        /// </summary>
        static void WriteInternal(DateTime timestamp, string category, string message, LogLevel logLevel, bool force = false)
        {
            try
            {
                switch (logLevel)
                {
                    case LogLevel.Error:
                        ++NumErrorsLogged;
                        break;
                    case LogLevel.Warning:
                        ++NumWarningsLogged;
                        break;
                    case LogLevel.Information:
                        ++NumInformationsLogged;
                        break;
                }

                WriteToLogger(timestamp, category, message, logLevel, force);
            }
            catch (Exception)
            { }
        }

        private static void WriteToLogger(DateTime timestamp, string category, string message, LogLevel logLevel, bool force = false, bool trace = true)
        {
            bool traceLogged = false;

            // Iterates a copy of the list, and each logger's exception is caught so the other
            // loggers still receive the message.
            foreach (var logger in Loggers)
            {
                if (logger is TraceOutputLogger)
                {
                    traceLogged = true;
                }

                try
                {
                    logger.Write(timestamp, category, message, logLevel, force);
                }
                catch (Exception)
                { }
            }

            // Writes the message to Trace only when no TraceOutputLogger has already done so,
            // stamped with the current time instead of the message's timestamp.
            if (TraceOn && !traceLogged && trace)
            {
                System.Diagnostics.Trace.WriteLine(Logger.GetTimeString(CalrefenDateTime.Now) + " [" + category + "] [TRACE] : " + message);
            }
        }

        #endregion
        #region PropertyChanged
        public static event PropertyChangedEventHandler PropertyChanged;

        protected static void OnPropertyChanged(String propertyName)
        {
            // The event is static, so the sender passed is null; the handler is copied to a local
            // before the null check.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(null, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
