/*
 * Prints filtered log messages to the console as time, category, level and text, optionally in
 * yellow for warnings and red for errors.
 */
using System;

using CALREFEN.Common.Utility;

namespace CALREFEN.Common.Logging
{
    public class ConsoleOutputLogger : LoggerBase
    {
        readonly bool _coloredOutput;

        public ConsoleOutputLogger() : this(false)
        { }

        public ConsoleOutputLogger(bool coloredOutput)
        {
            _coloredOutput = coloredOutput;
        }

        protected override void WriteInternal(DateTime timestamp, string category, string message, LogLevel logLevel)
        {
            // Locking this instance keeps the color change, the line and the color restore
            // together, so two writes through the same logger cannot mix their colors.
            lock (this)
            {
                // The previous color is saved so it can be put back after the line; all other
                // levels print in that color unchanged.
                var curr = Console.ForegroundColor;

                if (_coloredOutput)
                {
                    switch (logLevel) {
                        case LogLevel.Warning:
                            Console.ForegroundColor = ConsoleColor.Yellow;
                            break;

                        case LogLevel.Error:
                            Console.ForegroundColor = ConsoleColor.Red;
                            break;
                    }
                }

                Console.WriteLine("{0} [{1}] [{2}] : {3}", Logger.GetTimeString(timestamp), category, logLevel, message);

                if (_coloredOutput)
                {
                    Console.ForegroundColor = curr;
                }
            }
        }
    }
}
