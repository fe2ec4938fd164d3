/*
 * Turns header time text into DateTime values by trying the three exact invariant-culture patterns
 * AspectParser can export, falling back to a supplied default.
 */
using System;
using System.Globalization;

namespace CALREFEN.Common.Utility
{   
    public static class AspectParserExtensions
    {
        /// <summary>
        /// Converts element by element with the same flag and default for each entry; an empty
        /// array gives an empty result.
        /// </summary>
        public static DateTime[] FromAspectFormatToDateTime(this string[] src, bool utcTimeUsed, DateTime defaultTime)
        {
            var result = new DateTime[src.Length];
            for(int i = 0; i < src.Length; i++)
            {
                result[i] = FromAspectFormatToDateTime(src[i], utcTimeUsed, defaultTime);
            }
            return result;
        }

        public static DateTime FromAspectFormatToDateTime(this string src, bool utcTimeUsed, DateTime defaultTime)
        {
            // see also: https://docs.microsoft.com/en-us/dotnet/standard/base-types/custom-date-and-time-format-strings

            DateTimeStyles style = utcTimeUsed ? DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal : DateTimeStyles.AssumeLocal;
            // Patterns are tried from most to least specific; with utcTimeUsed the result is
            // adjusted to UTC, otherwise a time without an offset is taken as local.
            if (DateTime.TryParseExact(src, "yyyy-MM-dd'T'HH:mm:ss.fffK", CultureInfo.InvariantCulture, style, out DateTime dtRes)) return dtRes;
            if(DateTime.TryParseExact(src, "dd.MM.yyyy'/'HH:mm:ss.fff", CultureInfo.InvariantCulture, style, out dtRes)) return dtRes;
            if(DateTime.TryParseExact(src, "dd.MM.yyyy'/'HH:mm:ss", CultureInfo.InvariantCulture, style, out dtRes)) return dtRes;

            // Text that fits no pattern, including empty text, returns the default converted to
            // local or universal time.
            if (!utcTimeUsed) return defaultTime.ToLocalTime();
            else return defaultTime.ToUniversalTime();
        }
    }
}
