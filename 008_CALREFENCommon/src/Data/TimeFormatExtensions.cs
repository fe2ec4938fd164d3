using System;
using System.Globalization;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Format strings of the <see cref="TimeFormat"/> members.
    /// </summary>
    public static class TimeFormatExtensions
    {
        /// <summary>
        /// The custom date and time format string of the format.
        /// </summary>
        public static string ToFormatString(this TimeFormat format)
        {
            switch (format)
            {
                case TimeFormat.Iso8601:
                    return "yyyy-MM-dd'T'HH:mm:ss.fffK";
                case TimeFormat.HighPrecision:
                    return "yyyy-MM-dd HH:mm:ss.fffffff";
                case TimeFormat.Aspect:
                    return "dd.MM.yyyy'/'HH:mm:ss";
                case TimeFormat.AspectWithMs:
                    return "dd.MM.yyyy'/'HH:mm:ss.fff";
                case TimeFormat.Extended:
                    // Round trips the local time with its offset.
                    return "yyyy-MM-dd'T'HH:mm:ss.fffffffzzz";
                case TimeFormat.F3:
                    return "yyyy-MM-dd HH:mm:ss.fff";
                case TimeFormat.IsoUtcFilename:
                    // No ':' so the text can be part of a file name.
                    return "yyyyMMdd'T'HHmmss.fff'Z'";
                case TimeFormat.CalendarDayTime2:
                    // Used in file names, so no ':'.
                    return "yyyy-MM-dd HH-mm-ss";
                case TimeFormat.SortableDateTime:
                    // Used in file names, so no ':'.
                    return "yyyyMMdd'T'HHmmss";
                default:
                    return "yyyy-MM-dd HH:mm:ss";
            }
        }

        /// <summary>
        /// The time as text in the format, invariant culture; IsoUtcFilename and Iso8601 first convert it to UTC.
        /// </summary>
        public static string ToFormatString(this DateTime time, TimeFormat format)
        {
            if (format == TimeFormat.IsoUtcFilename || format == TimeFormat.Iso8601)
            {
                time = time.ToUniversalTime();
            }

            return time.ToString(format.ToFormatString(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The time as text in the format; same as <see cref="ToFormatString(DateTime, TimeFormat)"/>.
        /// </summary>
        public static string Format(this TimeFormat format, DateTime time)
        {
            return time.ToFormatString(format);
        }
    }
}
