/*
 * Represents one calendar year with a value; Key and Interval are both the year itself. It can be
 * built from a year or from a date, of which only the year is used. All equality, ordering,
 * hashing and Contains checks compare the year number.
 */
using System;

namespace EvraFen.Data {
    public class YearData<TValueType> : IComparable, IIntervalData<TValueType> {
        public int Year { get; }
        public int Key      => Year;
        public int Interval => Year;

        public TValueType Value { get; set; }

        public bool IsPreviousIntervalToCurrentDataTime
        {
            get { return this < new YearData <TValueType>( DateTime.Now ); }
        }

        public bool IsCurrentIntervalToCurrentDataTime {
            // Compares with the year of DateTime.Now.
            get { return this == new YearData <TValueType>( DateTime.Now ); }
        }

        public bool IsFutureIntervalToCurrentDataTime {
            get { return this > new YearData <TValueType>( DateTime.Now ); }
        }

        public static bool operator ==( YearData <TValueType> a, YearData <TValueType> b ) {
            // Lifted comparison: two nulls compare equal, while a null and a year do not.
            return a?.Year == b?.Year;
        }

        public static bool operator !=( YearData <TValueType> a, YearData <TValueType> b ) {
            return a?.Year != b?.Year;
        }

        public static bool operator <( YearData <TValueType> a, YearData <TValueType> b ) {
            // These two dereference both operands, so unlike == and != they throw on null.
            return a.Year < b.Year;
        }

        public static bool operator >( YearData <TValueType> a, YearData <TValueType> b ) {
            return a.Year > b.Year;
        }

        public YearData( DateTime dateTime ) : this( dateTime, default(TValueType) ) { }

        public YearData( DateTime dateTime,    TValueType value )
        : this( dateTime.Year, value ) { }

        public YearData( int      year ) : this( year, default(TValueType) ) { }

        public YearData(int year, TValueType value) {
            Year = year;
            Value = value;
        }

        public override bool Equals( object obj ) {
            return Year == ( obj as YearData <TValueType> )?.Year;
        }

        public override int GetHashCode() {
            return Year;
        }

        public int CompareTo( object obj ) {
            YearData <TValueType> other = obj as YearData <TValueType>;

            if ( other == null ) { return int.MinValue; }

            // Plain year difference, e.g. 2021 against 2018 gives 3; a non-YearData argument gives
            // int.MinValue.
            return Year - other.Year;
        }

        public bool Contains( object obj ) {
            YearData <TValueType> other = obj as YearData <TValueType>;

            if ( other == null ) { return false; }

            return Year == other?.Year;
        }

        public override string ToString() {
            // Year 2021 with value 4 prints as 2021: 4.
            return string.Format( "{0}: {1}", Year, Value );
        }
    }
}
