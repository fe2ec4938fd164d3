/*
 * Extension helpers on string that strip tag markup, split or re-join separator lists, parse
 * day-first dates and enum names, and remove a substring. The methods are independent of one
 * another except for the trim variant, which builds on the tag stripper. Most of them hand back
 * null or the unchanged input for null or blank text rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace EvraFen.Utilities
{
    public static class StringExtensions
    {
        /// <summary>
        /// http://stackoverflow.com/questions/1732348/regex-match-open-tags-except-xhtml-self-contained-tags
        /// </summary>
        public static string StripHtml(this string input)
            => input != null ? Regex.Replace(input, "<(.|" + "\n" + ")*?>", string.Empty) : null;

        /// <summary>
        /// Returns null for null input; otherwise it strips tags first and then trims, so
        /// whitespace left where a tag stood at either end is removed too.
        /// </summary>
        public static string StripHtmlAndTrim(this string input)
            => input?.StripHtml().Trim();

        /// <summary>
        /// Null gives null and blank text gives an empty list. Otherwise every part is trimmed and
        /// empty parts are kept, so "a, b,,c" gives "a", "b", "" and "c".
        /// </summary>
        public static List<string> CreateListFromCommaSeparatedString(this string input, char separator = ',')
           => input == null ? null : string.IsNullOrWhiteSpace(input) ? new List<string>() : input.Split(separator).Select(s => s.Trim()).ToList();


        /// <summary>
        /// Expects day, month and year joined by the separator and rebuilds them as year-month-day
        /// before parsing.
        /// </summary>
        public static DateTime? ToDateTime(this string input, char separator = '.')
        {
            if (string.IsNullOrWhiteSpace(input)) return null;
            var splittedDate = input.Split(separator);
            // Text with more or fewer than three parts gives null instead of a guessed date.
            if (splittedDate.Length != 3) return null;
            // TryParse uses the current culture; any text it cannot read, such as a month part of
            // 13, gives null.
            return DateTime.TryParse(splittedDate[2] + "-" + splittedDate[1] + "-" + splittedDate[0], out var result) ? result : (DateTime?)null;
        }

        /// <summary>
        /// Trims each part and joins the parts with the output separator, so "a,b , c" becomes "a,
        /// b, c". Blank input, or input without the separator, comes back unchanged and untrimmed.
        /// </summary>
        public static string ConsolidateCharacterSeparatedString(this string input, char inputSeparator = ',', string outputSeparator = ", ")
        {
            if (string.IsNullOrWhiteSpace(input)) return input;
            var splittedString = input.Split(inputSeparator);
            return splittedString.Length == 1 ? input : string.Join(outputSeparator, splittedString.Select(s => s.Trim()));
        }

        /// <summary>
        /// Matching ignores case; an unknown name makes Enum.Parse throw.
        /// </summary>
        public static TType ParseEnum<TType>(this string value)
            => (TType)Enum.Parse(typeof(TType), value, ignoreCase:true);

        /// <summary>
        /// Only the first match is cut out, so removing "ab" from "abab" gives "ab".
        /// </summary>
        public static string RemoveFirstOccurrence(this string input, string substring)
        {
            // A blank substring would match at index 0 and cut nothing, so the input is returned
            // as is.
            if (string.IsNullOrWhiteSpace(input) || string.IsNullOrWhiteSpace(substring)) return input;
            int n = input.IndexOf(substring, StringComparison.InvariantCulture);
            if (n >= 0)
            {
                return input.Remove(n, substring.Length);
            }

            return input;
        }

        /// <summary>
        /// See <see cref="FileUtility.RemoveInvalidFileNameCharacters"/>.
        /// </summary>
        public static string RemoveInvalidFileNameCharacters(this string input)
            => FileUtility.RemoveInvalidFileNameCharacters(input);
    }
}
