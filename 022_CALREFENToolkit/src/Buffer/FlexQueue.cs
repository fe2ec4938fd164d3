/*
 * A generic FIFO queue stored in a circular array: items live in _size slots starting at _head and
 * wrapping to slot 0, and _tail is where the next item goes. Enqueue doubles the array when it is
 * full, and SetCapacity unwraps the items to start at slot 0. Each change bumps _version, and the
 * nested Enumerator checks that value to stop iteration after the queue has changed. Beyond
 * standard queue behaviour it offers positional access (ElementAt, First, Last) and Insert.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace CALREFEN.Toolkit.Buffer
{
    [Serializable]
    [ComVisible(false)]
    public class FlexQueue<TQueue> : IEnumerable<TQueue>, ICollection
    {
        /// <summary>
        /// Created lazily by ICollection.SyncRoot and excluded from serialization.
        /// </summary>
        [NonSerialized] private object _syncRoot;

        private TQueue[] _array;
        private int _head;
        private int _size;
        private int _tail;
        /// <summary>
        /// Incremented by every mutation; enumerators keep the value they started with and compare
        /// it on each step.
        /// </summary>
        private int _version;

        public FlexQueue()
        {
            // A zero-length array makes the first Enqueue grow straight to 4 slots, because 0
            // doubled is less than 0 + 4.
            _array = new TQueue[0];
        }

        public FlexQueue(IEnumerable<TQueue> collection)
        {
            if (collection == null)
                throw new ArgumentNullException("collection");
            // Starts at 4 slots; each Enqueue below grows the array as needed.
            _array = new TQueue[4];
            _size = 0;
            _version = 0;
            using (var enumerator = collection.GetEnumerator())
                while (enumerator.MoveNext())
                    Enqueue(enumerator.Current);
        }

        public FlexQueue(int capacity)
        {
            if (capacity < 0)
                throw new ArgumentOutOfRangeException("capacity", "Non-negative number required.");
            // A capacity of 0 is accepted; the first Enqueue then grows the array.
            _array = new TQueue[capacity];
            _head = 0;
            _tail = 0;
            _size = 0;
        }

        public int Count => _size;
        bool ICollection.IsSynchronized => false;

        object ICollection.SyncRoot
        {
            get
            {
                // CompareExchange stores the new object only if none was stored yet, so racing
                // threads all end up returning the same instance.
                if (_syncRoot == null)
                    Interlocked.CompareExchange(ref _syncRoot, new object(), null);
                return _syncRoot;
            }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            if (array == null)
                throw new ArgumentNullException("array");
            if (array.Rank != 1)
                throw new ArgumentException("Copy of rank > 1 not supported.");
            if (array.GetLowerBound(0) != 0)
                throw new ArgumentException("ExceptionResource.Arg_NonZeroLowerBound");
            var length = array.Length;
            if (index < 0 || index > length)
                throw new ArgumentOutOfRangeException("index", "ExceptionResource.ArgumentOutOfRange_Index");
            if (length - index < _size)
                throw new ArgumentException("ExceptionResource.Argument_InvalidOffLen");
            // The check above guarantees that length - index is at least _size, so count is always
            // _size here.
            var count = length - index < _size ? length - index : _size;
            if (count != 0)
                try
                {
                    // Copies the run from _head to the end of the backing array, then any wrapped
                    // part from slot 0. Example: length 8, head 6, size 4 gives slots 6..7 to
                    // index and index+1, then slots 0..1 to index+2 and index+3.
                    var headPartLength = _array.Length - _head < count ? _array.Length - _head : count;
                    Array.Copy(_array, _head, array, index, headPartLength);
                    count -= headPartLength;
                    if (count > 0)
                        Array.Copy(_array, 0, array, index + _array.Length - _head, count);
                }
                catch (ArrayTypeMismatchException)
                {
                    // An element type that does not fit the target array is reported as an
                    // ArgumentException instead.
                    throw new ArgumentException("ExceptionResource.Argument_InvalidArrayType");
                }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new Enumerator<TQueue>(this);
        }

        IEnumerator<TQueue> IEnumerable<TQueue>.GetEnumerator()
        {
            return new Enumerator<TQueue>(this);
        }

        public void Clear()
        {
            // Items that do not wrap sit in one run from _head; otherwise they span _head to the
            // end plus 0 to _tail. Cleared slots stop the array from keeping references to removed
            // items.
            if (_head < _tail)
                Array.Clear(_array, _head, _size);
            else
            {
                Array.Clear(_array, _head, _array.Length - _head);
                Array.Clear(_array, 0, _tail);
            }
            _head = 0;
            _tail = 0;
            _size = 0;
            ++_version;
        }

        public bool Contains(TQueue item)
        {
            var index = _head;
            var size = _size;
            var equalityComparer = EqualityComparer<TQueue>.Default;
            // Walks the _size live slots from _head in logical order, wrapping with modulo. A null
            // item matches a null slot; otherwise the default equality comparer decides.
            while (size-- > 0)
            {
                if (item == null)
                {
                    if (_array[index] == null)
                        return true;
                }
                else if (_array[index] != null && equalityComparer.Equals(_array[index], item))
                {
                    return true;
                }
                index = (index + 1)%_array.Length;
            }
            return false;
        }

        public void CopyTo(TQueue[] array, int arrayIndex)
        {
            if (array == null)
                throw new ArgumentNullException("array");
            if (arrayIndex < 0 || arrayIndex > array.Length)
                throw new ArgumentOutOfRangeException("arrayIndex");
            var length = array.Length;
            // Throws when the target is too short, so count below is always _size.
            if (length - arrayIndex < _size)
                throw new ArgumentException("Target array size too small.");
            var count = length - arrayIndex < _size ? length - arrayIndex : _size;
            if (count == 0)
                return;
            // Same two-part copy as ICollection.CopyTo: first the head run up to the array end,
            // then the wrapped part from slot 0.
            var headPartLength = _array.Length - _head < count ? _array.Length - _head : count;
            Array.Copy(_array, _head, array, arrayIndex, headPartLength);
            count -= headPartLength;
            if (count <= 0)
                return;
            Array.Copy(_array, 0, array, arrayIndex + _array.Length - _head, count);
        }

        public TQueue Dequeue()
        {
            if (_size == 0)
                throw new InvalidOperationException("Queue empty.");
            var item = _array[_head];
            // Resets the vacated slot to its default value so the queue holds no reference to the
            // item it returns.
            _array[_head] = default(TQueue);
            _head = (_head + 1)%_array.Length;
            --_size;
            ++_version;
            return item;
        }

        public void Enqueue(TQueue item)
        {
            if (_size == _array.Length)
            {
                // Growth doubles the capacity in long arithmetic, with a minimum increase of 4.
                // Examples: 0 becomes 4, 4 becomes 8, 10 becomes 20.
                var increasedSize = (int) (_array.Length*200L/100L);
                if (increasedSize < _array.Length + 4)
                    increasedSize = _array.Length + 4;
                SetCapacity(increasedSize);
            }
            _array[_tail] = item;
            // _tail wraps to 0 after the last slot; when the array is full, _tail equals _head.
            _tail = (_tail + 1)%_array.Length;
            ++_size;
            ++_version;
        }

        public void Insert(int index, TQueue item)
        {
            // When index equals _size the item is simply appended through Enqueue.
            if (index > _size)
            {
                throw new ArgumentOutOfRangeException("index", "Index must be within the bounds of the Queue.");
            }

            if (index == _size)
            {
                Enqueue(item);
                return;
            }

            // Grows when the slot after the last item, counted from _head, would lie past the
            // array end. SetCapacity then repacks the items from slot 0, which leaves room at
            // _head + _size.
            if (_size + _head >= _array.Length)
            {
                var increasedSize = (int) (_array.Length*200L/100L);
                if (increasedSize < _array.Length + 4)
                    increasedSize = _array.Length + 4;
                SetCapacity(increasedSize);
            }

            if(index < _size)
                Array.Copy(_array, _head + index, _array, _head + index + 1, _size - index);

            _array[_head+index] = item;
            _tail = (_tail + 1) % _array.Length;
            ++_size;
            ++_version;
        }

        internal TQueue GetElement(int i)
        {
            // Maps logical position i (0 is the front) to its physical slot; the Enumerator reads
            // items through this method.
            return _array[(_head + i)%_array.Length];
        }

        public Enumerator<TQueue> GetEnumerator()
        {
            return new Enumerator<TQueue>(this);
        }

        public TQueue Peek()
        {
            if (_size == 0)
                throw new InvalidOperationException("Queue empty.");
            return _array[_head];
        }

        /// <summary>
        /// Copies the live items into a new array in logical order starting at slot 0. Example:
        /// capacity 4, full, head 2 copies slots 2..3 and then 0..1. _tail becomes _size, or 0 when
        /// the new array is exactly full.
        /// </summary>
        private void SetCapacity(int capacity)
        {
            var objArray = new TQueue[capacity];
            if (_size > 0)
                if (_head < _tail)
                {
                    Array.Copy(_array, _head, objArray, 0, _size);
                }
                else
                {
                    Array.Copy(_array, _head, objArray, 0, _array.Length - _head);
                    Array.Copy(_array, 0, objArray, _array.Length - _head, _tail);
                }
            _array = objArray;
            _head = 0;
            _tail = _size == capacity ? 0 : _size;
            ++_version;
        }

        public TQueue[] ToArray()
        {
            var objArray = new TQueue[_size];
            if (_size == 0)
                return objArray;
            // A head below the tail means the items do not wrap, so a single copy is enough.
            if (_head < _tail)
            {
                Array.Copy(_array, _head, objArray, 0, _size);
                return objArray;
            }
            Array.Copy(_array, _head, objArray, 0, _array.Length - _head);
            Array.Copy(_array, 0, objArray, _array.Length - _head, _tail);
            return objArray;
        }

        public void TrimExcess()
        {
            // Shrinks only when less than 90% of the capacity is used. Example: capacity 10 gives
            // threshold 9, so size 8 trims to 8 while size 9 leaves the array alone.
            var trimThreshold = (int) (_array.Length*0.9);
            if (_size >= trimThreshold)
                return;
            SetCapacity(_size);
        }

        /// <summary>
        /// _index is -1 before the first MoveNext and -2 after the end or after Dispose; _version
        /// is the queue's version captured at creation.
        /// </summary>
        [Serializable]
        public struct Enumerator<TType> : IEnumerator<TType>, IDisposable
        {
            private int _index;
            private TType _currentElement;
            private readonly FlexQueue<TType> _queue;
            private readonly int _version;

            internal Enumerator(FlexQueue<TType> queue)
            {
                _queue = queue;
                _version = _queue._version;
                _index = -1;
                _currentElement = default(TType);
            }

            public void Dispose()
            {
                _index = -2;
                _currentElement = default(TType);
            }

            public bool MoveNext()
            {
                // The version check comes first, so a queue modified after creation makes even a
                // finished enumerator throw.
                if (_version != _queue._version)
                    throw new InvalidOperationException("ExceptionResource.InvalidOperation_EnumFailedVersion");
    
                if (_index == -2)
                    return false;
                ++_index;
                // Moving past the last item switches to the ended state (-2), and later calls keep
                // returning false.
                if (_index == _queue._size)
                {
                    _index = -2;
                    _currentElement = default(TType);
                    return false;
                }
                _currentElement = _queue.GetElement(_index);
                return true;
            }

            public TType Current
            {
                get
                {
                    // Accessing Current before the first MoveNext or after the end throws, with a
                    // different message for each case.
                    if (_index < 0)
                    {
                        if (_index == -1)
                            throw new InvalidOperationException("ExceptionResource.InvalidOperation_EnumNotStarted");
                        throw new InvalidOperationException("ExceptionResource.InvalidOperation_EnumEnded");
                    }
                    return _currentElement;
                }
            }

            object IEnumerator.Current
            {
                get
                {
                    if (_index < 0)
                    {
                        if (_index == -1)
                            throw new InvalidOperationException("ExceptionResource.InvalidOperation_EnumNotStarted");
                        throw new InvalidOperationException("ExceptionResource.InvalidOperation_EnumEnded");
                    }
                    return _currentElement;
                }
            }

            void IEnumerator.Reset()
            {
                // Reset also refuses to work once the queue has changed, then returns to the
                // not-started state.
                if (_version != _queue._version)
                    throw new InvalidOperationException("ExceptionResource.InvalidOperation_EnumFailedVersion");
                _index = -1;
                _currentElement = default(TType);
            }
        }

        public TQueue Last()
        {
            // Unlike LastOrDefault, an empty queue throws here; otherwise the last item is read
            // through ElementAt using logical position _size - 1.
            if (_size == 0)
                throw new IndexOutOfRangeException("Queue contains no elements.");

            return ElementAt(_size - 1);
        }

        public TQueue LastOrDefault()
        {
            if (_size == 0)
                return default(TQueue);

            return ElementAt(_size - 1);
        }

        public TQueue First()
        {
            if (_size == 0)
                throw new IndexOutOfRangeException("Cannot return first element on empty queue.");
    
            // The front item is always at _head, so no index mapping is needed.
            return _array[_head];
        }

        public TQueue FirstOrDefault()
        {
            if(_size == 0)
                return default(TQueue);
            
            return _array[_head];
        }

        public TQueue ElementAt(int index)
        {
            if (_size == 0)
                throw new IndexOutOfRangeException(
                    "Index was out of range. Must be non-negative and less than the size of the collection.");
            if (index > _size - 1)
                throw new IndexOutOfRangeException(
                    "Index was out of range. Must be non-negative and less than the size of the collection.");

            // Positions that fall before the array end are at _head + index; later ones have
            // wrapped. Example: length 8, head 6, index 3 gives 3 - 2 = slot 1.
            if (index < _array.Length - _head)
                return _array[_head + index];
            else
            {
                return _array[index - (_array.Length - _head)];
            }
        }
    }
}
