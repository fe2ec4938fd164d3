/*
 * Holds one log entry's level, category, time and text for in-memory use such as
 * AdvancedQueueLogger, and renders the entry as a single line with a timestamp format taken from
 * FileSystemUtility.
 */
using System;
using CALREFEN.Common.Utility;

namespace CALREFEN.Common.Logging
{
    public class LoggerMessage
    {
        #region Public Properties

        public LogLevel LogLevel { get; set; }

        public DateTime Timestamp { get; set; }

        public string Category { get; set; }

        public string Message { get; set; }

        #endregion Public Properties

        #region Constructor

        public LoggerMessage(LogLevel logLevel, string category, DateTime timestamp, string message)
        {
            LogLevel = logLevel;
            Category = category;
            Timestamp = timestamp;
            Message = message;
        }

        #endregion Constructor

        #region Public Methods

        public override string ToString()
        {
            // Produces "timestamp: [category][level] message".
            return $"{FileSystemUtility.GetFullFormatedTimestampString(Timestamp)}: [{Category}][{LogLevel}] {Message}";
        }

        #endregion Public Methods
    }
}
