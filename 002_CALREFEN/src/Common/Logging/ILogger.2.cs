using System;
using System.Collections.Generic;

namespace CALREFEN.Common.Logging
{
    /// <summary>
    /// Logging provider interface.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Default log level.
        /// </summary>
        LogLevel DefaultLogLevel { get; }

        /// <summary>
        /// Dictionary which contains all logging categories.
        /// </summary>
        Dictionary<string, LoggingCategory> LoggingCategories { get; }

        /// <summary>
        /// Creates a new log entry.
        /// </summary>
        /// <param name="timestamp">Timestamp.</param>
        /// <param name="category">Logging category.</param>
        /// <param name="message">Log message.</param>
        /// <param name="logLevel">Log level</param>
        /// <param name="force">If set to <code>true</code> the logging data will be flushed into the logging file.</param>
        void Write(DateTime timestamp, string category, string message, LogLevel logLevel, bool force = false);

        /// <summary>
        /// Set the log level.
        /// </summary>
        /// <param name="logLevel">Log level</param>
        void SetLogLevel(LogLevel logLevel);
    }
}
