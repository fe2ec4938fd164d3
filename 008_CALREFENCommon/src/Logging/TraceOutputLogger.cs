/*
 * Writes filtered log messages to System.Diagnostics.Trace as time, category, level and text;
 * while one of these is registered, Logger skips its own trace copy.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;

using CALREFEN.Common.Utility;

namespace CALREFEN.Common.Logging
{
	public class TraceOutputLogger : LoggerBase
	{
        protected override void WriteInternal(DateTime timestamp, string category, string message, LogLevel logLevel)
        {
            Trace.WriteLine(string.Format("{0} [{1}] [{2}] : {3}", Logger.GetTimeString(timestamp), category, logLevel, message));
        }
    }
}
