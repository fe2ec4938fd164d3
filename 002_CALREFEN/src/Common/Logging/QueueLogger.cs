/*
 * Keeps the most recent log lines in memory as preformatted strings, raises QueueChanged with each
 * new line, and can write the current lines to a file. A line that passes LoggerBase's filter is
 * formatted and enqueued, the oldest lines are removed until the count is at most MaxEntries, and
 * then the event fires.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using CALREFEN.Common.Utility;

namespace CALREFEN.Common.Logging
{
    public class LogEntryAddedEventArgs : System.EventArgs
    {
        public string Line { get; private set; }

        public LogEntryAddedEventArgs(string line)
        {
            Line = line;
        }
    }

    public class QueueLogger : LoggerBase
    {
        bool _simpleFormat;

        #region Events

        public event EventHandler<EventArgs<string>> QueueChanged;

        #endregion Events

        #region Public Properties

        public int MaxEntries { get; set; }
        public ConcurrentQueue<string> Queue { get; private set; }

        #endregion Public Properties

        #region Constructor

        public QueueLogger(bool simpleFormat = true)
            : this(1000, simpleFormat)
        {
        }

        /// <summary>
        /// items sets MaxEntries, which is 1000 when the other constructor is used; simpleFormat
        /// decides whether category and level appear in each line.
        /// </summary>
        public QueueLogger(int items, bool simpleFormat = true)
        {
            MaxEntries = items;
            Queue = new ConcurrentQueue<string>();
            _simpleFormat = simpleFormat;
        }

        #endregion Constructor

        #region Private Methods

        void InvokeQueueChanged(string s)
        {
            QueueChanged?.Invoke(this, new EventArgs<string>(s));
        }

        #endregion Private Methods

        #region Protected Methods

        protected override void WriteInternal(DateTime timestamp, string category, string message, LogLevel logLevel)
        {
            if (message == null)
            {
                return;
            }

            // The simple format keeps only timestamp and message, as "timestamp: text"; the full
            // format gives "timestamp: [category][level] text". The timestamp uses DateTime's
            // default current-culture form.
            var queueEntry = string.Format(
                _simpleFormat ? "{0}: {3}" : "{0}: [{1}][{2}] {3}",
                timestamp,
                category,
                logLevel,
                message);
            Queue.Enqueue(queueEntry);
            while (Queue.Count > MaxEntries)
            {
                string removedEntry;
                Queue.TryDequeue(out removedEntry);
            }

            InvokeQueueChanged(queueEntry);
        }

        #endregion Protected Methods

        #region Public Methods

        public void Clear()
        {
            Queue = new ConcurrentQueue<string>();
        }

        #endregion Public Methods

        /// <summary>
        /// Takes a point-in-time copy of the queue, then creates or overwrites the file with one
        /// line per entry, oldest first; lines written after the copy are not included.
        /// </summary>
        public void SaveLogFile(string logFilePath)
        {
            string[] logEntries = null;
            logEntries = Queue.ToArray();

            using (var streamWriter = File.CreateText(logFilePath))
            {
                foreach (var line in logEntries)
                {
                    streamWriter.WriteLine(line);
                }
            }
        }
    }
}
