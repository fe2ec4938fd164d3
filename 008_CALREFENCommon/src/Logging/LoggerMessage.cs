/*
 * Plain mutable record of one log entry. ToString renders it as the full-format timestamp, then
 * category and level in brackets, then the text.
 */
using System;

using CALREFEN.Common.Utility;

namespace CALREFEN.Common.Logging
{
    public class LoggerMessage
	{
		public LogLevel LogLevel { get; set; }
		public DateTime Timestamp { get; set; }
		public string Category { get; set; }
		public string Message { get; set; }

		public LoggerMessage(LogLevel logLevel, string category, DateTime timestamp, string message)
		{
			LogLevel = logLevel;
			Category = category;
			Timestamp = timestamp;
			Message = message;
		}

		public override string ToString()
		{
            return string.Format("{0}: [{1}][{2}] {3}", FileSystemUtility.GetFullFormatedTimestampString(Timestamp), Category, this.LogLevel, Message);
		}
	}
}
