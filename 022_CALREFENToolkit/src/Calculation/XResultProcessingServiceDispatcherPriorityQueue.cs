/*
 * Backing store for the dispatcher's BlockingCollection, keeping one FIFO queue per priority under
 * a single lock on the queue array. Adds go to the queue at the item's Priority index, and takes
 * come from the highest-index queue that has items. So higher numbers run first, and items of
 * equal priority keep their arrival order. Count is kept by hand alongside the queues.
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
            for (int i = 0, n = _queues.Length; i < n; ++i)
            {
                _queues[i] = new Queue<IXResultProcessingServiceDispatcherItem>();
            }
        }

        public bool TryAdd(IXResultProcessingServiceDispatcherItem item)
        {
            lock (_queues)
            {
                // Priority must lie in 0 to priorityCount-1, or the array index throws. The method
                // always returns true, leaving capacity to the BlockingCollection bound.
                _queues[item.Priority].Enqueue(item);
                ++Count;
            }
            return true;
        }

        public bool TryTake(out IXResultProcessingServiceDispatcherItem item)
        {
            lock (_queues)
            {
                // Count guards the Last call below, which would throw if no queue had items.
                if (Count == 0)
                {
                    item = null;
                    return false;
                }

                // Last searches from the highest index. For example, with items at priorities 0
                // and 2, the priority-2 item is taken first.
                var queue = _queues.Last(x => x.Count > 0);
                item = queue.Dequeue();
                --Count;
                return true;
            }
        }

        public int Count { get; private set; }

        void ICollection.CopyTo(Array array, int index)
        {
            CopyTo((IXResultProcessingServiceDispatcherItem[])array, index);
        }

        public void CopyTo(IXResultProcessingServiceDispatcherItem[] array, int index)
        {
            // input validation
            if (array == null)
                throw new ArgumentNullException("array");
            if (index < 0)
                throw new ArgumentOutOfRangeException("index");

            var a = ToArray();
            // Copies only what fits, stopping at the end of the target array or of the snapshot,
            // whichever comes first. A short target array does not cause a throw.
            for (int i = 0; index + i < array.Length && i < a.Length; i++)
            {
                array[index + i] = a[i];
            }
        }

        public IXResultProcessingServiceDispatcherItem[] ToArray()
        {
            lock (_queues)
            {
                // The snapshot lists the lowest priority first, the reverse of the order in which
                // takes cross priorities.
                var result = new IXResultProcessingServiceDispatcherItem[Count];
                int index = 0;
                foreach (var queue in _queues)
                {
                    if (queue.Count > 0)
                    {
                        queue.CopyTo(result, index);
                        index += queue.Count;
                    }
                }

                return result;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Runs without the lock over the live queues. A Queue enumerator throws if its queue
        /// changes, so this must not run while items are added or taken.
        /// </summary>
        public IEnumerator<IXResultProcessingServiceDispatcherItem> GetEnumerator()
        {
            for (int i = 0, n = _queues.Length; i < n; ++i)
            {
                foreach (var item in _queues[i])
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Both throw, so callers must synchronise through the collection's own methods and cannot
        /// use SyncRoot.
        /// </summary>
        public bool IsSynchronized => throw new NotSupportedException();

        public object SyncRoot => throw new NotSupportedException();
    }
}
