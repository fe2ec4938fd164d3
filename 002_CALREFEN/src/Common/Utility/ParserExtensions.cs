/*
 * Provides culture-tolerant number parsing and absolute seeking for stream and binary readers.
 */
using System.Globalization;
using System.IO;

namespace CALREFEN.Common.Utility
{
    public static class ParserExtensions
    {
        private static readonly NumberFormatInfo NumberDotSeparatorInfo = new NumberFormatInfo() { NumberDecimalSeparator = ".", NumberGroupSeparator = "" };
        private static readonly NumberFormatInfo NumberCommaSeparatorInfo = new NumberFormatInfo() { NumberDecimalSeparator = ",", NumberGroupSeparator = "" };

        /// <summary>
        /// Tries a comma decimal separator first, then a dot, then the current culture, so '1,5'
        /// and '1.5' both give 1.5. The first two attempts reject group separators.
        /// </summary>
        public static double ToDouble(this string input, double defaultValue)
        {
            if (double.TryParse(input, NumberStyles.Float, NumberCommaSeparatorInfo, out double result)) return result;
            if (double.TryParse(input, NumberStyles.Float, NumberDotSeparatorInfo, out result)) return result;
            if (double.TryParse(input, out result)) return result;
            return defaultValue;
        }

        /// <summary>
        /// Discarding the buffer is needed because the reader may still hold text read before the
        /// seek.
        /// </summary>
        public static void SetActualPosition(this StreamReader sr, long position)
        {
            sr.BaseStream.Seek(position, SeekOrigin.Begin);
            sr.DiscardBufferedData();
        }

        /// <summary>
        /// Only seeks the underlying stream; the position is an absolute byte offset.
        /// </summary>
        public static void SetActualPosition(this BinaryReader br, long position)
        {
            br.BaseStream.Seek(position, SeekOrigin.Begin);
        }
    }
}
