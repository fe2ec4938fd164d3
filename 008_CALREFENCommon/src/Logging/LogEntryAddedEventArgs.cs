/*
 * Event data that carries one log line as text, set once at construction.
 */
using System;

namespace CALREFEN.Common.Logging
{
    public class LogEntryAddedEventArgs : EventArgs
    {
        public LogEntryAddedEventArgs(string line)
        {
            Line = line;
        }

        public string Line { get; private set; }
    }
}
