/*
 * Writes each log entry that passes the level filter to the console as one line of time, category,
 * level and message, and can color warnings yellow and errors red.
 */
using System;

namespace CALREFEN.Common.Logging
{
    public class ConsoleOutputLogger : LoggerBase
    {
        readonly bool _coloredOutput;

        public ConsoleOutputLogger()
            :this(false)
        {
        }

        public ConsoleOutputLogger(bool coloredOutput)
        {
            _coloredOutput = coloredOutput;
        }

        protected override void WriteInternal(DateTime timestamp, string category, string message, LogLevel logLevel)
        {
            // Locking keeps the color change, the write and the color restore of one entry
            // together for all writers using this instance.
            lock (this)
            {
                var originalColor = Console.ForegroundColor;
                if (_coloredOutput)
                {
                    // Only Warning and Error get a color; other levels print in the current color.
                    switch (logLevel)
                    {
                        case LogLevel.Warning:
                            {
                                Console.ForegroundColor = ConsoleColor.Yellow;
                            }
                            break;
                        case LogLevel.Error:
                            {
                                Console.ForegroundColor = ConsoleColor.Red;
                            }
                            break;
                    }
                }

                // The time comes from Logger.GetTimeString, so no date is printed; a null category
                // or message prints as empty text.
                Console.WriteLine("{0} [{1}] [{2}] : {3}", Logger.GetTimeString(timestamp), category, logLevel, message);
                if (_coloredOutput)
                {
                    Console.ForegroundColor = originalColor;
                }
            }
        }
    }
}
