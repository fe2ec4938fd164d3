using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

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

        /// <summary>
        /// The text as UTF-8, gzip compressed; Decompress gives it back.
        /// </summary>
        public static byte[] Compress(this string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionLevel.Optimal, true))
                {
                    gzip.Write(bytes, 0, bytes.Length);
                }
                return output.ToArray();
            }
        }

        /// <summary>
        /// The text of gzip compressed UTF-8 bytes made by Compress.
        /// </summary>
        public static string Decompress(this byte[] compressed)
        {
            using (var gzip = new GZipStream(new MemoryStream(compressed), CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// The format with the arguments filled in (current culture).
        /// </summary>
        public static string Format(this string format, params object[] args)
        {
            return string.Format(format, args);
        }

        /// <summary>
        /// The text without the given prefix when it starts with it, else the text unchanged.
        /// </summary>
        public static string TrimStart(this string me, string prefix)
        {
            return me != null && me.StartsWith(prefix, StringComparison.Ordinal) ? me.Substring(prefix.Length) : me;
        }
    }
}
