/*
 * Represents a run of consecutive calendar weeks, from a start week and year to an end week and
 * year, carrying one value. The constructor derives both ends from a date and a length in weeks
 * via WeekdayHelper.WeekOfYear. Each end is reduced to a key of year*100+week, and the equality,
 * ordering and overlap tests all work on these keys. The current-time flags compare against a
 * one-week interval built from DateTime.Now.
 */
using System;

using EvraFen.Utilities;

namespace EvraFen.Data {
    public class SpecificWeekData<TValueType> : IComparable, IIntervalData<TValueType> {
        public int           Startweek  { get; }
        public int           Startyear  { get; }
        public int           Endweek    { get; }
        public int           Endyear    { get; }
        public int Length { get; }
        public int           Key       => Startyearweek;
        public int           Interval  => Startweek;
        public TValueType    Value      { get; set; }

        /// <summary>
        /// For example, year 2021 and week 5 give 202105; keys order correctly because week numbers
        /// stay below 100.
        /// </summary>
        int   Startyearweek => Startyear * 100 + Startweek;
        int   Endyearweek   => Endyear * 100   + Endweek;

        public bool IsPreviousIntervalToCurrentDataTime {
            get { return this < new SpecificWeekData <TValueType>( DateTime.Now ); }
        }

        public bool IsCurrentIntervalToCurrentDataTime {
            // Contains is true for any overlap, so a multi-week interval counts as current in
            // every week it spans.
            get { return Contains( new SpecificWeekData <TValueType>( DateTime.Now ) ); }
        }

        public bool IsFutureIntervalToCurrentDataTime {
            get { return this > new SpecificWeekData <TValueType>( DateTime.Now ); }
        }

        public static bool operator ==( SpecificWeekData <TValueType> a, SpecificWeekData <TValueType> b ) {
            // Two intervals are equal when their start and end keys match, in either order. Two
            // null operands also compare equal, since both sides lift to null.
            return a?.Startyearweek == b?.Startyearweek && a?.Endyearweek == b?.Endyearweek ||
                   a?.Startyearweek == b?.Endyearweek && a?.Endyearweek == b?.Startyearweek;
        }

        public static bool operator !=(
            SpecificWeekData <TValueType> a,
            SpecificWeekData <TValueType> b ) {
            return !( a == b );
        }

        public static bool operator <(
            SpecificWeekData <TValueType> a,
            SpecificWeekData <TValueType> b ) {
            // Each alternative requires a's end key to be below b's start key; e.g. 202110–202112
            // is less than 202115–202116.
            return a?.Startyearweek < b?.Startyearweek && a?.Endyearweek < b?.Startyearweek ||
                   a?.Endyearweek   < b?.Startyearweek && a?.Endyearweek < b?.Endyearweek;
        }

        public static bool operator >(
            SpecificWeekData <TValueType> a,
            SpecificWeekData <TValueType> b ) {
            // True when a's end lies after b's start and either a's start lies after b's start or
            // a's end lies after b's end; e.g. 202115–202116 is greater than 202110–202112.
            return a?.Startyearweek > b?.Startyearweek && a?.Endyearweek > b?.Startyearweek ||
                   a?.Endyearweek   > b?.Startyearweek && a?.Endyearweek > b?.Endyearweek;
        }

        public SpecificWeekData( DateTime dateTime ) : this( dateTime, 1 ) { }

        public SpecificWeekData( DateTime dateTime, int length ) : this( dateTime, length, default(TValueType) ) { }

        public SpecificWeekData( DateTime dateTime, int length, TValueType value ) {
            Startweek = WeekdayHelper.WeekOfYear( dateTime );

            // Near a year boundary the week number can belong to the neighbouring year. Week 1 on
            // a late-December date takes the year 31 days later, and week 52 or 53 on an
            // early-January date takes the year 31 days earlier.
            switch ( Startweek ) {
                case 1:
                    Startyear = ( dateTime + new TimeSpan( 31, 0, 0, 0 ) ).Year;

                    break;
                case 52:
                case 53:
                    Startyear = ( dateTime - new TimeSpan( 31, 0, 0, 0 ) ).Year;

                    break;
                default:
                    Startyear = dateTime.Year;

                    break;
            }

            Value  = value;
            Length = length;

            // The end week comes from the date (Length - 1) weeks later. So length 1 ends in the
            // start week, and length 3 starting in week 10 ends in week 12.
            Endweek = WeekdayHelper.WeekOfYear( dateTime + new TimeSpan( ( Length - 1 ) * 7, 0, 0, 0 ) );

            switch ( Endweek ) {
                case 1:
                    Endyear =
                        ( dateTime + new TimeSpan( ( Length - 1 ) * 7, 0, 0, 0 ) + new TimeSpan( 31, 0, 0, 0 ) )
                        .Year;

                    break;
                case 52:
                case 53:
                    Endyear =
                        ( dateTime + new TimeSpan( ( Length - 1 ) * 7, 0, 0, 0 ) - new TimeSpan( 31, 0, 0, 0 ) )
                        .Year;

                    break;
                default:
                    Endyear = ( dateTime + new TimeSpan( ( Length - 1 ) * 7, 0, 0, 0 ) ).Year;

                    break;
            }
        }

        public override bool Equals( object obj ) {
            // Only the start key is compared, so intervals sharing a start week are Equals
            // whatever their lengths; list lookups and duplicate checks rely on this.
            return Startyearweek == ( obj as SpecificWeekData <TValueType> )?.Startyearweek;
        }

        public override int GetHashCode() {
            return Startyearweek;
        }

        public int CompareTo( object obj ) {
            if ( !( obj is SpecificWeekData <TValueType> other ) ) { return int.MinValue; }

            // Returns the difference of the start keys, so crossing a year gives a large gap:
            // 202103 against 202052 yields 51.
            return Startyear * 100 + Startweek - ( other.Startyear * 100 + other.Startweek );
        }

        public bool Contains( object obj ) {
            if ( !( obj is SpecificWeekData <TValueType> other ) ) { return false; }

            // other data fits completely in this data range
            if ( other.Startyearweek >= Startyearweek && other.Startyearweek <= Endyearweek ) { return true; }

            // Catches an interval that starts before this one and ends inside it.
            if ( other.Endyearweek >= Startyearweek && other.Endyearweek <= Endyearweek ) { return true; }

            // this data fits completly into the other data range
            if ( other.Startyearweek <= Startyearweek && other.Endyearweek >= Endyearweek ) { return true; }

            if ( other.Endyearweek >= Endyearweek && other.Endyearweek <= Startyearweek ) { return true; }

            return false;
        }
    }
}
