/*
 * Keeps at most one QuarterData per quarter and exposes the list through the interval collection
 * interface. CreateIntervals fills it with consecutive quarters around a base time by stepping
 * three months at a time. The DateTime and item indexers look entries up by quarter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvraFen.Data
{
    /// <summary>
    /// A collection of QuarterData<>
    /// </summary>
    /// <typeparam name="TValueType">The type of the stored values.</typeparam>
    public class QuarterDataCollection<TValueType> : List<QuarterData<TValueType>>, IIntervalCollection<TValueType>
    {
        #region list overrides

        public new void Add(QuarterData<TValueType> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            // Rejects a second entry for a quarter already present, using the key-based Equals,
            // whatever its value.
            if (this.Contains(data))
            {
                throw new ArgumentException("Duplicate entry found");
            }
            base.Add(data);
        }

        /// <summary>
        /// True if any entry covers the quarter that holds the given time.
        /// </summary>
        public bool Contains(DateTime dateTime)
        {
            return base.Contains (new QuarterData<TValueType>(dateTime));
        }
        #endregion

        #region IIntervalCollection<TValueType> implementation

        /// <summary>
        /// Integer index access through the interface returns the list element as an interval item.
        /// </summary>
        IIntervalData<TValueType> IIntervalCollection<TValueType>.this [int index]
        {
            get { return this[index]; }
        }

        /// <summary>
        /// Returns null when no entry covers that quarter.
        /// </summary>
        public IIntervalData<TValueType> this [DateTime dateTime]
        {
            get { return this[new QuarterData<TValueType>(dateTime)]; }
        }

        public IIntervalData<TValueType> this[IIntervalData<TValueType> data]
        {
            get
            {
                // Returns the first entry that the given item reports as equal, or null.
                return this.FirstOrDefault<QuarterData<TValueType>>(data.Equals);
            }
        }

        public void CreateIntervals(int intervalsBeforeAndAfterToday)
        {
            CreateIntervals(intervalsBeforeAndAfterToday, intervalsBeforeAndAfterToday);
        }

        public void CreateIntervals(int intervalsBeforeToday, int intervalsAfterToday)
        {
            CreateIntervals(DateTime.Now, intervalsBeforeToday, intervalsAfterToday);
        }

        public void CreateIntervals(DateTime baseDateTime, int intervalsBeforeAndAfter)
        {
            CreateIntervals(baseDateTime, intervalsBeforeAndAfter, intervalsBeforeAndAfter);
        }

        /// <summary>
        /// The length argument is ignored; the step stays three months.
        /// </summary>
        public void CreateIntervals(DateTime baseDateTime, int intervalsBefore, int intervalsAfter, int length)
        {
            CreateIntervals(baseDateTime, intervalsBefore, intervalsAfter);
        }

        public void CreateIntervals(DateTime baseDateTime, int intervalsBefore, int intervalsAfter)
        {
            this.Clear();

            // Each step moves three months, so a base in month 2 with (1, 1) gives quarter 4 of
            // the previous year, then quarters 1 and 2; Clear runs first so the duplicate check
            // sees only new entries.
            for (int i = -intervalsBefore; i <= intervalsAfter; i++)
            {
                this.Add(new QuarterData<TValueType>(baseDateTime.AddMonths(i * 3)));
            }
        }

        /// <summary>
        /// Enumerates the entries as interval items through the list's own enumerator.
        /// </summary>
        IEnumerator<IIntervalData<TValueType>> IEnumerable<IIntervalData<TValueType>>.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion
    }
}
