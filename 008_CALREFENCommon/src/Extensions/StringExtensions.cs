using System;
using System.Globalization;
using System.Linq;

namespace CALREFEN.Common.Extensions
{
    /// <summary>
    /// Extension methods for strings.
    /// </summary>
    public static class StringExtensions
    {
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
