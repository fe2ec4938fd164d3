/*
 * Extends ILogger with a display name and with exporting a named event log as byte data, which can
 * be narrowed by prefix, time span or size.
 */
using CALREFEN.Common.Data;
using System;

namespace CALREFEN.Common.Logging
{
    public interface IEventLogLogger : ILogger
    {
        NamedByteData GetEventLogAsNamedByteData(string logName, string prefix = null, TimeSpan? timeSpan = null, int? maxLogSize = null);

        string LogDisplayName { get; }
    }
}
