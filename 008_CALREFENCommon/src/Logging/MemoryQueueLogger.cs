/*
 * Keeps the most recent formatted log lines in a bounded in-memory queue that can be read back or
 * saved to a file. A write formats a line, enqueues it and drops the oldest lines beyond
 * MaxEntries. Clear swaps in an empty queue.
 */
using System;
using System.Collections.Concurrent;
using System.IO;

using CALREFEN.Common.IO;
using CALREFEN.Common.Utility;

namespace CALREFEN.Common.Logging
{
	public class MemoryQueueLogger : LoggerBase
	{
		private bool _simpleFormat;
		private ConcurrentQueue<string> _queue;
		public int MaxEntries { get; set; }

		/// <summary>
		/// Defaults to keeping 1000 lines.
		/// </summary>
		public MemoryQueueLogger(bool simpleFormat = true) : this(1000, simpleFormat)
		{ }

        private readonly object _syncRoot = new object();

        public MemoryQueueLogger(int items, bool simpleFormat = true)
        {
            MaxEntries = items;
            _queue = new ConcurrentQueue<string>();
            _simpleFormat = simpleFormat;
        }

		protected override void WriteInternal(DateTime timestamp, string category, string message, LogLevel logLevel)
		{
            lock (_syncRoot)
            {
                if (message == null)
                {
                    return;
                }

                // The simple format keeps only the timestamp and text, as "time: text"; the full
                // format adds "[category][level]".
                var line = string.Format(_simpleFormat ? "{0}: {3}" : "{0}: [{1}][{2}] {3}", timestamp, category, logLevel, message);
                _queue.Enqueue(line);
                while (_queue.Count > MaxEntries)
                {
                    // throw the oldest entries away if we hit the maximum
                    string tmp;
                    _queue.TryDequeue(out tmp);
                }
            }
		}

		public void Clear()
		{
            lock (_syncRoot)
            {
                _queue = new ConcurrentQueue<string>();
            }
		}

		public void SaveLogFile(string logFilePath, bool clearQueue = false)
		{
            string[] messages = null;
            lock (_queue)
            {
                // The snapshot is taken first so the file is written outside the lock; with
                // clearQueue set, the queue is replaced right after the copy.
                messages = _queue.ToArray();
                if (clearQueue)
                {
                    Clear();
                }
            }

			using (StreamWriter sw = CalrefenFile.CreateText(logFilePath))
			{
				foreach (string str in messages)
				{
					sw.WriteLine(str);
				}
			}
		}

		public string[] GetEntries()
		{
            lock (_queue)
            {
                // Returns a copy, oldest line first.
                return _queue.ToArray();
            }
		}
	}
}
