/*
 * Defines a logger that writes timestamped messages by category and level, together with the
 * LogLevel scale.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CALREFEN.Common.Logging
{
    public interface ILogger
    {
        LogLevel DefaultLogLevel { get; }
        Dictionary<string, LoggingCategory> LoggingCategories { get; }
        void Write(DateTime timestamp, string category, string message, LogLevel logLevel, bool force = false);
        void SetLogLevel(LogLevel logLevel);
    }

    /// <summary>
    /// The values rise with severity, from Debug (-1) through Information (0) and Warning (1) to
    /// Error (2). None is -2, below Debug.
    /// </summary>
    [DataContract(Name = "LogLevel")]
    public enum LogLevel
    {
        [EnumMember]
        Debug = -1,
        [EnumMember]
        Information = 0,
        [EnumMember]
        Warning = 1,
        [EnumMember]
        Error = 2,
        // No level, and other names callers use for the levels above.
        [EnumMember]
        None = -2,
        /// <summary>
        /// Verbose and Info share values with Debug and Information, so they compare equal to them.
        /// </summary>
        Verbose = Debug,
        Info = Information,
    }
}
