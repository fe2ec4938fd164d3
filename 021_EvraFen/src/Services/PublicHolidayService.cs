using System;
using System.Collections.Generic;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace EvraFen.Services
{
    /// <summary>
    /// German holidays and bridge days, computed once per year and cached; locks let threads share
    /// the caches.
    /// </summary>
    public class PublicHolidayService : IPublicHolidayService
    {
        private readonly object _phLock = new object();
        private readonly object _doLock = new object();

        private readonly IDictionary<int, IDictionary<DateTime, string>> _publicHolidays = new Dictionary<int, IDictionary<DateTime, string>>();
        private readonly IDictionary<int, ICollection<DateTime>> _daysOff = new Dictionary<int, ICollection<DateTime>>();

        /// <summary>
        /// Checks if a date is a public holiday
        /// </summary>
        /// <param name="date"></param>
        /// <returns>the name of the holiday or NULL if date is not a public holiday or no information on this holiday is available</returns>
        public string GetPublicHoliday(DateTime date)
        {
            var list = GetPublicHolidays(date.Year);

            // Lookup uses the date part only, so times on a holiday still match.
            return !list.ContainsKey(date.Date) ? null : list[date.Date];
        }

        /// <summary>
        /// The public holidays between two dates
        /// </summary>
        /// <param name="from">Start date (incl.)</param>
        /// <param name="to">Up to date (incl.)</param>
        /// <returns>Dates and holiday names</returns>
        public IDictionary<DateTime, string> GetPublicHolidays(DateTime from, DateTime to)
        {
            var holidays = new Dictionary<DateTime, string>();

            // Builds every whole year in the range, then trims to the bounds; adding cannot
            // collide because each year's dates are distinct.
            for (var i = from.Year; i <= to.Year; i++)
            {
                foreach (var holiday in GetPublicHolidays(i))
                    holidays.Add(holiday.Key, holiday.Value);
            }

            // The bounds compare full DateTime values, so a "to" at midnight still includes that
            // day's holiday.
            return holidays.Where(x => x.Key >= from && x.Key <= to).OrderBy(x => x.Key)
                .ToDictionary(x => x.Key, x => x.Value);
        }

        /// <summary>
        /// The public holidays within a given year
        /// </summary>
        /// <param name="year">year</param>
        /// <returns>Dates and holiday names</returns>
        public IDictionary<DateTime, string> GetPublicHolidays(int year)
        {
            lock (_phLock)
            {
                if (!_publicHolidays.ContainsKey(year))
                {
                    var easter = CalculateEasterDay(year);
                    // Easter offsets: Good Friday -2, Ascension +39, Whit Sunday +49, Whit Monday
                    // +50. A date listed twice, such as Ascension on May 1, keeps the later name.
                    var holidays = new Dictionary<DateTime, string>
                    {
                        [new DateTime(year, 1, 1)] = "Neujahr",
                        [easter.AddDays(-2)] = "Karfreitag",
                        [easter] = "Ostersonntag",
                        [easter.AddDays(1)] = "Ostermontag",
                        [new DateTime(year, 5, 1)] = "Tag der Arbeit",
                        [easter.AddDays(39)] = "Christi Himmelfahrt",
                        [easter.AddDays(49)] = "Pfingstsonntag",
                        [easter.AddDays(50)] = "Pfingstmontag",
                        [new DateTime(year, 9, 20)] = "Weltkindertag",
                        [new DateTime(year, 10, 3)] = "Tag der Deutschen Einheit",
                        [new DateTime(year, 10, 31)] = "Reformationstag",
                        [new DateTime(year, 12, 25)] = "1. Weihnachtsfeiertag",
                        [new DateTime(year, 12, 26)] = "2. Weihnachtsfeiertag"
                    }.OrderBy(x => x.Key);
                    // Cached per year; callers receive the same dictionary instance on every call.
                    _publicHolidays.Add(year, holidays.ToDictionary(x => x.Key, x => x.Value));
                }

                return _publicHolidays[year];
            }
        }

        /// <summary>
        /// https://en.wikipedia.org/wiki/Computus#Anonymous_Gregorian_algorithm
        /// </summary>
        /// <param name="year"></param>
        /// <returns></returns>
        private static DateTime CalculateEasterDay(int year)
        {
            // Integer arithmetic gives the Gregorian Easter Sunday date; for example, year 2024
            // yields March 31.
            var a = year / 100;
            var b = year - 19 * (year / 19);
            var c = (a - 17) / 25;
            var i = a - a / 4 - (a - c) / 3 + 19 * b + 15;
            i -= 30 * (i / 30);
            i -= (i / 28) * (1 - (i / 28) * (29 / (i + 1)) * ((21 - b) / 11));
            var j = year + year / 4 + i + 2 - a + a / 4;
            j -= 7 * (j / 7);
            var k = i - j;
            var month = 3 + (k + 40) / 44;
            // A month of 4 means April, which subtracts 31 from a March-based day count.
            var day = k + 28 - 31 * (month / 4);
            return new DateTime(year, month, day);
        }

        /// <summary>
        /// Checks if a date is a public holiday
        /// </summary>
        /// <param name="date"></param>
        /// <returns>TRUE if date is a public holiday, otherwise FALSE</returns>
        public bool IsPublicHoliday(DateTime date)
        {
            return !string.IsNullOrEmpty(GetPublicHoliday(date));
        }

        /// <summary>
        /// Searches all days off within a defined range of dates (where
        /// days off means a monday before a public holiday on a tuesday,
        /// a friday after a public holiday on a thursday, or a day between
        /// christmas and new year's eve that is neither a sunday nor a public holiday).
        /// </summary>
        /// <param name="from">Lower limit, incl.</param>
        /// <param name="to">Upper limit, incl.</param>
        /// <returns>A collection with dates</returns>
        public ICollection<DateTime> GetDaysOff(DateTime from, DateTime to)
        {
            var daysOff = new List<DateTime>();

            for (var i = from.Year; i <= to.Year; i++)
                daysOff.AddRange(GetDaysOff(i));

            return daysOff.Where(x => x >= from && x <= to).OrderBy(x => x).ToList();
        }

        /// <summary>
        /// Searches all days off within a year (where
        /// days off means a monday before a public holiday on a tuesday,
        /// a friday after a public holiday on a thursday, or a day between
        /// christmas and new year's eve that is neither a sunday nor a public holiday).
        /// </summary>
        /// <param name="year">The year</param>
        /// <returns>A collection with dates</returns>
        public ICollection<DateTime> GetDaysOff(int year)
        {
            lock (_doLock)
            {
                if (!_daysOff.ContainsKey(year))
                {
                    var daysOff = new List<DateTime>();
                    // GetPublicHolidays takes a different lock, so the two locks are always taken
                    // in the same order.
                    var pubHolidays = GetPublicHolidays(year).Keys;

                    // Searches all tuesdays, who are public holidays.
                    // Adds the day before = MON

                    foreach (var day in pubHolidays.Where(x => x.DayOfWeek == DayOfWeek.Tuesday))
                    {
                        var temp = day.AddDays(-1);
                        // A bridge day in the neighbouring year is dropped, and one that is
                        // already a holiday is not added.
                        if (temp.Year == year && !pubHolidays.Contains(temp))
                            daysOff.Add(temp);
                    }

                    // Searches all thursdays, who are public holidays.
                    // Adds the day afterwards = FRI

                    foreach (var day in pubHolidays.Where(x => x.DayOfWeek == DayOfWeek.Thursday))
                    {
                        var temp = day.AddDays(1);
                        if (temp.Year == year && !pubHolidays.Contains(temp))
                            daysOff.Add(temp);
                    }

                    // Searches for days between christmas and NYE, except sundays and public holidays

                    var start = new DateTime(year, 12, 23).DayOfWeek == DayOfWeek.Tuesday ? 22 : 23;
                    for (var day = start; day <= 31; day++)
                    {
                        var temp = new DateTime(year, 12, day);
                        // Checking daysOff avoids duplicating a bridge day already added above;
                        // Saturdays are counted as days off.
                        if (pubHolidays.Contains(temp) || daysOff.Contains(temp) || temp.DayOfWeek == DayOfWeek.Sunday)
                            continue;

                        daysOff.Add(temp);
                    }

                    _daysOff.Add(year, daysOff);
                }

                return _daysOff[year];
            }
        }

        /// <summary>
        /// Checks if a date is a day off (= it should not be a working day).
        /// </summary>
        /// <param name="date"></param>
        /// <returns>TRUE if date is a DayOff, otherwise FALSE</returns>
        public bool IsDayOff(DateTime date)
        {
            // Only bridge days count here; public holidays themselves return false.
            return GetDaysOff(date.Year).Contains(date.Date);
        }
    }
}
