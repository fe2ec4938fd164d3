/*
 * Runs one long-running background worker that drains a blocking collection of queue items and
 * hands each item to the subclass's ProcessQueueItem. EnqueItem adds an item only while the
 * service is started and the queue is below MaximumQueueLength. Otherwise the item is dropped, and
 * a full queue starts one handler task that by default stops the service. Starting creates a fresh
 * cancellation source and the worker task; stopping cancels that source and waits a bounded time
 * for the worker. A processing failure goes through OnError, and its default result of true stops
 * the service from a separate task.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CALREFEN.Babel;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;

namespace CALREFEN.Toolkit.Services
{
    public abstract class QueueServiceBase : ServiceBase
    {
        /// <summary>
        /// Handler task started by the first overflow. It is reset to null on each start, so an
        /// overflow triggers the handler at most once per started period.
        /// </summary>
        private Task _queueSizeLimitReachedHandlerTask;
        [Property("QueueLength", "Maximum Items in Service Queue", "General", "Defines the maximum amount of items in service queue.", 500, 500, 500000)]
        public virtual int MaximumQueueLength { get; set; }

        public int CurrentQueueLength { get { return Items.Count; } }
        protected BlockingCollection<QueueItem> Items { get; set; }
        protected CancellationTokenSource CurrentCancellationTokenSource { get; set; }
        protected Task CurrentTask { get; set; }
        public bool IsProcessing { get; set; }

        /// <summary>
        /// True while items are waiting or the worker is inside ProcessQueueItem, so an empty
        /// collection alone does not mean all work is done.
        /// </summary>
        public virtual bool HasUnprocessedItems
        {
            get { return Items.Any() || IsProcessing; }
        }

        private readonly object _queueSizeLimitereachedHandlerTaskSyncRoot = new object();


        protected QueueServiceBase()
        {
            MaximumQueueLength = 500;
            // The base class creates the collection only here, so items still queued when the
            // service stops remain and are processed after the next start.
            Items = new BlockingCollection<QueueItem>();
        }

        protected override void OnStarted() { }

        private void ProcessQueueItems()
        {
            try
            {
                // The source is read once, so this loop keeps watching the source that was current
                // when the worker started.
                var cancellationTokenSource = CurrentCancellationTokenSource;
                while (!cancellationTokenSource.IsCancellationRequested)
                {
                    // wait for another item or the cancelation signal
                    if (!CanTakeNextItem(cancellationTokenSource.Token))
                        continue;
                    // Blocks until an item arrives; a null result means the wait was cancelled,
                    // and the worker exits.
                    var item = TakeItem();
                    if (item == null)
                        return;
                    try
                    {
                        IsProcessing = true;

                        ProcessQueueItem(item);
                        // Runs only when ProcessQueueItem returned without throwing.
                        OnItemProcessedAndDequeued(item);
                    }
                    catch (Exception exception)
                    {
                        // A failure during shutdown is turned into a cancellation and caught
                        // below, so the item is not counted as failed and OnError is not called.
                        if (cancellationTokenSource.IsCancellationRequested)
                            throw new TaskCanceledException();

                        item.ErrorCount++;
                        item.LastException = exception;
                        LocalizableText optionalTemporaryUnavailableMessage;
                        if (OnError(item, out optionalTemporaryUnavailableMessage))
                        {
                            // The stop runs on another task because stopping waits for this worker
                            // task, and calling it here would make the worker wait on itself until
                            // the timeout.
                            Task.Factory.StartNew(() => StopService(optionalTemporaryUnavailableMessage, true));
                        }
                    }
                    finally
                    {
                        IsProcessing = false;
                    }
                }
            }
            catch (TaskCanceledException)
            {
                Logger.Information(GetType().Name + " Task canceled.");
            }
        }

        private QueueItem TakeItem()
        {
            try
            {
                // Take throws OperationCanceledException once the token is cancelled, including
                // while it blocks on an empty collection.
                return Items.Take(CurrentCancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
                Logger.Information(GetType().Name + " Task canceled.");
                return null;
            }
        }

        /// <summary>
        /// Lets a subclass hold back the next take; when it returns false, the loop re-checks
        /// cancellation and asks again.
        /// </summary>
        protected virtual bool CanTakeNextItem(CancellationToken cancellationToken)
        {
            return true;
        }

        protected virtual void OnItemProcessedAndDequeued(QueueItem queueItem)
        {

        }

        protected abstract void ProcessQueueItem(QueueItem queueItem);

        protected void EnqueItem(QueueItem queueItem)
        {
            if (!IsStarted)
            {
                Logger.Error(string.Format("The service {0} is currently not started and cannot enqueue items!", Name));
                return;
            }

            // Example with MaximumQueueLength 500: while 500 items are queued, every further item
            // is discarded, and only the first of them starts the handler.
            if (Items.Count >= MaximumQueueLength)
            {
                // The null check outside the lock avoids locking on later overflows; the check
                // inside makes concurrent callers start just one handler.
                if (_queueSizeLimitReachedHandlerTask == null)
                {
                    lock (_queueSizeLimitereachedHandlerTaskSyncRoot)
                    {
                        if ((_queueSizeLimitReachedHandlerTask == null) && (_queueSizeLimitReachedHandlerTask == null))
                            _queueSizeLimitReachedHandlerTask = Task.Factory.StartNew(OnQueuesizeLimitReachedAsync);
                    }
                }

                return;
            }
            Items.Add(queueItem);
        }


        /// <summary>
        /// Default reaction to a full queue: force-stop the service with a queue-full message, then
        /// log the reason and publish a system event.
        /// </summary>
        protected virtual void OnQueuesizeLimitReachedAsync()
        {
            StopService(new LocalizableText("ERR_SERVICE_QUEUE_FULL {0}{1}", Name, MaximumQueueLength), true);

            var message = string.Format("The processing queue of the service {0} of type {1} is full ({2}). " +
                                        "This can happen if the system collects data faster than it is able to process them, or when the data sink is not available. The service will be stopped! " +
                                        "Unsaved items will be lost.", Name, GetType().Name, MaximumQueueLength);
            Logger.Error(Name, message);
            InvokeSystemEventWithCategory(LogLevel.Error, Name,
                "ERR_SERVICE_QUEUE_FULL {0}{1}", Name, MaximumQueueLength);
        }

        /// <summary>
        /// Publishes the user-facing message asynchronously with acknowledgement required and logs
        /// the full exception text. It returns true, which makes the worker stop the service; an
        /// override can return false to keep processing.
        /// </summary>
        protected virtual bool OnError(QueueItem item, out LocalizableText optionalTemporaryUnavailableMessage)
        {
            var exceptionString = item.LastException != null ? item.LastException.ToString() : "??";

            optionalTemporaryUnavailableMessage = BuildUserfriendlyErrorMessageFromError(item);

            InvokeSystemEventAsync(new SystemEventArgs(new SystemEvent(optionalTemporaryUnavailableMessage, LogLevel.Error, GetCompleteServiceName())
            {
                NeedsAcknowledge = true
            }));

            Logger.Error(Name, string.Format("The service {0} of type {1} will be stopped because of an unhandled expcetion: {2}", Name, GetType(), exceptionString));

            return true;
        }

        /// <summary>
        /// Uses the innermost exception's message, so wrapper exceptions do not hide the root
        /// cause.
        /// </summary>
        protected virtual LocalizableText BuildUserfriendlyErrorMessageFromError(QueueItem item)
        {
            var exceptionString = item.LastException != null ? item.LastException.GetBaseException().Message : "No exception available!";
            var id = new LocalizableText("ERR_SERVICE_WILL_STOP {0} {1}", Name, exceptionString);
            return id;
        }

        protected override bool OnStarting()
        {
            CurrentCancellationTokenSource = new CancellationTokenSource();
            _queueSizeLimitReachedHandlerTask = null;
            try
            {
                // LongRunning asks the scheduler for a dedicated thread, since the worker blocks
                // for the whole time the service runs.
                CurrentTask = Task.Factory.StartNew(ProcessQueueItems, TaskCreationOptions.LongRunning);
            }
            catch (Exception exception)
            {
                Logger.Error(Name, string.Format("Unable to start background worker: {0}", exception.Message));
                return false;
            }


            return (CurrentTask != null);
        }

        protected override void OnStopping(bool force)
        {
            OnStopping(5000, force);
        }

        /// <summary>
        /// StopService calls this before it clears IsStarted, so the started check passes during a
        /// normal stop.
        /// </summary>
        protected virtual void OnStopping(int shutDownTimeMs, bool force)
        {
            if (CurrentTask == null || !IsStarted)
                return;

            CurrentCancellationTokenSource.Cancel();

            // Example: with the default 5000 ms, a worker stuck in ProcessQueueItem is left
            // running after five seconds, the stop goes on, and only an error is logged.
            if (CurrentTask.Wait(shutDownTimeMs) == false)
            {
                Logger.Error(Name, string.Format("The background task did not finish within the timeout of {0}ms!",
                    shutDownTimeMs));
            }
        }
    }
}
