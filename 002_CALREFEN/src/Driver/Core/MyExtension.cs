/*
 * Static helpers for parsing and reshaping driver data: string arrays are parsed element by
 * element into uint, hex uint, bool or double arrays, float arrays are widened to doubles, serials
 * lose leading zeros, and a jagged matrix is turned by 180 degrees in place. The public string and
 * char fields are prefixes and separators of notes and configuration lines;
 * TemperatureCompensationInfo splits text on NOTES_LINE_SEPERATOR and
 * NOTES_LINE_ELEMENTS_SEPERATOR and finds its line by TEMPERATURE. Each parse helper returns a new
 * array of the input's length, and the first element that fails to parse throws and stops the
 * whole conversion.
 */
using System;
using System.Globalization;
using System.Linq;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver.Constants;
using MathNet.Numerics.LinearAlgebra.Double;
using CALREFEN.Common.Data;

namespace CALREFEN.Driver.Core
{
    public static class MyExtension
    {
        public static string NOTES_LINE_SEPERATOR = "\r\n";
        public static string STRAYLIGHTDIFFUSE = "StraylightDiffuse_";
        public static char[] NOTES_LINE_ELEMENTS_SEPERATOR = new char[] { ';' };
        public static char[] SERIAL_SEPERATOR = new char[] { '_' };
        public static string REVISIONPIXEL = "Revision_";
        public static string GRAD_3S = "Grad_3S";
        public static string TEMPERATURE = "Det-temp_";
        public static string INTEGRATIONTIMES = "IntegrationTimes=";
        public static string FLASHNUMBERS = "FlashNumbers=";
        public static string AVERAGES = "Averages=";
        public static string TIMESTAMPS = "Timestamps=";
        public static string TIMESTAMPSIso8601 = "TimestampsIso8601=";
        public static string SOURCETYPE = "SourceType=";
        public static string UTC = "UTC=";
        public static string TEMPERATUREINGRAD = "TemperatureInGrad=";
        public static string UNSAFE = "Unsafe=";
        public static string INVALID = "Invalid=";
        public static string REF_HEADER = "Header=";
        public static string CHECKWAVELENGTH = "CheckWavelength=";
        public static string UNSAFE_FLAGS = "UnsafeFlags=";
        public static string INVALID_FLAGS = "InvalidFlags=";

        /// <summary>
        /// Trims white space, then strips leading zeros but keeps one zero when nothing else would
        /// be left: " 0012 " gives "12", "000" gives "0", "0" stays "0", and an empty string stays
        /// empty.
        /// </summary>
        public static string TrimLeadingZeros(this string src)
        {
            //This function could be far performance optimized.
            string s = src.Trim();
            //a single "0" is kept, since removing it causes failures in determining ItemCodes.
            if (s.Length > 1)
            {
                s = s.TrimStart('0');
                if (s.Length == 0)
                {
                    s = "0";
                }
            }
            return s;
        }

        public static double[] ToDouble(this float[] src)
        {
            double[] dst = new double[src.Length];
            for (int i = 0; i < src.Length; i++)
            {
                dst[i] = src[i];
            }
            return dst;
        }

        public static uint[] ToUInt(this string[] src)
        {
            uint[] dst = new uint[src.Length];
            for (int i = 0; i < src.Length; i++)
            {
                // uint.Parse here uses the current culture, unlike the invariant-culture double
                // overload below; negative or too large values throw.
                dst[i] = uint.Parse(src[i]);
            }
            return dst;
        }

        public static uint[] HexToUInt(this string[] src)
        {
            uint[] dst = new uint[src.Length];
            for (int i = 0; i < src.Length; i++)
            {
                // AllowHexSpecifier takes bare hex digits such as "1F" (31) and rejects a "0x"
                // prefix.
                dst[i] = uint.Parse(src[i], NumberStyles.AllowHexSpecifier);
            }
            return dst;
        }

        public static bool[] ToBool(this string[] src)
        {
            bool[] dst = new bool[src.Length];
            for (int i = 0; i < src.Length; i++)
            {
                dst[i] = bool.Parse(src[i]);
            }
            return dst;
        }

        public static double[] ToDouble(this string[] src)
        {
            double[] dst = new double[src.Length];
            for (int i = 0; i < src.Length; i++)
            {
                // Invariant culture makes "1.5" parse to 1.5 on any system locale.
                dst[i] = double.Parse(src[i], CultureInfo.InvariantCulture);
            }
            return dst;
        }

        /// <summary>
        /// Reverses the values inside every row, then the row order, so [[1,2],[3,4],[5,6]] becomes
        /// [[6,5],[4,3],[2,1]]; with an odd row count the middle row is only reversed internally.
        /// </summary>
        public static void Turn180(this double[][] matrix)
        {
            //reverse items
            foreach (var arr in matrix)
            {
                Array.Reverse(arr);
            }

            //reverse takts
            int total = matrix.GetLength(0);
            int lastRowIndex = total - 1;
            // lastRowIndex and total - 1 - i always hold the same index, so each pass swaps row i
            // with its mirror row and the loop stops at the middle.
            for (int i = 0; i < total / 2; i++)
            {
                double[] temp = matrix[i];
                matrix[i] = matrix[lastRowIndex];
                matrix[total - 1 - i] = temp;
                lastRowIndex--;
            }
        }
    }
}
