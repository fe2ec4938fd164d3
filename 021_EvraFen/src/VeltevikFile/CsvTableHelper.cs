/*
 * Checks a text file for an expected header string, and parses numbers written with '.' for
 * thousands and ',' for decimals, returning 0 for null.
 */
using System;
using System.Linq;
using System.IO;
using System.Globalization;


namespace EvraFen.VeltevikFile
{
    public class CsvTableHelper
    {

        /// <summary>
        /// Reads lazily and stops at the first line that contains the text anywhere, with a
        /// case-sensitive match.
        /// </summary>
        public bool ContainsTableHead(string filepath, string tablehead)
        {
            var lines = File.ReadLines(filepath);
            foreach (string line in lines)
            {
                if (line.Contains(tablehead))
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Throws a plain Exception when the header text is not found; otherwise it returns without
        /// doing anything.
        /// </summary>
        public void VerifyCsv(string filepath, string tablehead)
        {
            var containsTableHead = ContainsTableHead(filepath, tablehead);
            if (containsTableHead == false)
            {
                throw new Exception("Die CSV Datei enthält Daten die nicht verarbeitet werden können!");
            }
        }

        #region static methods

        /// <summary>
        /// Parses numbers written with '.' as thousands separator and ',' as decimal mark. For
        /// example, "1.234,5" becomes "1234.5", which is read with the invariant culture as
        /// 1234.5. Null gives 0.
        /// </summary>
        public static double ConvertToDouble(object o)
        {
            if (o == null)
            {
                return 0;
            }
            return Convert.ToDouble(o.ToString().Trim().Replace(".", "").Replace(",", "."), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses as a double first, and the conversion then rounds, so "1.234,6" gives 1235. Every
        /// '.' is dropped, so "12.5" reads as 125, and negative values make the conversion throw.
        /// </summary>
        public static UInt32 ConvertToUInt32(object o)
        {
            if (o == null) { return 0; }
            return Convert.ToUInt32(Convert.ToDouble(o.ToString().Trim().Replace(".", "").Replace(",", "."), CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Parses the same way as the unsigned version but allows negatives, so "-1.234,4" gives
        /// -1234.
        /// </summary>
        public static Int32 ConvertToInt32(object o)
        {
            if (o == null) { return 0; }
            return Convert.ToInt32(Convert.ToDouble(o.ToString().Trim().Replace(".", "").Replace(",", "."), CultureInfo.InvariantCulture));
        }

        #endregion


    }
}
