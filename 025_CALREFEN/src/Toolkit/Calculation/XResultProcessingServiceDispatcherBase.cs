/*
 * Runs one dedicated thread that takes items from a bounded, priority-ordered blocking queue and
 * runs them one at a time. Failures inside an item are logged without stopping the loop.
 * Subclasses feed the queue through Dispatch. Deinit cancels the shared token, which ends the
 * thread's wait in Take and releases producers blocked on a full queue. The thread is started
 * inside this constructor, so it is already running before a subclass constructor body executes.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Toolkit;

namespace CALREFEN.Toolkit.Calculation
{
	public abstract class XResultProcessingServiceDispatcherBase
	{
		private readonly string _name;
		private readonly BlockingCollection<IXResultProcessingServiceDispatcherItem> _queue;
		private readonly Thread _thread;
		#region Fields

		private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

		#endregion

		protected XResultProcessingServiceDispatcherBase(int numPriorities, int maxQueueLength, string name)
		{
			_name = name;
			// The BlockingCollection supplies blocking and the maxQueueLength bound. The wrapped
			// priority queue decides which item Take returns next.
			_queue = new BlockingCollection<IXResultProcessingServiceDispatcherItem>(new XResultProcessingServiceDispatcherPriorityQueue(numPriorities), maxQueueLength);

			_thread = new Thread(Process) { Name = "ResultProcessingService " + _name };
			_thread.Start();
		}

		public int CurrentItemCount => _queue.Count;

		public int MaxItemCount => _queue.BoundedCapacity;

		public virtual void Deinit()
		{
			// Request cancellation.
			_cancellationTokenSource.Cancel();
		}

		protected void Dispatch(IXResultProcessingServiceDispatcherItem item)
		{
			try
			{
				// Add blocks the producer while the queue is full, until Deinit. The dispatcher's own
				// thread, which alone empties the queue, must not block on it.
				if (Thread.CurrentThread == _thread)
					_queue.TryAdd(item);
				else
					_queue.Add(item, _cancellationTokenSource.Token);
			}

			catch (Exception ex)
			{
				SystemEvent.Fire(null, (string)new LocalizableText("ERR_RESULTPROCESSINGSERVICE_ADDITEM {0}{1}", (object)_name, (object)item?.Name), CALREFEN.Common.Logging.LogLevel.Error, true, ex, "ERR_RPS_ADDITEM", null, false);
			}
		}

		private void Process()
		{
			try
			{
				while (true)
				{
					// Take blocks until an item arrives or the token is cancelled. Items still
					// queued at cancellation are not run.
					IXResultProcessingServiceDispatcherItem item = _queue.Take(_cancellationTokenSource.Token);
					try
					{
						// The per-item catch keeps one failing item from ending the thread.
						item.Run();
					}

					catch (Exception ex)
					{
						SystemEvent.Fire(null, (string)new LocalizableText("ERR_RESULTPROCESSINGSERVICE_RUNITEM {0}{1}", (object)_name, (object)item?.Name), CALREFEN.Common.Logging.LogLevel.Error, true, ex, "ERR_RPS_RUNITEM", null, false);
					}
				}
			}

			catch (OperationCanceledException) when (_cancellationTokenSource.IsCancellationRequested)
			{}

			catch (Exception ex)
			{
				// Reaching this handler ends the thread, so items dispatched afterwards are never
				// run.
				SystemEvent.Fire(null, (string)new LocalizableText("ERR_RESULTPROCESSINGSERVICE_PROCESSITEMS {0}", (object)_name), CALREFEN.Common.Logging.LogLevel.Error, true, ex, "ERR_RPS_PROCESSITEMS", null, false);
			}
		}
	} //class
}
