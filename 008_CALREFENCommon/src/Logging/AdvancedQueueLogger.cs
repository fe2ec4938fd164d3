/*
 * Keeps recent log messages in memory as LoggerMessage objects and notifies listeners on each add.
 * A write that passes the base filtering enqueues the message, trims the queue down to MaxEntries
 * and then raises QueueChanged. A null message is ignored and raises no event.
 */
using System;
using System.Collections.Concurrent;

using CALREFEN.Common.Utility;

namespace CALREFEN.Common.Logging
{
	public class AdvancedQueueLogger : LoggerBase
	{
		public int MaxEntries { get; set; }
        public ConcurrentQueue<LoggerMessage> Queue { get; private set; }

		public AdvancedQueueLogger()
		{
			Queue = new ConcurrentQueue<LoggerMessage>();
			MaxEntries = 1000;
		}

		public event EventHandler<EventArgs<LoggerMessage>> QueueChanged;
		private void InvokeQueueChanged(LoggerMessage message)
		{
            QueueChanged?.Invoke(this, new EventArgs<LoggerMessage>(message));
        }

        protected override void WriteInternal(DateTime timestamp, string category, string message, LogLevel logLevel)
        {
            if (message == null)
            {
                return;
            }

            var loggerMessage = new LoggerMessage(logLevel, category, timestamp, message);
            Queue.Enqueue(loggerMessage);
            // Example: with MaxEntries at 1000 and 1000 entries queued, the 1001st write dequeues
            // exactly one entry, the oldest.
            while (Queue.Count > MaxEntries)
            {

                Queue.TryDequeue(out LoggerMessage tmp);
            }

            InvokeQueueChanged(loggerMessage);
        }

		public void Clear()
		{
			Queue = new ConcurrentQueue<LoggerMessage>();
		}
	}
}
