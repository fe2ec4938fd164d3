/*
 * Keeps the most recent log entries in memory as LoggerMessage objects so a viewer can read them
 * and be told of each new one. Messages that pass LoggerBase's level filter reach WriteInternal,
 * which appends them to a concurrent queue, drops the oldest once the count exceeds MaxEntries,
 * and then raises QueueChanged with the new entry.
 */
using System;
using System.Collections.Concurrent;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;

namespace CALREFEN.Common.Logging
{
    public class AdvancedQueueLogger : LoggerBase
    {
        #region Events

        public event EventHandler<EventArgs<LoggerMessage>> QueueChanged;

        #endregion Events

        #region Public Properties

        /// <summary>
        /// Cap on kept entries, 1000 by default; trimming happens only on the next write, so
        /// lowering it does not shrink the queue at once.
        /// </summary>
        public int MaxEntries { get; set; }
        public ConcurrentQueue<LoggerMessage> Queue { get; private set; }

        #endregion Public Properties

        #region Constructor

        public AdvancedQueueLogger()
        {
            Queue = new ConcurrentQueue<LoggerMessage>();
            MaxEntries = 1000;
        }

        #endregion Constructor

        #region Private Methods

        void InvokeQueueChanged(LoggerMessage message)
        {
            QueueChanged?.Invoke(this, new EventArgs<LoggerMessage>(message));
        }

        #endregion Private Methods

        #region Protected Methods

        protected override void WriteInternal(DateTime timestamp, string category, string message, LogLevel logLevel)
        {
            if (message == null)
            {
                return;
            }

            var queueEntry = new LoggerMessage(logLevel, category, timestamp, message);
            Queue.Enqueue(queueEntry);

            // Trimming runs before QueueChanged, so handlers see at most MaxEntries items.
            while (Queue.Count > MaxEntries)
            {
                LoggerMessage removedEntry;
                Queue.TryDequeue(out removedEntry);
            }

            InvokeQueueChanged(queueEntry);
        }

        #endregion Protected Methods

        #region Public Methods

        public void Clear()
        {
            Queue = new ConcurrentQueue<LoggerMessage>();
        }

        #endregion Public Methods
    }
}
