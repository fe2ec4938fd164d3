/*
 * Provides bounded work queues whose items are added from any thread and executed one at a time,
 * in arrival order, on a dedicated thread. When the queue is full, Enqueue drops the item instead
 * of blocking and counts the drop. The count is reported the next time an enqueue finds the
 * notification interval elapsed. Deinit cancels the worker's wait so its loop ends.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Logging;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Infrastructure;
using CALREFEN.Toolkit.Meta;
using CALREFEN.Toolkit.Model;

namespace CALREFEN.Toolkit.Calculation
{
    public abstract class XResultProcessingServiceQueueBase
    {
        private readonly string _name;
        private readonly BlockingCollection<IXResultProcessingServiceQueueItem> _queue;
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        protected XResultProcessingServiceQueueBase(int maxQueueLength, string name)
        {
            _name = name;
            _queue = new BlockingCollection<IXResultProcessingServiceQueueItem>(maxQueueLength);
            // The worker starts during construction and blocks in Take until an item arrives or
            // Deinit cancels.
            new Thread(Process) {Name = "ResultProcessingService " + _name}.Start();
        }

        public int CurrentLength => _queue.Count;

        public int MaxLength => _queue.BoundedCapacity;

        /// <summary>
        /// Created with a one-minute span, so drop warnings are throttled to roughly one per
        /// minute.
        /// </summary>
        private readonly Interval _dropCountNotificationInterval = new Interval(TimeSpan.FromMinutes(1), true);
        private int _dropCount;

        public virtual void Deinit()
        {
            _cancellationTokenSource.Cancel();
        }

        protected System.Threading.Tasks.Task Enqueue(IXResultProcessingServiceQueueItem item)
        {
            try
            {
                // Checked before adding as well, so pending drops still get reported once the
                // queue accepts items again.
                CheckNotifyDropCount();

                // TryAdd without a timeout returns false at once when BoundedCapacity is reached.
                // The caller then receives null instead of the item's task.
                if (_queue.TryAdd(item))
                {
                    return item.Task;
                }

                _dropCount++;
                CheckNotifyDropCount();
                
                return null;
            }
            catch (Exception e)
            {
                SystemEvent.Fire(
                    null,
                    new LocalizableText("ERR_RESULTPROCESSINGSERVICE_ADDITEM {0}{1}", _name, item?.Name),
                    LogLevel.Error,
                    sendOutWebUI: true,
                    e: e,
                    icd: "ERR_RPS_ADDITEM");
                return null;
            }
        }

        private void CheckNotifyDropCount()
        {
            // Reports only when drops are pending and the interval has elapsed. Afterwards the
            // interval is reset and the count starts again from zero.
            if (_dropCount <= 0 || !_dropCountNotificationInterval.IsElapsed())
            {
                return;
            }

            SystemEvent.Fire(
                null,
                new LocalizableText(
                    "WRN_RESULTPROCESSINGSERVICE_DROPPEDITEMS {0}{1}",
                    _name,
                    _dropCount),
                LogLevel.Warning,
                sendOutWebUI: true);

            _dropCountNotificationInterval.Reset(false);
            _dropCount = 0;
        }

        private void Process()
        {
            try
            {
                while (true)
                {
                    // After Deinit, Take throws OperationCanceledException, which the filtered
                    // catch below swallows to end the thread quietly. Any other exception escaping
                    // the loop is logged and also stops the worker.
                    var item = _queue.Take(_cancellationTokenSource.Token);
                    try
                    {
                        // RunSynchronously runs the item's task on this thread, which keeps items
                        // sequential. It does not throw on failure, so a faulted task's first
                        // inner exception is rethrown here to be logged. The loop then moves on to
                        // the next item.
                        item.Task.RunSynchronously();
                        if (item.Task.Exception?.InnerExceptions.Any() == true)
                        {
                            throw item.Task.Exception.InnerExceptions.First();
                        }
                    }
                    catch (Exception e)
                    {
                        SystemEvent.Fire(
                            null,
                            new LocalizableText("ERR_RESULTPROCESSINGSERVICE_RUNITEM {0}{1}", _name, item?.Name),
                            LogLevel.Error,
                            sendOutWebUI: true,
                            e: e,
                            icd: "ERR_RPS_RUNITEM");
                    }
                }
            }
            catch (OperationCanceledException) when (_cancellationTokenSource.IsCancellationRequested)
            {
            }
            catch (Exception e)
            {
                SystemEvent.Fire(
                    null,
                    new LocalizableText("ERR_RESULTPROCESSINGSERVICE_PROCESSITEMS {0}", _name),
                    LogLevel.Error,
                    sendOutWebUI: true,
                    e: e,
                    icd: "ERR_RPS_PROCESSITEMS");
            }
        }
    }
}
