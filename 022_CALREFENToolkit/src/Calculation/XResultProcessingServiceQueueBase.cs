/*
 * Runs queued items one at a time on a dedicated named thread started by the constructor. Enqueue
 * adds without blocking to a bounded BlockingCollection and returns the item's task, or null when
 * the queue is full or adding fails; drops are counted and reported as a warning gated by a
 * one-minute interval. The worker takes items in FIFO order and runs each task synchronously,
 * logging failures and moving on, until Deinit cancels the token.
 */
namespace CALREFEN.Toolkit.Calculation
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using CALREFEN.Babel;
    using CALREFEN.Common;
    using CALREFEN.Common.Logging;

    /// <summary>
    /// Serializes items to queue.
    /// </summary>
    public abstract class XResultProcessingServiceQueueBase
    {
        private readonly string _name;
        private readonly BlockingCollection<IXResultProcessingServiceQueueItem> _queue;
        private int _dropCount;
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private readonly Interval _dropCountNotificationInterval = new Interval(TimeSpan.FromMinutes(1), true);

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="maxQueueLength">Max. queue length.</param>
        /// <param name="name">Name of queue.</param>
        protected XResultProcessingServiceQueueBase(int maxQueueLength, string name)
        {
            _name = name;
            _queue = new BlockingCollection<IXResultProcessingServiceQueueItem>(maxQueueLength);
            // A new Thread is a foreground thread, so it keeps the process alive until Deinit
            // cancels its Take.
            new Thread(Process) { Name = "ResultProcessingService " + _name }.Start();
        }

        /// <summary>
        /// Gets the current length of the queue.
        /// </summary>
        public int CurrentLength => _queue.Count;

        /// <summary>
        /// Gets the maximum length of the queue.
        /// </summary>
        public int MaxLength => _queue.BoundedCapacity;

        /// <summary>
        /// Performs cleanup when the service is stopped.
        /// </summary>
        public virtual void Deinit()
        {
            _cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Enqueues an item.
        /// </summary>
        /// <param name="item">The item to queue.</param>
        /// <returns>Returns the task of the item or null if the item could not be enqueued.</returns>
        protected Task Enqueue(IXResultProcessingServiceQueueItem item)
        {
            try
            {
                // Checked before the add too, so a pending drop count is reported on the next
                // enqueue once the interval has elapsed, even when that enqueue succeeds.
                CheckNotifyDropCount();
                // TryAdd without a timeout returns false at once when the queue is full; e.g. with
                // capacity 100 and 100 items waiting, the next item is dropped and null is
                // returned.
                if (_queue.TryAdd(item)) return item.Task;
                _dropCount++;
                CheckNotifyDropCount();
                return null;
            }
            catch (Exception ex)
            {
                SystemEvent.Fire(null, (string)new LocalizableText("ERR_RESULTPROCESSINGSERVICE_ADDITEM {0}{1}", new object[] { _name, item?.Name }), LogLevel.Error, true, ex, "ERR_RPS_ADDITEM", null, false);
                return null;
            }
        }

        private void CheckNotifyDropCount()
        {
            // Reports only when there are drops and the interval has elapsed; then the interval
            // restarts and the count goes back to zero.
            if (_dropCount <= 0 || !_dropCountNotificationInterval.IsElapsed(false)) return;
            SystemEvent.Fire(null, (string)new LocalizableText("WRN_RESULTPROCESSINGSERVICE_DROPPEDITEMS {0}{1}", new object[] { _name, _dropCount }), LogLevel.Warning, true, null, null, null, false);
            _dropCountNotificationInterval.Reset(false);
            _dropCount = 0;
        }

        private void Process()
        {
            try
            {
                while (true)
                {
                    // Take blocks until an item arrives; cancelling the token makes it throw
                    // OperationCanceledException, which ends the loop and leaves queued items
                    // unrun.
                    var item = _queue.Take(_cancellationTokenSource.Token);
                    try
                    {
                        // RunSynchronously does not rethrow a faulted task's exception, so the
                        // first inner exception is wrapped and thrown here to reach the log.
                        item.Task.RunSynchronously();
                        if (item.Task.Exception?.InnerExceptions.Any() == true)
                        {
                            throw new Exception("Processing error.", item.Task.Exception.InnerExceptions.First());
                        }
                    }
                    catch (Exception ex)
                    {
                        SystemEvent.Fire(null, (string)new LocalizableText("ERR_RESULTPROCESSINGSERVICE_RUNITEM {0}{1}", new object[] { _name, item?.Name }), LogLevel.Error, true, ex, "ERR_RPS_RUNITEM", null, false);
                    }
                }
            }
            catch (OperationCanceledException) when (_cancellationTokenSource.IsCancellationRequested)
            {
                // exit loop
            }
            catch (Exception ex)
            {
                SystemEvent.Fire(null, (string)new LocalizableText("ERR_RESULTPROCESSINGSERVICE_PROCESSITEMS {0}", new object[] { _name }), LogLevel.Error, true, ex, "ERR_RPS_PROCESSITEMS", null, false);
            }
        }
    }
}
