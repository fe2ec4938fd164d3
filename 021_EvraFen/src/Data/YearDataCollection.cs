/*
 * Keeps year entries in a list that refuses duplicate years, finds entries by date or by interval,
 * and rebuilds itself as consecutive years around a base date. Lookups and duplicate checks
 * compare year numbers through YearData.Equals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EvraFen.Data {
    public class YearDataCollection<TValueType> : List<YearData<TValueType>>,
                                                  IIntervalCollection<TValueType> {
        /// <summary>
        /// Hides List.Add, so the null and duplicate checks hold only for calls through this type.
        /// </summary>
        public new void Add( YearData <TValueType> data ) {
            if ( data == null ) { throw new ArgumentNullException( nameof(data) ); }

            if ( Contains( data ) ) { throw new ArgumentException( "Duplicate entry found" ); }

            base.Add( data );
        }

        /// <summary>
        /// Only the year of dateTime matters.
        /// </summary>
        public bool Contains( DateTime dateTime ) {
            return Contains( new YearData <TValueType>( dateTime ) );
        }

        IIntervalData <TValueType> IIntervalCollection<TValueType>.this[int index] => this[index];

        public IIntervalData <TValueType> this[ DateTime dateTime ] {
            get { return this[new YearData <TValueType>( dateTime )]; }
        }

        public IIntervalData <TValueType> this[ IIntervalData <TValueType> data ] {
            // Returns the first entry with the same year as data, or null.
            get { return this.FirstOrDefault<YearData<TValueType>>( data.Equals ); }
        }

        public void CreateIntervals( int intervalsBeforeAndAfterToday ) {
            CreateIntervals( intervalsBeforeAndAfterToday, intervalsBeforeAndAfterToday );
        }

        public void CreateIntervals( int intervalsBeforeToday, int intervalsAfterToday ) {
            CreateIntervals( DateTime.Now, intervalsBeforeToday, intervalsAfterToday );
        }

        public void CreateIntervals( DateTime baseDateTime, int intervalsBeforeAndAfter ) {
            CreateIntervals(
                baseDateTime,                   intervalsBeforeAndAfter, intervalsBeforeAndAfter,
                1 );
        }

        /// <summary>
        /// Forwards to the three-argument form, which steps whole years.
        /// </summary>
        public void CreateIntervals( DateTime baseDateTime,      int intervalsBefore, int intervalsAfter,
                                     int      length ) {
            CreateIntervals( baseDateTime, intervalsBefore, intervalsAfter );
        }

        public void CreateIntervals( DateTime baseDateTime, int intervalsBefore, int intervalsAfter ) {
            Clear();

            // Adds intervalsBefore + intervalsAfter + 1 years; 1 before and 2 after give the base
            // year minus 1 through plus 2. AddYears keeps each step in its own year, even from 29
            // February.
            for ( int i = -intervalsBefore; i <= intervalsAfter; i++ ) {
                Add( new YearData <TValueType>( baseDateTime.AddYears( i ) ) );
            }
        }


        IEnumerator<IIntervalData <TValueType>> IEnumerable<IIntervalData <TValueType>>.GetEnumerator() {
            return GetEnumerator();
        }
    }
}
