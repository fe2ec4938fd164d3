/*
 * Keeps a list in a ring buffer: _buffer holds the items, _offset is the slot of logical index 0,
 * and _count items follow it, wrapping past the end of the array. Every access maps a logical
 * index through BufferIndex. This lets either end move by changing only _offset or _count, while
 * an insert or removal inside copies just the shorter side. Growth always goes through
 * EnsureCapacity and then the Capacity setter, which copies the items in order to the start of a
 * new array and resets _offset to 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace CALREFEN.Collections
{
    /// <summary>
    /// A double-ended queue on a ring buffer: adding and removing at either end is O(1), indexing is
    /// O(1), and inserting or removing inside shifts the shorter side. The buffer doubles when full.
    /// </summary>
    public class Deque<T> : IList<T>, IReadOnlyList<T>
    {
        private const int DefaultCapacity = 8;

        /// <summary>
        /// Slots outside the occupied range hold default(T), because removals and Clear reset the
        /// slots they free.
        /// </summary>
        private T[] _buffer;
        /// <summary>
        /// Slot of logical index 0; it stays within the buffer because it only ever changes through
        /// BufferIndex or the reset to 0.
        /// </summary>
        private int _offset;
        private int _count;

        public Deque()
            : this(DefaultCapacity)
        {
        }

        public Deque(int capacity)
        {
            if (capacity < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(capacity));
            }
            // A capacity of 0 is allowed, because every add first grows the buffer through
            // EnsureCapacity, and reads on an empty deque throw before reaching BufferIndex.
            _buffer = new T[capacity];
        }

        public Deque(IEnumerable<T> collection)
            : this(0)
        {
            // Starts from an empty buffer, so InsertRange sizes it to the larger of the item count
            // and 8.
            InsertRange(0, collection);
        }

        /// <summary>
        /// Gets or sets the number of elements the deque holds before it grows. It cannot be set below
        /// <see cref="Count"/>.
        /// </summary>
        public int Capacity
        {
            get { return _buffer.Length; }
            set
            {
                if (value < _count)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "Capacity cannot be less than Count.");
                }
                if (value == _buffer.Length)
                {
                    return;
                }
                var buffer = new T[value];
                // CopyTo writes the items in logical order from slot 0, which is why _offset must
                // reset to 0 afterwards.
                CopyTo(buffer, 0);
                _buffer = buffer;
                _offset = 0;
            }
        }

        public int Count => _count;

        bool ICollection<T>.IsReadOnly => false;

        public T this[int index]
        {
            get
            {
                CheckIndex(index, _count);
                return _buffer[BufferIndex(index)];
            }
            set
            {
                CheckIndex(index, _count);
                _buffer[BufferIndex(index)] = value;
            }
        }

        public void AddToBack(T item)
        {
            EnsureCapacity(_count + 1);
            // This is the slot just past the last item, and EnsureCapacity above guarantees it is
            // free.
            _buffer[BufferIndex(_count)] = item;
            _count++;
        }

        public void AddToFront(T item)
        {
            EnsureCapacity(_count + 1);
            // Moves the start back one slot, wrapping around: with _offset 0 and 8 slots, (0 + 7)
            // % 8 gives 7, the last slot.
            _offset = BufferIndex(_buffer.Length - 1);
            _buffer[_offset] = item;
            _count++;
        }

        public T RemoveFromBack()
        {
            CheckNotEmpty();
            var index = BufferIndex(_count - 1);
            var item = _buffer[index];
            // Clears the freed slot so the buffer does not keep a reference to the removed item.
            _buffer[index] = default(T);
            _count--;
            return item;
        }

        public T RemoveFromFront()
        {
            CheckNotEmpty();
            var item = _buffer[_offset];
            _buffer[_offset] = default(T);
            // The next item becomes index 0; an offset at the last slot wraps to 0.
            _offset = BufferIndex(1);
            _count--;
            return item;
        }

        public void Insert(int index, T item)
        {
            CheckIndex(index, _count + 1);
            InsertRange(index, new[] { item });
        }

        /// <summary>
        /// Inserts the items, in their order, so that the first of them stands at <paramref name="index"/>.
        /// </summary>
        public void InsertRange(int index, IEnumerable<T> collection)
        {
            CheckIndex(index, _count + 1);
            // The items are buffered first so that their count is known before the buffer grows
            // and slots move.
            var items = new List<T>(collection);
            var added = items.Count;
            if (added == 0)
            {
                return;
            }
            EnsureCapacity(_count + added);
            // Shifts whichever side holds fewer items. Example: with 5 items, inserting 2 at index
            // 1 moves only item 0: _offset goes back 2 slots, old item 0 becomes new index 0, and
            // indexes 1 and 2 are left free.
            if (index < _count - index)
            {
                // Shift the front part towards the front.
                _offset = BufferIndex(_buffer.Length - added);
                for (var i = 0; i < index; i++)
                {
                    // Under the new offset, i + added is the slot where item i stood before.
                    _buffer[BufferIndex(i)] = _buffer[BufferIndex(i + added)];
                }
            }
            else
            {
                // Shift the back part towards the back.
                for (var i = _count - 1; i >= index; i--)
                {
                    // Runs from the back so that no item is overwritten before it is copied.
                    _buffer[BufferIndex(i + added)] = _buffer[BufferIndex(i)];
                }
            }
            for (var i = 0; i < added; i++)
            {
                _buffer[BufferIndex(index + i)] = items[i];
            }
            _count += added;
        }

        public void RemoveAt(int index)
        {
            CheckIndex(index, _count);
            // Closes the gap from the shorter side. RemoveFromFront or RemoveFromBack then drops
            // the leftover end slot, clearing it and updating _offset or _count.
            if (index < _count - index)
            {
                // Shift the front part towards the back.
                for (var i = index; i > 0; i--)
                {
                    // Runs downward from index, so each item moves one place back before its own
                    // slot is overwritten.
                    _buffer[BufferIndex(i)] = _buffer[BufferIndex(i - 1)];
                }
                RemoveFromFront();
            }
            else
            {
                for (var i = index; i < _count - 1; i++)
                {
                    _buffer[BufferIndex(i)] = _buffer[BufferIndex(i + 1)];
                }
                RemoveFromBack();
            }
        }

        public int IndexOf(T item)
        {
            // Uses the default equality of T, so a null argument matches null items.
            var comparer = EqualityComparer<T>.Default;
            for (var i = 0; i < _count; i++)
            {
                if (comparer.Equals(_buffer[BufferIndex(i)], item))
                {
                    return i;
                }
            }
            return -1;
        }

        public void Clear()
        {
            // Clears the whole array, not only the occupied slots, and keeps the capacity.
            Array.Clear(_buffer, 0, _buffer.Length);
            _offset = 0;
            _count = 0;
        }

        void ICollection<T>.Add(T item) => AddToBack(item);

        bool ICollection<T>.Contains(T item) => IndexOf(item) >= 0;

        bool ICollection<T>.Remove(T item)
        {
            var index = IndexOf(item);
            if (index < 0)
            {
                return false;
            }
            RemoveAt(index);
            return true;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            for (var i = 0; i < _count; i++)
            {
                // The array must have room for Count items from arrayIndex, or the array access
                // throws.
                array[arrayIndex + i] = _buffer[BufferIndex(i)];
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (var i = 0; i < _count; i++)
            {
                yield return _buffer[BufferIndex(i)];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Maps a logical index to its slot. Example: with 8 slots and _offset 6, index 3 gives (6
        /// + 3) % 8 = 1.
        /// </summary>
        private int BufferIndex(int index) => (_offset + index) % _buffer.Length;

        private void EnsureCapacity(int count)
        {
            if (count > _buffer.Length)
            {
                // Grows to the largest of the needed count, double the current size, and 8. A full
                // 8-slot buffer plus one item gives 16, an empty 0-slot buffer gives 8, and 20
                // items into 8 slots gives 20.
                Capacity = System.Math.Max(count, System.Math.Max(_buffer.Length * 2, DefaultCapacity));
            }
        }

        private void CheckNotEmpty()
        {
            if (_count == 0)
            {
                throw new InvalidOperationException("The deque is empty.");
            }
        }

        /// <summary>
        /// The limit is Count for existing items, and Count + 1 where inserting at the end is
        /// allowed.
        /// </summary>
        private static void CheckIndex(int index, int limit)
        {
            if (index < 0 || index >= limit)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
        }
    }
}
