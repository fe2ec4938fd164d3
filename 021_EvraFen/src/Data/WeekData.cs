/*
 * Represents one calendar week with its year, first and last date, and a value. A week can be
 * built from any date, with the week number taken from WeekdayHelper.WeekOfYear and the year
 * corrected near year boundaries. It can also be built from an explicit week and year, which are
 * taken as given. Equality, ordering, hashing and Contains all reduce to the key year*100+week.
 */
using System;

using EvraFen.Utilities;

namespace EvraFen.Data {
    public class WeekData<TValueType> : IComparable, IIntervalData<TValueType> {
        public int       Week      { get; }
        public int       Year      { get; }
        public int       Key       => YearWeek;
        public int       Interval  => Week;
        public DateTime  FirstDate { get; private set; }
        public DateTime  LastDate  { get; private set; }
        public TValueType Value     { get; set; }

        int       YearWeek     => Year * 100                      + Week;

        public bool IsPreviousIntervalToCurrentDataTime
        {
            // Compares against the week containing DateTime.Now, so the result changes when the
            // clock passes into a new week.
            get { return this < new WeekData <TValueType>( DateTime.Now ); }
        }

        public bool IsCurrentIntervalToCurrentDataTime {
            get { return this == new WeekData <TValueType>( DateTime.Now ); }
        }

        public bool IsFutureIntervalToCurrentDataTime {
            get { return this > new WeekData <TValueType>( DateTime.Now ); }
        }

        public static bool operator ==( WeekData <TValueType> a, WeekData <TValueType> b ) {
            return a?.YearWeek == b?.YearWeek;
        }

        public static bool operator !=( WeekData <TValueType> a, WeekData <TValueType> b ) {
            return a?.YearWeek != b?.YearWeek;
        }

        public static bool operator <( WeekData <TValueType> a, WeekData <TValueType> b ) {
            // Unlike == and !=, these operators dereference both operands and throw on null.
            return a.YearWeek < b.YearWeek;
        }

        public static bool operator >( WeekData <TValueType> a, WeekData <TValueType> b ) {
            return a.YearWeek > b.YearWeek;
        }

        public WeekData( DateTime dateTime ) : this( dateTime, default(TValueType) ) { }

        public WeekData( DateTime dateTime, TValueType value ) {
            Week = WeekdayHelper.WeekOfYear( dateTime );

            // Week 1 on a late-December date takes the next year (31 days later), and week 52 or
            // 53 on an early-January date takes the previous year.
            switch ( Week ) {
                case 1:
                    Year = ( dateTime + new TimeSpan( 31, 0, 0, 0 ) ).Year;

                    break;
                case 52:
                case 53:
                    Year = ( dateTime - new TimeSpan( 31, 0, 0, 0 ) ).Year;

                    break;
                default:
                    Year = dateTime.Year;

                    break;
            }

            Value = value;

            FirstDate = DateTimeUtility.FirstDayOfWeek( dateTime );
            LastDate  = DateTimeUtility.LastDayOfWeek( dateTime );
        }

        public WeekData(int week, int year) : this( week, year, default(TValueType) ) { }

        /// <summary>
        /// Week and year are stored without range checks.
        /// </summary>
        public WeekData( int week, int year, TValueType value ) {
            Week = week;
            Year = year;

            Value = value;

            FirstDate = DateTimeUtility.GetFirstDayOfWeek( year, week );
            LastDate  = DateTimeUtility.GetLastDayOfWeek( year, week );
        }

        public override bool Equals( object obj ) {
            return YearWeek == ( obj as WeekData <TValueType> )?.YearWeek;
        }

        public override int GetHashCode() {
            return YearWeek;
        }

        public int CompareTo( object obj ) {
            WeekData <TValueType> other = obj as WeekData <TValueType>;

            if ( other == null ) { return int.MinValue; }

            // Key difference: 202103 against 202052 gives 51, not 1. A non-WeekData argument gives
            // int.MinValue.
            return Year * 100 + Week - ( other.Year * 100 + other.Week );
        }

        public bool Contains( object obj ) {
            WeekData <TValueType> other = obj as WeekData <TValueType>;

            if ( other == null ) { return false; }

            return YearWeek == other?.YearWeek;
        }

        public override string ToString() {
            // Week 5 of 2021 with value 3 prints as 05/2021: 3.
            return string.Format( "{0:00}/{1}: {2}", Week, Year, Value );
        }
    }
}
