using System;
using CALREFEN.Common.Logging;
using Tool.TestCenter.Core.Logging;

namespace TestCenter.Core.Logging;

/// <summary>
/// Motivation. Removing all Log that start with CALREFEN or ... is Difficult.
/// should create special Logger so can have more control over it
/// we want specific control of log form Calrefen so point Calrefen to this and can 
/// control what we want to see 
/// </summary>
public class TcToCalrefenLoggingWrapper : LoggerBase
{
    /// <summary>
    /// Info is suppressed by default; warnings and errors still get through unless SkipAll is set.
    /// </summary>
    public bool SkipInfo { get; set; } = true;

    public bool SkipAll { get; set; }

    protected override void WriteInternal(DateTime timestamp, string category, string message, LogLevel logLevel)
    {
        if (SkipAll)
        {
            return;
        }

        if (string.IsNullOrEmpty(category))
        {
            category = "Calrefen";
        }

        switch(logLevel)
        {
            // Debug (also named Verbose) falls through to the info path, so it is logged only when
            // SkipInfo is false.
            case LogLevel.Debug:
                break;
            case LogLevel.Warning:
                TcLog4NetWrapper.LogWarn(message, category);
                return;
            case LogLevel.Error:
                TcLog4NetWrapper.LogError(message, category);
                return;
        }

        if (!SkipInfo)
        {
            TcLog4NetWrapper.LogInfo(message, category);
        }
    }
}
