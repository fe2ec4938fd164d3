using System;
using System.Globalization;
using System.Linq;

namespace CALREFEN.Common.Extensions
{
    /// <summary>
    /// Extension methods that cut and convert strings.
    /// </summary>
    public static class StringConversionExtensions
    {
        /// <summary>
        /// Returns the part of the string that starts at startIndex and leaves out the last
        /// charactersFromEnd characters; ("\"m\"").SubstringRelative(1, 1) gives "m".
        /// </summary>
        public static string SubstringRelative(this string me, int startIndex, int charactersFromEnd)
        {
            return me.Substring(startIndex, me.Length - startIndex - charactersFromEnd);
        }

        /// <summary>
        /// Parses the string as an integer in invariant culture; throws FormatException if it is none.
        /// </summary>
        public static int ToInteger(this string me)
        {
            return int.Parse(me.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns whenNotEmpty if the text holds characters, else whenEmpty.
        /// </summary>
        public static string ConditionalIfIsNullOrEmpty(this string text, string whenNotEmpty, string whenEmpty)
        {
            return string.IsNullOrEmpty(text) ? whenEmpty : whenNotEmpty;
        }

        /// <summary>
        /// Reads a list of numbers (invariant culture) separated by white space, semicolons or commas.
        /// </summary>
        public static double[] ToDoubleArray(this string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return new double[0];
            }
            return text.Split(new[] { ' ', '\t', '\r', '\n', ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(value => double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
        }
    }
}
