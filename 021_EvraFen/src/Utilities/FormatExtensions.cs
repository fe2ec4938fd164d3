using System.Globalization;
using System.Linq;

namespace EvraFen.Utilities
{
    /// <summary>
    /// Formatting helper class
    /// </summary>
    public static class FormatExtensions
    {
        /// <summary>
        /// Specific culture: German
        /// </summary>
        public static readonly CultureInfo Culture = CultureInfo.CreateSpecificCulture("de-DE");

        /// <summary>
        /// Format date to short string
        /// </summary>
        /// <param name="value">Date value</param>
        /// <returns>Date in format: dd.mm.yyyy</returns>
        public static string FormatDate(this System.DateTime value)
        {
            // "d" with de-DE gives dd.MM.yyyy, e.g. 29.01.2017.
            return value.ToString("d", Culture);
        }

        /// <summary>
        /// Format date to short string
        /// </summary>
        /// <param name="value">Date value</param>
        /// <returns>Date in format: dd.mm.yyyy</returns>
        public static string FormatDate(this System.DateTime? value)
        {
            if (!value.HasValue)
            {
                return null;
            }

            // value is known to be non-null here, so this always returns a string.
            return value?.ToString("d", Culture);
        }

        /// <summary>
        /// Format date to short string, prepending the two-letter abbreviation of the week name
        /// </summary>
        /// <param name="value">Date value</param>
        /// <returns>Date in format: Mo dd.mm.yyyy</returns>
        public static string FormatDateWithWeekday(this System.DateTime value)
        {
            return value.FormatShortWeekName() + " " + value.ToString("d", Culture);
        }

        /// <summary>
        /// Format date to short string, prepending the two-letter abbreviation of the week name
        /// </summary>
        /// <param name="value">Date value</param>
        /// <returns>Date in format: Mo dd.mm.yyyy</returns>
        public static string FormatDateWithWeekday(this System.DateTime? value)
        {
            // For null both parts are null and the string is " ", which Trim makes empty; so null
            // gives "" here, while FormatDate gives null.
            return $"{value?.FormatShortWeekName() + " " + value?.ToString("d", Culture)}".Trim();
        }

        /// <summary>
        /// Format date without year amendment
        /// </summary>
        /// <param name="value">Date value</param>
        /// <returns>Date in format `dd.mm`</returns>
        public static string FormatDateWithDayAndMonthOnly(this System.DateTime value)
        {
            return value.ToString("dd.MM", Culture);
        }

        /// <summary>
        /// Format date to short string, usable for sorting
        /// </summary>
        /// <param name="value">Date value</param>
        /// <returns>Date in format: yyyy-MM-dd</returns>
        public static string FormatSortableDate(this System.DateTime value)
        {
            // No culture is passed, so in a culture with a non-Gregorian calendar the year and
            // month may differ.
            return value.ToString("yyyy-MM-dd");
        }
        
        /// <summary>
        /// Format date and time to short string
        /// </summary>
        /// <param name="value">Date/time value</param>
        /// <returns>Date/time in format: dd.mm.yyyy hh:mm:ss</returns>
        public static string FormatDateTime(this System.DateTime value)
        {
            return value.ToString("dd.MM.yyyy HH:mm:ss", Culture);
        }

        /// <summary>
        /// Format date and time to short string, usable for sorting
        /// </summary>
        /// <param name="value">Date/time value</param>
        /// <returns>Date/time in format: yyyy-MM-dd hh:mm:ss</returns>
        public static string FormatDateTimeSortable(this System.DateTime value)
        {
            return value.ToString("yyyy-MM-dd HH:mm:ss", Culture);
        }

        /// <summary>
        /// Format date and time to short string, usable for sorting
        /// </summary>
        /// <param name="value">Date/time value</param>
        /// <returns>Date/time in format: yyyy-MM-dd hh:mm:ss</returns>
        public static string FormatDateTimeSortable(this System.DateTime? value)
        {            
            if(!value.HasValue)
            {
                return null;
            }

            return value?.ToString("yyyy-MM-dd HH:mm:ss", Culture);
        }

        /// <summary>
        /// Format date and time with milliseconds to string
        /// </summary>
        /// <param name="value">Date/time value</param>
        /// <returns>Date/time in format: dd.mm.yyyy hh:mm:ss.fff</returns>
        public static string FormatDateTimeWithMilliseconds(this System.DateTime value)
        {
            return value.ToString("dd.MM.yyyy HH:mm:ss.fff", Culture);
        }

        /// <summary>
        /// Format dateTime to reduced version without milliseconds
        /// </summary>
        /// <param name="value">Date/time value</param>
        /// <returns></returns>
        public static string FormatDateTimeWithSeconds(this System.DateTime value)
        {
            return value.ToString("dd.MM.yyyy HH:mm:ss", Culture);
        }

        /// <summary>
        /// Format dateTime for usage as part of file name
        /// </summary>
        /// <param name="value">Date/time value</param>
        /// <returns></returns>
        public static string FormatDateTimeForFileNameUsage(this System.DateTime value)
        {
            return EvraFen.Utilities.DateTimeUtility.GetFileNameTimeStampWithoutMilliseconds(value);
        }

        /// <summary>
        /// Format dateTime for usage as part of file name with milliseconds
        /// </summary>
        /// <param name="value">Date/time value</param>
        /// <returns></returns>
        public static string FormatDateTimeForFileNameUsageWithMilliseconds(this System.DateTime value)
        {
            return EvraFen.Utilities.DateTimeUtility.GetFileNameTimeStamp(value);
        }

        /// <summary>
        /// Format time to short string
        /// </summary>
        /// <param name="value">Date/time value</param>
        /// <returns>Time in format: hh:mm</returns>
        public static string FormatTime(this System.DateTime value)
        {
            return value.ToString("HH:mm", Culture);
        }

        /// <summary>
        /// Format month to long string
        /// </summary>
        /// <param name="value">Date/time value</param>
        /// <returns>Month in format: March</returns>
        public static string FormatMonth(this System.DateTime value)
        {
            return value.ToString("MMMM", Culture);
        }

        /// <summary>
        /// Format week day name to long string
        /// </summary>
        /// <param name="value">Date/time value</param>
        /// <returns>Weekday name in format: Monday</returns>
        public static string FormatDayOfWeek(this System.DateTime value)
        {
            return value.ToString("dddd", Culture);
        }

        /// <summary>
        /// Format month and year to string
        /// </summary>
        /// <param name="value">Date/time value</param>
        /// <returns>Month and year in format: March 2012</returns>
        public static string FormatMonthAndYear(this System.DateTime value)
        {
            return value.ToString("MMMM yyyy", Culture);
        }

        /// <summary>
        /// Format month and year (short) to string
        /// </summary>
        /// <param name="value">Date/time value</param>
        /// <returns>Month and year in format: Mar 2012</returns>
        public static string FormatShortMonthAndYear(this System.DateTime value)
        {
            return value.ToString("MMM yyyy", Culture);
        }

        /// <summary>
        /// Provide known 2 letter abbrevations for certain week day names 
        /// </summary>
        /// <param name="value">Date/time value</param>
        /// <returns>2 letter week day name like: "Mo" for Monday</returns>
        public static string FormatShortWeekName(this System.DateTime value)
        {
            switch (value.DayOfWeek)
            {
                case System.DayOfWeek.Monday:
                    return "Mo";
                case System.DayOfWeek.Tuesday:
                    return "Di";
                case System.DayOfWeek.Wednesday:
                    return "Mi";
                case System.DayOfWeek.Thursday:
                    return "Do";
                case System.DayOfWeek.Friday:
                    return "Fr";
                case System.DayOfWeek.Saturday:
                    return "Sa";
                case System.DayOfWeek.Sunday:
                    return "So";
                default:
                    // Only reached for values outside Monday..Sunday; then the English enum name
                    // is returned.
                    return value.DayOfWeek.ToString();
            }
        }

        /// <summary>
        /// Format a double to a specific decimal precision
        /// </summary>
        /// <param name="value">The value to be converted</param>
        /// <param name="decimals">Number of decimal digits</param>
        /// <returns>String which has been formatted accordingly</returns>
        public static string Format(this double value, int decimals)
        {
            // "F2" with de-DE uses a decimal comma and no group separator, e.g. 1234.5 gives
            // "1234,50". A negative decimals value makes an invalid format and throws.
            return value.ToString("F" + decimals.ToString(), Culture);
        }

        /// <summary>
        /// Format a double to a euro amount
        /// </summary>
        /// <param name="value">The value to be converted</param>
        /// <returns>String which has been formatted for € output</returns>
        public static string FormatInEuro(this double value)
        {
            // de-DE currency format puts the euro sign after the number, e.g. 1234.5 gives
            // "1.234,50 €".
            return value.ToString("C", Culture);
        }

        /// <summary>
        /// Format a disk space amount with given number of decimal places.
        /// </summary>
        /// <param name="value">The amount in bytes</param>
        /// <param name="decimals">The number of decimal places.</param>
        /// <returns>A string which has been formatted for output with appended suffix: "18,22 GB"</returns>
        public static string FormatDiskSpace(this long value, int decimals)
        {
            string[] suffix = { "B", "kB", "MB", "GB", "TB", "PB", "EB" };
            int i = 0;
            decimal dValue = value;
            // Uses 1024 steps, so exactly 1024 bytes gives "1,00 kB". long.MaxValue is about 8 EB,
            // so the index never passes the last suffix.
            while (dValue >= 1024)
            {
                dValue /= 1024;
                i++;
            }

            // e.g. 19563246059 bytes with 2 decimals gives 18,22 GB.
            return Format((double)dValue, decimals) + " " + suffix[i];
        }

        /// <summary>
        /// Format the given version to the amount of needed parts
        /// </summary>
        /// <param name="value"></param>
        /// <param name="parts"></param>
        /// <returns></returns>
        public static string FormatSoftwareVersion(this string value, int parts)
        {
            var splitted = value.Split('.');
            if (splitted.Length > parts)
            {
                splitted = splitted.Take(parts).ToArray();
            }

            return string.Join(".", splitted);
        }
    }
}
