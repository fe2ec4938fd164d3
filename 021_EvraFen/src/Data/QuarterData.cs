/*
 * Stores a value for one calendar quarter, keyed by year and quarter combined into one sortable
 * integer. Equality, hashing, the comparison operators and CompareTo all use only that key, so
 * entries for the same quarter are equal whatever their values. The DateTime constructors map
 * months 1–3, 4–6, 7–9 and 10–12 to quarters 1 to 4.
 */
using System;
using System.Linq;

namespace EvraFen.Data
{
    /// <summary>
    /// Helper class storing a value for a quarter in the year. 
    /// </summary>
    /// <typeparam name="TValueType">The type of the stored value.</typeparam>
    public class QuarterData<TValueType> : System.IComparable, IIntervalData<TValueType>
    {
        #region common members
        public int Key
        {
            get { return YearQuarter; }
        }

        public int Interval
        {
            get { return Quarter; }
        }

        public TValueType Value { get; set; }

        /// <summary>
        /// Year times 100 plus quarter, so year 12 and quarter 3 give 1203, which keeps calendar
        /// order for quarters 1 to 4.
        /// </summary>
        int YearQuarter
        {
            get { return Year * 100 + Quarter; }
        }

        /// <summary>
        /// Each call compares against a fresh reference for the quarter that holds DateTime.Now at
        /// that moment.
        /// </summary>
        public bool IsPreviousIntervalToCurrentDataTime
        {
            get { return this < new QuarterData<TValueType>(DateTime.Now); }
        }

        public bool IsCurrentIntervalToCurrentDataTime
        {
            get { return this == new QuarterData<TValueType>(DateTime.Now); }
        }

        public bool IsFutureIntervalToCurrentDataTime
        {
            get { return this > new QuarterData<TValueType>(DateTime.Now); }
        }

        #endregion

        #region operators

        /// <summary>
        /// Null-safe: two nulls compare equal, and one null is unequal to any instance.
        /// </summary>
        public static bool operator == (QuarterData<TValueType> a, QuarterData<TValueType> b)
        {
            return (a?.YearQuarter == b?.YearQuarter);
        }

        public static bool operator != (QuarterData<TValueType> a, QuarterData<TValueType> b)
        {
            return (a?.YearQuarter != b?.YearQuarter);
        }

        /// <summary>
        /// Both operands must be non-null, because their keys are read directly.
        /// </summary>
        public static bool operator < (QuarterData<TValueType> a, QuarterData<TValueType> b)
        {
            return (a.YearQuarter < b.YearQuarter);
        }

        public static bool operator > (QuarterData<TValueType> a, QuarterData<TValueType> b)
        {
            return (a.YearQuarter > b.YearQuarter);
        }
        #endregion

        #region public members
        public int Quarter { get; }

        public int Year { get; }
        #endregion

        #region constructors
        public QuarterData(DateTime dateTime) : this(dateTime, default(TValueType))
        {
        }

        public QuarterData (DateTime dateTime, TValueType value)
        {
            // Groups months three by three, so month 8 falls in quarter 3.
            switch (dateTime.Month)
            {
                case 1:
                case 2:
                case 3:
                    Quarter = 1;
                    break;
                case 4:
                case 5:
                case 6:
                    Quarter = 2;
                    break;
                case 7:
                case 8:
                case 9:
                    Quarter = 3;
                    break;
                case 10:
                case 11:
                case 12:
                    Quarter = 4;
                    break;
                default:
                    throw new ArgumentException(string.Format("Can not extract quarter from DateTime '{0}'", dateTime));
            }
            Year = dateTime.Year;

            Value = value;
        }

        public QuarterData(int quarter, int year) : this(quarter, year, default(TValueType))
        {
        }

        /// <summary>
        /// Takes quarter and year as given; only the DateTime constructors derive the quarter.
        /// </summary>
        public QuarterData(int quarter, int year, TValueType value)
        {
            Quarter = quarter;
            Year = year;

            Value = value;
        }
        #endregion

        #region methods
        public override bool Equals(object obj)
        {
            return YearQuarter == (obj as QuarterData<TValueType>)?.YearQuarter;
        }

        public override int GetHashCode()
        {
            return YearQuarter;
        }

        /// <summary>
        /// Returns the difference of the keys: quarter 1 of year 13 against quarter 4 of year 12
        /// gives 1301 - 1204 = 97, positive because it is later.
        /// </summary>
        public int CompareTo(object obj)
        {
            var other = obj as QuarterData<TValueType>;
            if (other == null)
            {
                // A null or non-QuarterData argument returns int.MinValue, which ranks this
                // instance first.
                return int.MinValue;
            }

            return YearQuarter - other.YearQuarter;
        }

        /// <summary>
        /// True only for another QuarterData of the same quarter; values are ignored.
        /// </summary>
        public bool Contains(object obj)
        {
            var other = obj as QuarterData<TValueType>;
            if (other == null)
                return false;

            return YearQuarter == other?.YearQuarter;
        }

        public override string ToString()
        {
            // Prints "03/12: 42" for quarter 3 of year 12 with value 42.
            return string.Format("{0:00}/{1}: {2}", Quarter, Year, Value);
        }
        #endregion
    }
}
