/*
 * Backs the dispatcher's BlockingCollection with one FIFO queue per priority level. TryTake serves
 * the highest-numbered non-empty level first and keeps FIFO order within a level. TryAdd, TryTake
 * and ToArray lock the queue array and keep Count equal to the total number of queued items. The
 * collection never refuses an item itself; the bound comes from the wrapping BlockingCollection.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.Toolkit.Calculation
{
	internal class XResultProcessingServiceDispatcherPriorityQueue : IProducerConsumerCollection<IXResultProcessingServiceDispatcherItem>
	{
		private readonly Queue<IXResultProcessingServiceDispatcherItem>[] _queues;

		public XResultProcessingServiceDispatcherPriorityQueue(int priorityCount)
		{
			_queues = new Queue<IXResultProcessingServiceDispatcherItem>[priorityCount];
			for (int i = 0, n = _queues.Length; i < n; i++)
			{
				_queues[i] = new Queue<IXResultProcessingServiceDispatcherItem>();
			} //for
		}

		public bool TryAdd(IXResultProcessingServiceDispatcherItem item)
		{
			lock (_queues)
			{
				// Priority must lie in 0..priorityCount-1, otherwise indexing throws.
				_queues[item.Priority].Enqueue(item);
				++Count;
			} //lock
			// Always true, because capacity limits are enforced by the BlockingCollection.
			return true;
		}

		public bool TryTake(out IXResultProcessingServiceDispatcherItem item)
		{
			lock (_queues)
			{
				if (Count == 0)
				{
					item = null;
					return false;
				} //if

				// Count is above zero, so a non-empty level exists. With three levels holding
				// items at 0 and 2, the item at level 2 comes out first.
				Queue<IXResultProcessingServiceDispatcherItem> actualQueue = _queues.Last(x => x.Count > 0);
				item = actualQueue.Dequeue();
				--Count;
				return true;
			} //lock
		}

		public int Count { get; private set; }

		void ICollection.CopyTo(Array array, int index)
		{
			CopyTo((IXResultProcessingServiceDispatcherItem[])array, index);
		}

		public void CopyTo(IXResultProcessingServiceDispatcherItem[] destination, int destStartingIndex)
		{
			if (destination == null)
				throw new ArgumentNullException();

			if (destStartingIndex < 0)
				throw new ArgumentOutOfRangeException();

			// This works on a locked snapshot. When the destination is too short, the copy stops
			// at its end instead of throwing.
			IXResultProcessingServiceDispatcherItem[] values = ToArray();
			for (int i = 0; destStartingIndex + i < destination.Length && i < values.Length; i++)
			{
				destination[destStartingIndex + i] = values[i];
			}
		}

		public IXResultProcessingServiceDispatcherItem[] ToArray()
		{
			lock (_queues)
			{
				// The snapshot lists level 0 first, which is the reverse of take order across
				// levels.
				var result = new IXResultProcessingServiceDispatcherItem[Count];
				int offset = 0;
				foreach (Queue<IXResultProcessingServiceDispatcherItem> queue in _queues)
				{
					if (queue.Count > 0)
					{
						queue.CopyTo(result, offset);
						offset += queue.Count;
					} //if
				} //foreach
				return result;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Unlike the other readers, this enumerates the live queues without the lock, lowest level
		/// first.
		/// </summary>
		public IEnumerator<IXResultProcessingServiceDispatcherItem> GetEnumerator()
		{
			for (int i = 0, n = _queues.Length; i < n; i++)
			{
				foreach (IXResultProcessingServiceDispatcherItem item in _queues[i])
				{
					yield return item;
				}
			}
		}

		public bool IsSynchronized => throw new NotSupportedException();

		public object SyncRoot => throw new NotSupportedException();
	} //class
}
