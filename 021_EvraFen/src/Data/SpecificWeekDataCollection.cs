/*
 * Holds week intervals as a list that refuses duplicates, finds entries by date or by interval,
 * and can rebuild itself as evenly spaced intervals around a base date. Duplicate checks and
 * lookups go through SpecificWeekData.Equals, so they match on start week only. The
 * CreateIntervals overloads all funnel into the four-argument form, filling in DateTime.Now, a
 * shared count or a length of 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvraFen.Utilities;

namespace EvraFen.Data {
    public class SpecificWeekDataCollection<TValueType> : List<SpecificWeekData<TValueType>>,
                                                          IIntervalCollection<TValueType> {
        /// <summary>
        /// Hides List.Add, so the null and duplicate checks apply only when called through this
        /// type, not through a List or IList reference.
        /// </summary>
        public new void Add( SpecificWeekData <TValueType> data ) {
            if ( data == null ) { throw new ArgumentNullException( nameof(data) ); }

            if ( Contains( data ) ) { throw new ArgumentException( "Duplicate entry found" ); }

            base.Add( data );
        }

        public bool Contains( DateTime dateTime ) {
            // True only if some entry starts in the week of dateTime; a date in a later week of a
            // longer interval is not found.
            return Contains( new SpecificWeekData <TValueType>( dateTime ) );
        }

        IIntervalData <TValueType> IIntervalCollection<TValueType>.this[int index] => this[index];

        public IIntervalData <TValueType> this[ DateTime dateTime ] {
            get { return this[new SpecificWeekData <TValueType>( dateTime )]; }
        }

        public IIntervalData <TValueType> this[ IIntervalData <TValueType> data ] {
            // Calls data.Equals on each entry and returns the first match, or null when no entry
            // starts in the same week.
            get { return this.FirstOrDefault<SpecificWeekData<TValueType>>( data.Equals ); }
        }

        public void CreateIntervals( int intervalsBeforeAndAfterToday ) {
            CreateIntervals( intervalsBeforeAndAfterToday, 1 );
        }

        public void CreateIntervals( int intervalsBeforeAndAfterToday, int intervalLength ) {
            CreateIntervals(
                intervalsBeforeAndAfterToday,
                intervalsBeforeAndAfterToday,
                intervalLength );
        }

        public void CreateIntervals( int intervalsBeforeToday, int intervalsAfterToday,
                                     int intervalLength ) {
            CreateIntervals( DateTime.Now, intervalsBeforeToday, intervalsAfterToday, intervalLength );
        }

        public void CreateIntervals( DateTime baseDateTime, int intervalsBeforeAndAfter ) {
            CreateIntervals(
                baseDateTime,                   intervalsBeforeAndAfter, intervalsBeforeAndAfter,
                1 );
        }

        public void CreateIntervals( DateTime baseDateTime, int intervalsBeforeAndAfter,
                                     int intervalLength ) {
            CreateIntervals(
                baseDateTime,
                intervalsBeforeAndAfter,
                intervalsBeforeAndAfter,
                intervalLength );
        }

        public void CreateIntervals( DateTime baseDateTime, int intervalsBefore, int intervalsAfter,
                                     int intervalLength ) {
            Clear();

            // Adds intervalsBefore + intervalsAfter + 1 intervals, stepped intervalLength weeks
            // apart; e.g. 2 before, 1 after and length 2 give offsets of -28, -14, 0 and 14 days.
            // With length 0 every step lands on the base date, so the second Add throws the
            // duplicate exception.
            for ( int i = -intervalsBefore; i <= intervalsAfter; i++ ) {
                DateTime dateTime = baseDateTime + new TimeSpan( i * _dayPerWeek * intervalLength, 0, 0, 0 );

                Add( new SpecificWeekData <TValueType>( dateTime, intervalLength ) );
            }
        }


        IEnumerator<IIntervalData <TValueType>> IEnumerable<IIntervalData <TValueType>>.GetEnumerator() {
            return GetEnumerator();
        }


        private readonly int _dayPerWeek = 7;
    }
}
