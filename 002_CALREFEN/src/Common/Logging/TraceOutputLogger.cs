/*
 * Sends each log entry that passes the level filter to System.Diagnostics.Trace in the console
 * logger's line format; while one is registered, Logger skips its own TraceOn output.
 */
using System;
using System.Diagnostics;

namespace CALREFEN.Common.Logging
{
    public class TraceOutputLogger : LoggerBase
    {
        protected override void WriteInternal(DateTime timestamp, string category, string message, LogLevel logLevel)
        {
            Trace.WriteLine(string.Format("{0} [{1}] [{2}] : {3}",
                Logger.GetTimeString(timestamp),
                category,
                logLevel,
                message));
        }
    }
}
