/*
 * Keeps one-week entries in a list that refuses duplicate weeks, reports the date span they cover,
 * and rebuilds itself as consecutive weeks around a base date. Lookups and duplicate checks go
 * through WeekData.Equals, which compares the year-and-week keys. Every CreateIntervals overload
 * ends in the three-argument form, using DateTime.Now as the base when none is given.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvraFen.Utilities;

namespace EvraFen.Data {
    public class WeekDataCollection<TValueType> : List<WeekData<TValueType>>,
                                                  IIntervalCollection<TValueType> {
        /// <summary>
        /// Hides List.Add; the checks apply only when the collection is used through this type.
        /// </summary>
        public new void Add( WeekData <TValueType> data ) {
            if ( data == null ) { throw new ArgumentNullException( nameof(data) ); }

            if ( Contains( data ) ) { throw new ArgumentException( "Duplicate entry found" ); }

            base.Add( data );
        }

        public bool Contains( DateTime dateTime ) {
            return Contains( new WeekData <TValueType>( dateTime ) );
        }

        /// <summary>
        /// Scans all entries for the earliest FirstDate. The first indexed access throws
        /// ArgumentOutOfRangeException on an empty collection, and the same holds for LastDate.
        /// </summary>
        public DateTime FirstDate
        {
            get
            {
                DateTime minDateTime = this[0].FirstDate;
                foreach (WeekData <TValueType> data in this) {
                    if (data.FirstDate < minDateTime) {
                        minDateTime = data.FirstDate;
                    }
                }
                return minDateTime;
            }
        }

        public DateTime LastDate
        {
            get
            {
                // Keeps the latest LastDate seen.
                DateTime minDateTime = this[0].LastDate;
                foreach (WeekData <TValueType> data in this) {
                    if (data.LastDate > minDateTime) {
                        minDateTime = data.LastDate;
                    }
                }
                return minDateTime;
            }
        }

        IIntervalData <TValueType> IIntervalCollection<TValueType>.this[int index] => this[index];

        public IIntervalData <TValueType> this[ DateTime dateTime ] {
            get { return this[new WeekData <TValueType>( dateTime )]; }
        }

        public IIntervalData <TValueType> this[ IIntervalData <TValueType> data ] {
            // Returns the entry for the same week as data, or null.
            get { return this.FirstOrDefault<WeekData<TValueType>>( data.Equals ); }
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
        /// Forwards to the three-argument form, which steps single weeks.
        /// </summary>
        public void CreateIntervals( DateTime baseDateTime,      int intervalsBefore, int intervalsAfter,
                                     int      length ) {
            CreateIntervals( baseDateTime, intervalsBefore, intervalsAfter );
        }

        public void CreateIntervals( DateTime baseDateTime, int intervalsBefore, int intervalsAfter ) {
            Clear();

            // Adds intervalsBefore + intervalsAfter + 1 weeks; 2 and 2 give offsets of -14, -7, 0,
            // 7 and 14 days. Steps of exactly seven days from one date land in distinct weeks, so
            // Add's duplicate check does not fire.
            for ( int currentWeek = -intervalsBefore; currentWeek <= intervalsAfter; currentWeek++ ) {
                DateTime dateTime = baseDateTime + new TimeSpan( currentWeek * _dayPerWeek, 0, 0, 0 );

                Add( new WeekData <TValueType>( dateTime ) );
            }
        }


        IEnumerator<IIntervalData <TValueType>> IEnumerable<IIntervalData <TValueType>>.GetEnumerator() {
            return GetEnumerator();
        }


        private readonly int _dayPerWeek = 7;
    }
}
