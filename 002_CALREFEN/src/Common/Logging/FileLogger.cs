/*
 * Appends log lines to a text file without making the caller wait on disk I/O. WriteInternal
 * formats a line, puts it on a concurrent queue and fires a one-shot timer at once; the timer
 * callback drains the queue under a lock and appends each line to FilePath. The constructor fires
 * the timer once too, which finds an empty queue.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace CALREFEN.Common.Logging
{
    public class FileLogger : LoggerBase
    {
        #region Fields

        readonly object _fileLock = new object();

        #endregion Fields

        #region Constructor

        public FileLogger(string filePath)
        {
            FilePath = filePath;
            Queue = new ConcurrentQueue<string>();
            WriteTimer = new Timer(WriteToFile);
            WriteTimer.Change(0, Timeout.Infinite);
        }

        #endregion Constructor

        #region Public Properties

        public string FilePath { get; private set; }
        protected ConcurrentQueue<string> Queue { get; set; }
        protected readonly Timer WriteTimer;

        #endregion Public Properties

        #region Private Methods

        void WriteToFile(object state)
        {
            lock (_fileLock)
            {
                string line;
                // Each line is appended on its own; when an append throws, the exception is
                // swallowed, that line is not re-queued, and the loop goes on to the next.
                while (Queue.TryDequeue(out line))
                {
                    try
                    {
                        File.AppendAllLines(FilePath, new[] { line });
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        #endregion Private Methods

        #region Protected Methods

        protected override void WriteInternal(DateTime timestamp, string category, string message, LogLevel logLevel)
        {
            // A null, empty or whitespace category is left out, giving "[timestamp][Warning]
            // text"; the timestamp uses DateTime's default current-culture form.
            var line = string.Format(
                string.IsNullOrWhiteSpace(category) ? "[{0}][{1}] {3}" : "[{0}][{1}][{2}] {3}",
                timestamp,
                logLevel,
                category,
                message);

            Queue.Enqueue(line);
            WriteTimer.Change(0, Timeout.Infinite);
        }

        #endregion Protected Methods
    }
}
