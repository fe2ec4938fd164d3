/*
 * Base for a background worker that runs queued items one at a time on its own thread, which
 * starts in the constructor. Producers call Dispatch, and a bounded BlockingCollection backed by
 * the priority queue holds items until the thread takes them. Deinit cancels the shared token,
 * which ends the loop and releases producers waiting to add. A failure inside one item is reported
 * and the loop goes on.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common.Logging;

namespace CALREFEN.Toolkit.Calculation
{
    public abstract class XResultProcessingServiceDispatcherBase
    {
        private readonly string _name;
        private readonly BlockingCollection<IXResultProcessingServiceDispatcherItem> _queue;
        private readonly Thread _thread;
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        protected XResultProcessingServiceDispatcherBase(int numPriorities, int maxQueueLength, string name)
        {
            _name = name;

            // maxQueueLength bounds all priorities together, and the backing collection decides
            // which item Take returns.
            _queue = new BlockingCollection<IXResultProcessingServiceDispatcherItem>(new XResultProcessingServiceDispatcherPriorityQueue(numPriorities), maxQueueLength);
            _thread = new Thread(Process)
            {
                Name = "ResultProcessingService " + _name
            };
            // Started here, so every subclass has a running consumer as soon as it is built. The
            // thread is a foreground thread by default and blocks in Take until an item arrives or
            // Deinit cancels.
            _thread.Start();
        }

        public int CurrentItemCount => _queue.Count;
        public int MaxItemCount => _queue.BoundedCapacity;

        public virtual void Deinit()
        {
            // Stops the loop at its next Take and releases producers blocked in Dispatch. No
            // completion is signalled on the collection itself.
            _cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Add blocks the producer while the queue is full, until Deinit. The dispatcher's own
        /// thread, which alone empties the queue, must not block on it; exceptions, such as adding
        /// after completion, are reported.
        /// </summary>
        protected void Dispatch(IXResultProcessingServiceDispatcherItem item)
        {
            try
            {
                if (Thread.CurrentThread == _thread)
                {
                    _queue.TryAdd(item);
                }
                else
                {
                    _queue.Add(item, _cancellationTokenSource.Token);
                }
            }
            catch (Exception ex)
            {
                SystemEvent.Fire(null, (string)new LocalizableText("ERR_RESULTPROCESSINGSERVICE_ADDITEM {0}{1}",
                    _name, item?.Name), LogLevel.Error, true, ex, "ERR_RPS_ADDITEM", null, false);
            }
        }

        private void Process()
        {
            try
            {
                while (true)
                {
                    // Blocks until an item is available or the token is cancelled. Cancellation
                    // surfaces as OperationCanceledException and is caught below as a normal
                    // shutdown.
                    var item = _queue.Take(_cancellationTokenSource.Token);

                    // The per-item try keeps one failing item from stopping the thread.
                    try
                    {
                        item.Run();
                    }
                    catch (Exception ex)
                    {
                        SystemEvent.Fire(null, (string)new LocalizableText("ERR_RESULTPROCESSINGSERVICE_RUNITEM {0}{1}",
                            _name, item?.Name), LogLevel.Error, true, ex, "ERR_RPS_RUNITEM", null, false);
                    }
                }
            }
            catch (OperationCanceledException) when (_cancellationTokenSource.IsCancellationRequested)
            {
            }
            catch (Exception ex)
            {
                // Any other failure outside an item is reported, and the thread then ends for
                // good.
                SystemEvent.Fire(null, (string)new LocalizableText("ERR_RESULTPROCESSINGSERVICE_PROCESSITEMS {0}", _name), LogLevel.Error, true, ex, "ERR_RPS_PROCESSITEMS", null, false);
            }
        }
    }
}
