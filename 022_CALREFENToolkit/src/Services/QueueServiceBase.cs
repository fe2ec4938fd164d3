/*
 * Runs a service whose work happens on one long-running background task fed through a blocking
 * queue. OnStarting creates a fresh cancellation source and starts ProcessQueueItems. That loop
 * takes items one at a time, hands each to the subclass's ProcessQueueItem and reports failures
 * through OnError; EnqueItem is the producer side. When the queue reaches MaximumQueueLength, one
 * handler task is started, which by default stops the service, and the new item is dropped unless
 * SkipOnFullQueue says otherwise. Stopping cancels the token and waits up to five seconds for the
 * worker.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;

namespace CALREFEN.Toolkit.Services
{
	public abstract class QueueServiceBase : ServiceBase
	{
		[Property("QueueLength", "Maximum Items in Service Queue", "General", "Defines the maximum amount of items in service queue.",
			500, 500, 500000)]
		public virtual int MaximumQueueLength { get; set; }
		public int CurrentQueueLength => Items.Count;

		protected BlockingCollection<QueueItem> Items { get; set; }
		protected CancellationTokenSource CurrentCancellationTokenSource { get; set; }
		protected Task CurrentTask { get; set; }
		public bool IsProcessing { get; set; }
		/// <summary>
		/// Take removes an item before it is processed, so IsProcessing is needed to count the item
		/// currently being worked on.
		/// </summary>
		public virtual bool HasUnprocessedItems => Items.Any() || IsProcessing;


		/// <summary>
		/// Holds the single handler task per run; OnStarting resets it to null so a later run can
		/// report a full queue again.
		/// </summary>
		private Task _queueSizeLimitReachedHandlerTask;
		private readonly object _queueSizeLimitereachedHandlerTaskSyncRoot = new object();

		protected QueueServiceBase()
		{
			MaximumQueueLength = 500;
			Items = new BlockingCollection<QueueItem>();
		}


		protected override void OnStarted()
		{
		}

		private void ProcessQueueItems()
		{
			try
			{
				// Captured once so the loop keeps watching this run's source even after a restart
				// replaces CurrentCancellationTokenSource.
				var cancellationTokenSource = CurrentCancellationTokenSource;
				while (!cancellationTokenSource.IsCancellationRequested)
				{
					// A subclass may return false to hold back; the loop then rechecks
					// cancellation and asks again.
					if (!CanTakeNextItem(cancellationTokenSource.Token))
						continue;

					QueueItem queueItem = TakeItem();

					// Null means the blocking Take was canceled, so the loop ends.
					if (queueItem == null)
						break;

					try
					{
						IsProcessing = true;
						ProcessQueueItem(queueItem);
						OnItemProcessedAndDequeued(queueItem);
					}
					catch (Exception ex)
					{
						// A failure during shutdown is turned into a cancellation, so the item is
						// not counted as an error and the loop ends.
						if (cancellationTokenSource.IsCancellationRequested)
							throw new TaskCanceledException();
						queueItem.ErrorCount++;
						queueItem.LastException = ex;
						LocalizableText optionalTemporaryUnavailableMessage = null;
						// When OnError returns true the service is stopped on another task,
						// because stopping waits for this worker task to finish.
						if (OnError(queueItem, out optionalTemporaryUnavailableMessage))
							Task.Factory.StartNew(() => StopService(optionalTemporaryUnavailableMessage, true));
					}
					finally
					{
						IsProcessing = false;
					}
				}
			}
			catch (TaskCanceledException)
			{
				Logger.Information(GetType().Name + " Task canceled.", false);
			}
		}

		[DebuggerStepThrough]
		private QueueItem TakeItem()
		{
			try
			{
				return Items.Take(CurrentCancellationTokenSource.Token);
			}
			catch (OperationCanceledException )
			{
				Logger.Information(GetType().Name + " Task canceled.", false);
				return null;
			}
		}

		protected abstract void ProcessQueueItem(QueueItem queueItem);

		protected virtual bool CanTakeNextItem(CancellationToken cancellationToken)
		{
			return true;
		}

		protected virtual void OnItemProcessedAndDequeued(QueueItem queueItem)
		{
		}

		protected void EnqueItem(QueueItem queueItem, bool forceEnqueuingWhenNotStarted = false)
		{
			if (!IsEnabled)
				return;
			if (!IsStarted && !forceEnqueuingWhenNotStarted)
			{
				Logger.Error("The service " + Name + " is currently not started and cannot enqueue items!");
				return;
			}

			if (IsQueueSizeLimitReached())
			{
				// Checked again under the lock so that concurrent producers start at most one
				// handler task per run.
				if (_queueSizeLimitReachedHandlerTask == null)
				{
					lock (_queueSizeLimitereachedHandlerTaskSyncRoot)
					{
						if (_queueSizeLimitReachedHandlerTask == null)
						{
							_queueSizeLimitReachedHandlerTask = Task.Factory.StartNew(OnQueuesizeLimitReachedAsync);
						}
					}
				}
				// By default the item is dropped; an override returning false lets it be added
				// beyond the limit.
				if (SkipOnFullQueue(queueItem))
					return;
			}

			Items.Add(queueItem);
		}

		protected virtual bool SkipOnFullQueue(QueueItem queueItem)
		{
			return true;
		}

		protected virtual bool IsQueueSizeLimitReached()
		{
			return Items.Count >= MaximumQueueLength;
		}

		protected virtual void OnQueuesizeLimitReachedAsync()
		{
			StopService(new LocalizableText("ERR_SERVICE_QUEUE_FULL {0}{1}", Name, MaximumQueueLength), true);
			string message = $"The processing queue of the service {Name} of type {GetType().Name} is full ({MaximumQueueLength}). This can happen if the system collects data faster than it is able to process them, or when the data sink is not available. The service will be stopped! Unsaved items will be lost.";
			Logger.Error(Name, message);
			InvokeSystemEventWithCategory(LogLevel.Error, Name, "ERR_SERVICE_QUEUE_FULL {0}{1}", Name, MaximumQueueLength);
			// Groups the queued items by the type of their payload, naming null payloads "Null",
			// and lists the largest groups first, each name right-aligned in 50 characters.
			var counts = Items.ToLookup(x => x.QueueObject?.GetType()).ToDictionary(x => x.Key?.Name ?? "Null", x => x.Count()).OrderByDescending(x=>x.Value);
			Logger.Information(Name, string.Join(Environment.NewLine, new[] { "Item count per type in queue:" }.Concat(counts.Select(x=>string.Format("{0,50} : {1}", x.Key, x.Value)))), true);
		}

		protected virtual bool OnError(QueueItem item, out LocalizableText optionalTemporaryUnavailableMessage)
		{
			string exceptionMsg = (item.LastException != null ? item.LastException.ToString() : "??");

			optionalTemporaryUnavailableMessage = BuildUserfriendlyErrorMessageFromError(item);

			InvokeSystemEventAsync(new SystemEventArgs(new SystemEvent((string)optionalTemporaryUnavailableMessage, LogLevel.Error, GetCompleteServiceName()) { NeedsAcknowledge = true }));
			Logger.Error(Name, $"The service {Name} of type {GetType()} will be stopped because of an unhandled expcetion: {exceptionMsg}");
			// Returning true makes the worker stop the service with the message built above.
			return true;
		}

		protected virtual LocalizableText BuildUserfriendlyErrorMessageFromError(QueueItem item)
		{
			string exceptionMsg = (item.LastException != null ? item.LastException.GetBaseException().Message : "No exception available!");
			return new LocalizableText("ERR_SERVICE_WILL_STOP {0} {1}", Name, exceptionMsg);
		}

		protected override bool OnStarting()
		{
			// A new source is created on every start, because a source that has been canceled
			// stays canceled.
			CurrentCancellationTokenSource = new CancellationTokenSource();
			_queueSizeLimitReachedHandlerTask = null;
			try
			{
				CurrentTask = Task.Factory.StartNew(ProcessQueueItems, TaskCreationOptions.LongRunning);
			}
			catch (Exception ex)
			{
				Logger.Error(Name, ($"Unable to start background worker: {ex.Message}"));
				return false;
			}
			return CurrentTask != null;
		}

		protected override void OnStopping(bool force)
		{
			OnStopping(5000, force);
		}

		protected virtual void OnStopping(int shutDownTimeMs, bool force)
		{
			// There is nothing to stop without a running worker; StopService calls this while
			// IsStarted is still true, so the guard passes there.
			if (CurrentTask == null || !IsStarted)
				return;
			CurrentCancellationTokenSource.Cancel();
			// On timeout the worker is left running and the timeout is only logged.
			if (!CurrentTask.Wait(shutDownTimeMs))
				Logger.Error(Name, $"The background task did not finish within the timeout of {shutDownTimeMs}ms!");
		}
	}
}
