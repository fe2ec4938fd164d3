/*
 * Gives the English weekday name of a date and an ISO-style week number.
 */
using System;
using System.Globalization;

namespace EvraFen.Data {
    public abstract class WeekdayHelper {
        public static string Weekday( DateTime date ) { return date.DayOfWeek.ToString(); }

        public static int WeekOfYear( DateTime date ) {
            GregorianCalendar currentCalendar = new GregorianCalendar();

            // Weeks start on Monday, and week 1 is the first week with four days in the new year.
            int week = currentCalendar.GetWeekOfYear(
                date,
                CalendarWeekRule.FirstFourDayWeek,
                DayOfWeek.Monday );

            // The last December days can belong to week 1 of the next year. A Monday the 29th, a
            // Monday or Tuesday the 30th, or a Monday to Wednesday the 31st puts that week's
            // Thursday in January, so 1 is returned.
            if ( date.Month == 12 && date.Day >= 29 ) {
                switch ( date.Day ) {
                    case 29 when date.DayOfWeek == DayOfWeek.Monday:
                        return 1;

                    case 30 when date.DayOfWeek == DayOfWeek.Monday
                              || date.DayOfWeek == DayOfWeek.Tuesday:
                        return 1;

                    case 31 when date.DayOfWeek == DayOfWeek.Monday
                              || date.DayOfWeek == DayOfWeek.Tuesday
                              || date.DayOfWeek == DayOfWeek.Wednesday:
                        return 1;
                }
            }

            return week;
        }
    }
}
