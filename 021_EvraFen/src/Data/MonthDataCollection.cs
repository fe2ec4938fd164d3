/*
 * Keeps at most one MonthData per month and exposes the list through the interval collection
 * interface. CreateIntervals replaces the contents with a consecutive run of months around a base
 * time. Lookups by DateTime or by interval item match on month alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvraFen.Data
{
    public class MonthDataCollection<TValueType> : List<MonthData<TValueType>>, IIntervalCollection<TValueType>
    {
        #region list overrides

        public new void Add(MonthData<TValueType> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            // Contains uses the key-based MonthData.Equals, so a second entry for the same month
            // throws even if its value differs.
            if (this.Contains(data))
            {
                throw new ArgumentException("Duplicate entry found");
            }
            base.Add(data);
        }

        /// <summary>
        /// True if any entry falls in the same month as the given time.
        /// </summary>
        public bool Contains(DateTime dateTime)
        {
            return base.Contains(new MonthData<TValueType>(dateTime));
        }
        #endregion

        #region IIntervalCollection<TValueType> implementation

        IIntervalData<TValueType> IIntervalCollection<TValueType>.this [int index]
        {
            get { return this[index]; }
        }

        /// <summary>
        /// Returns null when no entry has that month.
        /// </summary>
        public IIntervalData<TValueType> this [DateTime dateTime]
        {
            get { return this[new MonthData<TValueType>(dateTime)]; }
        }

        /// <summary>
        /// Returns the first entry that the given item reports as equal, or null; a MonthData item
        /// matches by month alone.
        /// </summary>
        public IIntervalData<TValueType> this [IIntervalData<TValueType> data]
        {
            get { return this.FirstOrDefault<MonthData<TValueType>>(data.Equals); }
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
        /// The length argument is ignored; consecutive months are always one month apart.
        /// </summary>
        public void CreateIntervals(DateTime baseDateTime, int intervalsBefore, int intervalsAfter, int length)
        {
            CreateIntervals(baseDateTime, intervalsBefore, intervalsAfter);
        }

        public void CreateIntervals(DateTime baseDateTime, int intervalsBefore, int intervalsAfter)
        {
            this.Clear();

            // Clears first, then adds intervalsBefore + intervalsAfter + 1 months, so (2, 1) adds
            // offsets -2 to +1 from the base; negative counts can leave the list empty.
            for (int i = -intervalsBefore; i <= intervalsAfter; i++)
            {
                Add(new MonthData<TValueType>(baseDateTime.AddMonths(i)));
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
