/*
 * Stores a value for one calendar month, identified by year and month combined into a single
 * sortable integer. Equality, hashing, the comparison operators and CompareTo all use only that
 * integer. Two instances with different values for the same month therefore count as equal. The
 * Is...ToCurrentDataTime properties compare against the month that holds DateTime.Now.
 */
using System;

namespace EvraFen.Data
{
    public class MonthData<TValueType> : System.IComparable, IIntervalData<TValueType>
    {
        #region common members

        public int Key
        {
            get { return YearMonth; }
        }

        public int Interval
        {
            get { return Month; }
        }

        public TValueType Value { get; set; }

        /// <summary>
        /// Year times 100 plus month, so year 12 and month 5 give 1205, and numeric order follows
        /// calendar order for months 1 to 12.
        /// </summary>
        int YearMonth
        {
            get { return Year * 100 + Month; }
        }

        /// <summary>
        /// Each call builds a fresh reference for the month that holds the current time and
        /// compares keys with it.
        /// </summary>
        public bool IsPreviousIntervalToCurrentDataTime
        {
            get { return this < new MonthData<TValueType>(DateTime.Now); }
        }

        public bool IsCurrentIntervalToCurrentDataTime
        {
            get { return this == new MonthData<TValueType>(DateTime.Now); }
        }

        public bool IsFutureIntervalToCurrentDataTime
        {
            get { return this > new MonthData<TValueType>(DateTime.Now); }
        }
        #endregion

        #region operators

        /// <summary>
        /// Null-safe: two nulls compare equal, and one null is unequal to any instance.
        /// </summary>
        public static bool operator == (MonthData<TValueType> a, MonthData<TValueType> b)
        {
            return (a?.YearMonth == b?.YearMonth);
        }

        public static bool operator != (MonthData<TValueType> a, MonthData<TValueType> b)
        {
            return (a?.YearMonth != b?.YearMonth);
        }

        /// <summary>
        /// Unlike == and !=, these operators read the key from both operands, so both must be
        /// non-null.
        /// </summary>
        public static bool operator < (MonthData<TValueType> a, MonthData<TValueType> b)
        {
            return (a.YearMonth < b.YearMonth);
        }

        public static bool operator > (MonthData<TValueType> a, MonthData<TValueType> b)
        {
            return (a.YearMonth > b.YearMonth);
        }
        #endregion

        #region public members
        public int Month { get; }

        public int Year { get; }
        #endregion

        #region constructors
        public MonthData(DateTime dateTime) : this(dateTime, default(TValueType))
        {
        }

        public MonthData(DateTime dateTime, TValueType value) : this(dateTime.Month, dateTime.Year, value)
        {
        }

        public MonthData(int month, int year) : this(month, year, default(TValueType))
        {
        }

        /// <summary>
        /// Stores month and year as given; the DateTime constructors take them from the date.
        /// </summary>
        public MonthData(int month, int year, TValueType value)
        {
            Month = month;
            Year = year;
            Value = value;
        }
        #endregion

        #region methods
        public override bool Equals(object obj)
        {
            return YearMonth == (obj as MonthData<TValueType>)?.YearMonth;
        }

        public override int GetHashCode()
        {
            return YearMonth;
        }

        /// <summary>
        /// Returns the difference of the keys, so 1205 minus 1203 gives 2; only the sign matters
        /// for ordering.
        /// </summary>
        public int CompareTo(object obj)
        {
            var other = obj as MonthData<TValueType>;
            if (other == null)
            {
                // A null or non-MonthData argument yields int.MinValue, which ranks this instance
                // before it.
                return int.MinValue;
            }

            return YearMonth - other.YearMonth;
        }

        /// <summary>
        /// True only for another MonthData of the same month; the value is ignored.
        /// </summary>
        public bool Contains(object obj)
        {
            var other = obj as MonthData<TValueType>;
            if (other == null)
                return false;

            return YearMonth == other?.YearMonth;
        }

        public override string ToString()
        {
            // Writes the month with two digits, as in "05/12: 42".
            return string.Format("{0:00}/{1}: {2}", Month, Year, Value);
        }
        #endregion
    }
}
