using EvraFen.Services;
using System;
using System.Globalization;

namespace EvraFen.Utilities
{
    /// <summary>
    /// Contains some extension methods for handling dateTime objects.
    /// </summary>
    public static class DateTimeUtility
    {
        /// <summary>
        /// Gets the current date with the time 00:00:00.
        /// </summary>
        public static DateTime NowWithZeroTime
        {
            get
            {
                // DateTime.Now is read three times, so a call that runs across midnight can mix
                // parts of two days, such as a month from one and a day from the other.
                return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            }
        }

        /// <summary>
        /// Returns a string that represents the current date and time with the format 'yyyyMMddHHmmssfff' for usage in VESTA or whereever file names are desired.
        /// </summary>
        /// <returns>a string that represents the current date and time with the format 'yyyyMMddHHmmssfff' for usage in VESTA or whereever file names are desired.</returns>
        /// <example>20170129121310130</example>
        public static string GetCompactTimeStamp()
        {
            return GetCompactTimeStamp(DateTime.Now);
        }

        /// <summary>
        /// Returns a string that represents the given dateTime with the format 'yyyyMMddHHmmssfff' for usage in VESTA or whereever file names are desired.
        /// </summary>
        /// <param name="dateTime">The DateTime.</param>
        /// <returns></returns>
        public static string GetCompactTimeStamp(DateTime dateTime)
        {
            // Each part is zero-padded to a fixed width, so the result is always 17 digits for
            // years 1000 to 9999 and sorts the same as text and as time, e.g. 2017-01-29
            // 12:13:10.130 gives 20170129121310130.
            return string.Format("{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}{6:D3}", dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Millisecond);
        }

        /// <summary>
        /// Returns a string that represents the current date and time with the format 'yyyyMMddHHmmss' for usage in VESTA or whereever file names are desired.
        /// </summary>
        /// <returns>a string that represents the current date and time with the format 'yyyyMMddHHmmss' for usage in VESTA or whereever file names are desired.</returns>
        /// <example>20170129121310</example>
        public static string GetCompactTimeStampWithoutMilliseconds()
        {
            return GetCompactTimeStampWithoutMilliseconds(DateTime.Now);
        }

        /// <summary>
        /// Returns a string that represents the given dateTime with the format 'yyyyMMddHHmmss' for usage in VESTA or whereever file names are desired.
        /// </summary>
        /// <param name="dateTime">The DateTime.</param>
        /// <returns></returns>
        public static string GetCompactTimeStampWithoutMilliseconds(DateTime dateTime)
        {
            return string.Format("{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}", dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second);
        }

        /// <summary>
        /// Returns a string that represents the current date and time with the format 'yyyy-MM-dd_HH-mm-ss-fff' for usage as filename.
        /// </summary>
        /// <returns>string that represents the current date and time</returns>
        public static string GetFileNameTimeStamp()
        {
            return GetFileNameTimeStamp(DateTime.Now);
        }

        /// <summary>
        /// Returns a string that represents the given dateTime with the format 'yyyy-MM-dd_HH-mm-ss-fff' for usage as filename.
        /// </summary>
        /// <param name="dateTime">The DateTime.</param>
        /// <returns>string that represents the given dateTime</returns>
        /// <example>2017-01-29_12-13-10-130</example>
        public static string GetFileNameTimeStamp(DateTime dateTime)
        {
            // Hyphens and an underscore stand in for ':' and ' ', which are not allowed in Windows
            // file names; 2017-01-29 12:13:10.130 gives 2017-01-29_12-13-10-130.
            return string.Format("{0:D4}-{1:D2}-{2:D2}_{3:D2}-{4:D2}-{5:D2}-{6:D3}", dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Millisecond);
        }

        /// <summary>
        /// Returns a string that represents the current date and time with the format 'yyyy-MM-dd_HH-mm-ss' for usage as filename.
        /// </summary>
        /// <returns>string that represents the current date and time</returns>
        public static string GetFileNameTimeStampWithoutMilliseconds()
        {
            return GetFileNameTimeStampWithoutMilliseconds(DateTime.Now);
        }

        /// <summary>
        /// Returns a string that represents the given dateTime with the format 'yyyy-MM-dd_HH-mm-ss' for usage as filename.
        /// </summary>
        /// <param name="dateTime">The DateTime.</param>
        /// <returns>string that represents the given dateTime</returns>
        /// <example>2017-01-29_12-13-10</example>
        public static string GetFileNameTimeStampWithoutMilliseconds(DateTime dateTime)
        {
            return string.Format("{0:D4}-{1:D2}-{2:D2}_{3:D2}-{4:D2}-{5:D2}", dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second);
        }

        /// <summary>
        /// Returns a string that represents the current date and time with the format 'yyyy-MM-dd HH:mm:ss:fff' for debugging purposes.
        /// </summary>
        /// <returns>string that represents the current date and time</returns>
        public static string GetReadableTimeStamp()
        {
            return GetReadableTimeStamp(DateTime.Now);
        }

        /// <summary>
        /// Returns a string that represents the given dateTime with the format 'yyyy-MM-dd HH:mm:ss:fff' for debugging purposes.
        /// </summary>
        /// <param name="dateTime">The DateTime.</param>
        /// <returns>string that represents the given dateTime</returns>
        /// <example>2017-01-29 12:13:10:130</example>
        public static string GetReadableTimeStamp(DateTime dateTime)
        {
            // Milliseconds follow a colon here, not a dot as in
            // FormatExtensions.FormatDateTimeWithMilliseconds.
            return string.Format("{0:D4}-{1:D2}-{2:D2} {3:D2}:{4:D2}:{5:D2}:{6:D3}", dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Millisecond);
        }

        /// <summary>
        /// Returns a string that represents the current date and time with the format 'yyyy-MM-dd HH:mm:ss' for usage in VESTA.
        /// </summary>
        /// <returns>string that represents the current date and time</returns>
        public static string GetReadableTimeStampWithoutMilliseconds()
        {
            return GetReadableTimeStampWithoutMilliseconds(DateTime.Now);
        }

        /// <summary>
        /// Returns a string that represents the given dateTime with the format 'yyyy-MM-dd HH:mm:ss' for usage in VESTA.
        /// </summary>
        /// <param name="dateTime">The DateTime.</param>
        /// <returns>string that represents the given dateTime</returns>
        /// <example>2017-01-29 12:13:10</example>
        public static string GetReadableTimeStampWithoutMilliseconds(DateTime dateTime)
        {
            return string.Format("{0:D4}-{1:D2}-{2:D2} {3:D2}:{4:D2}:{5:D2}", dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second);
        }

        /// <summary>
        /// Converts the input object to a DateTime, returning a nullable if unparsable
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static DateTime? ConvertToNullable(object input)
        {
            if (input == null)
            {
                return null;
            }

            // ToString and TryParse both use the current culture, so the same text can parse to a
            // different date, or fail, on a machine with other regional settings.
            if (DateTime.TryParse(input.ToString(), out var output))
            {
                return output;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Converts the input object to a DateTime, returning the minimum value if unparsable
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static DateTime Convert(object input)
        {
            if (input == null)
            {
                // Null and text that cannot be parsed both give DateTime.MinValue (01.01.0001), so
                // callers cannot tell the two apart from a real date.
                return new DateTime();
            }
            if (DateTime.TryParse(input.ToString(), out var output))
            {
                return output;
            }
            else
            {
                return new DateTime();
            }
        }

        /// <summary>
        /// Gets the first day of the week.
        /// </summary>
        /// <param name="year">The year.</param>
        /// <param name="weekOfYear">The calendar week of the year.</param>
        /// <returns>The first day of the week.</returns>
        public static DateTime GetFirstDayOfWeek(int year, int weekOfYear)
        {
            // ISO 8601 week 1 is the week that holds the first Thursday of January, so the first
            // Thursday is used as the anchor.
            DateTime jan1 = new DateTime(year, 1, 1);
            // The offset runs from -2 (Jan 1 on Saturday) to +4 (Jan 1 on Sunday, since
            // DayOfWeek.Sunday is 0), so firstThursday may fall in the previous year.
            int daysOffset = (int)DayOfWeek.Thursday - (int)jan1.DayOfWeek;
            DateTime firstThursday = jan1.AddDays(daysOffset);
            var cal = CultureInfo.CurrentCulture.Calendar;
            int firstWeek = cal.GetWeekOfYear(firstThursday, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
            var weekNum = weekOfYear;
            // When the anchor Thursday is in week 1, week n starts (n - 1) weeks later; e.g. 2021:
            // first Thursday is 7 Jan, week 1 gives 7 Jan minus 3 days = Monday 4 Jan.
            if (firstWeek == 1)
            {
                weekNum -= 1;
            }
            var result = firstThursday.AddDays(weekNum * 7);
            // Stepping back three days from a Thursday gives the Monday of the same week.
            return result.AddDays(-3);
        }

        /// <summary>
        /// Gets the last day of the week.
        /// </summary>
        /// <param name="year">The year.</param>
        /// <param name="weekOfYear">The week of year.</param>
        /// <returns>The last day of the week.</returns>
        public static DateTime GetLastDayOfWeek(int year, int weekOfYear)
        {
            // Adds whole days only, so the result has the time 00:00:00 of that Sunday, not the
            // end of the day.
            return GetFirstDayOfWeek(year, weekOfYear) + TimeSpan.FromDays(6);
        }

        /// <summary>
        /// Gets the first day of the current week (starting with monday and ending with sunday).
        /// </summary>
        /// <param name="date">The date.</param>
        /// <returns>The first day of the current week.</returns>
        public static DateTime FirstDayOfWeek(this DateTime date)
        {
            // Maps Monday..Sunday to 0..6; Sunday (0) gives (7 - 1) % 7 = 6, so Sunday counts as
            // the end of the week, not the start.
            var firstDayOfWeek = (7 + (int)(date.DayOfWeek - 1)) % 7;
            // .Date drops the time of day, so the result is midnight of that Monday.
            return date.AddDays(-1 * firstDayOfWeek).Date;
        }

        /// <summary>
        /// Gets the last day of the current week (starting with monday and ending with sunday).
        /// </summary>
        /// <param name="date">The date.</param>
        /// <returns>The last day of the current week.</returns>
        public static DateTime LastDayOfWeek(this DateTime date)
        {
            return date.FirstDayOfWeek() + TimeSpan.FromDays(6);
        }

        /// <summary>
        /// Gets the start date of the week containing the given date.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <returns>The start date of the week containing the given date.</returns>
        public static DateTime GetFirstDayOfWeek(DateTime date)
        {
            int dayOffset;
            // Gives the same Monday-based result as FirstDayOfWeek; the default branch is never
            // reached for a valid DayOfWeek.
            switch (date.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    dayOffset = 0;
                    break;

                case DayOfWeek.Tuesday:
                    dayOffset = -1;
                    break;

                case DayOfWeek.Wednesday:
                    dayOffset = -2;
                    break;

                case DayOfWeek.Thursday:
                    dayOffset = -3;
                    break;

                case DayOfWeek.Friday:
                    dayOffset = -4;
                    break;

                case DayOfWeek.Saturday:
                    dayOffset = -5;
                    break;

                case DayOfWeek.Sunday:
                    dayOffset = -6;
                    break;

                default:
                    dayOffset = 0;
                    break;
            }

            return date.AddDays(dayOffset).Date;
        }

        /// <summary>
        /// Gets the first day of the month for the given <paramref name="datetime"/>..
        /// </summary>
        /// <param name="datetime"></param>
        /// <returns></returns>
        public static DateTime GetFirstDayOfMonth(DateTime datetime)
        {
            return new DateTime(datetime.Year, datetime.Month, 1);
        }

        /// <summary>
        /// Gets the last day of the month for the given <paramref name="datetime"/>.
        /// </summary>
        /// <param name="datetime"></param>
        /// <returns></returns>
        public static DateTime GetLastDayOfMonth(DateTime datetime)
        {
            var firstDayOfMonth = GetFirstDayOfMonth(datetime);
            firstDayOfMonth = firstDayOfMonth.AddMonths(1);
            // One second before the first of the next month, e.g. 2024-02-29 23:59:59, so values
            // with milliseconds in that last second compare as later than this.
            return firstDayOfMonth.AddSeconds(-1);
        }

        /// <summary>
        /// Gets the week of the year for the given date.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <returns>The week of the year for the given date.</returns>
        public static int GetWeekOfYear(DateTime date)
        {
            // Uses the ISO rule (four-day first week, Monday start), so 1 Jan can be in week 52 or
            // 53 of the previous year, and 31 Dec in week 1.
            return CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(date, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
        }

        /// <summary>
        /// Try to parse a string into a date using the German culture.
        /// </summary>
        /// <param name="value">String to be parsed.</param>
        /// <returns>DateTime.</returns>
        public static DateTime Parse(string value)
        {
            // Throws FormatException on text that cannot be parsed, and ArgumentNullException on
            // null, unlike Convert.
            return DateTime.Parse(value, FormatExtensions.Culture);
        }

        /// <summary>
        /// Determines whether the specified date is a weekend (saturday or sunday).
        /// </summary>
        /// <param name="date">The date to check if it is a weekend.</param>
        /// <returns>
        ///   <c>true</c> if [is weekend] [the specified date]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsWeekend(this DateTime date)
        {
            return date.DayOfWeek.Equals(DayOfWeek.Saturday) || date.DayOfWeek.Equals(DayOfWeek.Sunday);
        }

        /// <summary>
        /// Determines whether the specified date is today.
        /// </summary>
        /// <param name="date">The date to check if it is today.</param>
        /// <returns>
        ///   <c>true</c> if [is today] [the specified date]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsToday(this DateTime date)
        {
            // Compares the date part only, so any time of today counts.
            return DateTime.Today.Equals(date.Date);
        }

        /// <summary>
        /// Determines whether the specified date is a working day (not saturday, sunday, a public holiday or a day off).
        /// </summary>
        /// <param name="date">The date to check if it is a working day.</param>
        /// <returns>
        ///   <c>true</c> if [is working day] [the specified date]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsWorkingDay(this DateTime date)
        {
            // A new PublicHolidayService is created on every call; AddWorkingDays calls this once
            // per day it steps over.
            var publicHolidayService = new PublicHolidayService();

            return !IsWeekend(date) && !publicHolidayService.IsPublicHoliday(date) && !publicHolidayService.IsDayOff(date);
        }

        /// <summary>
        /// Gets the next working day (ignoring saturday, sunday, public holidays and days off) after the given date.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <returns></returns>
        public static DateTime GetNextWorkingDay(DateTime date)
        {
            var publicHolidayService = new PublicHolidayService();
            // The search starts the day after the given date, so a working day as input never
            // returns itself. The time of day is kept.
            var testDate = date.AddDays(1);
            while (IsWeekend(testDate) || publicHolidayService.IsPublicHoliday(testDate) || publicHolidayService.IsDayOff(testDate))
            {
                testDate = testDate.AddDays(1);
            }

            return testDate;
        }

        /// <summary>
        /// Adds working days to the given DateTime. Saturday, Sunday, public holidays
        /// and days off are considered non-working days.
        /// </summary>
        /// <remarks>
        /// http://stackoverflow.com/a/1044484.
        /// </remarks>
        /// <param name="timestamp">The timestamp to which we add the working days.</param>
        /// <param name="value">The amount of working days to add. May be zero or negative.</param>
        /// <returns>The DateTime advanced by the given amount of working days.</returns>
        public static DateTime AddWorkingDays(this DateTime timestamp, int value)
        {
            // direction is -1, 0 or +1; the counter only moves when a working day is reached, so
            // non-working days are stepped over without being counted.
            int direction = value == 0 ? 0 : value / Math.Abs(value);
            var moveTimestamp = timestamp;
            // With value 0 the loop does not run and the timestamp comes back unchanged, even if
            // it is not a working day.
            while (value != 0)
            {
                moveTimestamp = moveTimestamp.AddDays(direction);

                if (IsWorkingDay(moveTimestamp))
                    value -= direction;
            }

            return moveTimestamp;
        }

        /// <summary>
        /// Determine wheter the given hour is zero
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static bool IsZeroTime(this DateTime dateTime)
        {
            // Ticks below one millisecond are not checked.
            return dateTime.Hour == 0 &&
                dateTime.Minute == 0 &&
                dateTime.Second == 0 &&
                dateTime.Millisecond == 0;
        }
    }
}
