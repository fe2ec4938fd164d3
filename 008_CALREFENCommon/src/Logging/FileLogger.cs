/*
 * Appends formatted log lines to a file away from the caller's thread. A write enqueues a line and
 * fires a one-shot timer, whose callback drains the queue into the file one line at a time under a
 * lock.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

using CALREFEN.Common.IO;

namespace CALREFEN.Common.Logging
{
    public class FileLogger : LoggerBase
    {
        private readonly object _fileLock = new object();

        protected readonly Timer WriteTimer;

        public string FilePath { get; private set; }

        protected ConcurrentQueue<string> Queue { get; set; }

        public FileLogger(string filePath)
        {
            FilePath = filePath;
            Queue = new ConcurrentQueue<string>();
            WriteTimer = new Timer(WriteToFile);
            // Due time 0 with an infinite period runs the callback once right away and never
            // repeats; each write re-arms the timer the same way.
            WriteTimer.Change(0, Timeout.Infinite);
        }

        private void WriteToFile(object state)
        {
            lock (_fileLock)
            {
                string line;
                // The lock lets only one callback drain at a time; a line whose append throws is
                // dropped and draining continues.
                while (Queue.TryDequeue(out line))
                {
                    try
                    {
                        CalrefenFile.AppendAllLines(FilePath, new string[] { line });
                    }
                    catch (Exception)
                    {
                        // cannot log
                    }
                }
            }
        }

        protected override void WriteInternal(DateTime timestamp, string category, string message, LogLevel logLevel)
        {
            string line;
            // A blank category is left out, giving "[time][Warning] text" instead of
            // "[time][Warning][Net] text".
            line = string.IsNullOrWhiteSpace(category)
                ? string.Format("[{0}][{1}] {3}", timestamp, logLevel, category, message)
                : string.Format("[{0}][{1}][{2}] {3}", timestamp, logLevel, category, message);

            Queue.Enqueue(line);

            WriteTimer.Change(0, Timeout.Infinite);
        }
    }
}
