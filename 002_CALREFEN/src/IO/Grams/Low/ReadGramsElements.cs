/*
 * Decodes Grams binary data from an in-memory byte array through one cursor that only moves
 * forward. Each primitive reader copies bytes from the cursor position and advances it, so callers
 * must read fields in exactly the order they were written. ReadSubHeader, ReadYvalues and
 * GetSingleArray are built on these readers, and GetPosition exposes the cursor to
 * LogBlock.ReadBlock. Static helpers convert header values without using the cursor: the packed
 * date, flag combinations, unit codes or unit text, and axis spacing. GetLogBlock reads the array
 * directly from a given offset to the end and leaves the cursor alone.
 */
using static CALREFEN.IO.Grams.Low.Dims;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace CALREFEN.IO.Grams.Low
{
    using Math = System.Math;
    internal class ReadGramsElements
    {
        /// <summary>
        /// The whole file content; nothing here modifies it.
        /// </summary>
        private byte[] _readArray;
        /// <summary>
        /// Index of the next byte to read. Only the Get methods advance it, and nothing moves it
        /// backwards.
        /// </summary>
        private int _current;

        internal ReadGramsElements(byte[] array)
        {
            _readArray = array;
            _current = 0;
        }

        /// <summary>
        /// Reading past the end of the array throws IndexOutOfRangeException from the array
        /// indexer, as in the other primitive readers.
        /// </summary>
        internal byte GetU8()
        {
            var val = _readArray[_current];
            _current++;
            return val;
        }

        /// <summary>
        /// Returns the raw byte as a char in the range 0 to 255; no sign is applied.
        /// </summary>
        internal char GetI8()
        {
            var val = _readArray[_current];
            _current++;
            return (char)val;
        }

        /// <summary>
        /// BitConverter decodes in the machine's byte order, which is little-endian on the
        /// platforms .NET commonly runs on. The same holds for the 32-bit, single and double
        /// readers and for the writer's BitConverter.GetBytes.
        /// </summary>
        internal ushort GetU16()
        {
            var bytes = new byte[2];

            for (int k = 0; k < 2; k++)
            {
                bytes[k] = _readArray[_current];
                _current++;
            }
            return BitConverter.ToUInt16(bytes, 0);
        }

        internal uint GetU32()
        {
            var bytes = new byte[4];

            for (int k = 0; k < 4; k++)
            {
                bytes[k] = _readArray[_current];
                _current++;
            }

            return BitConverter.ToUInt32(bytes, 0);
        }

        internal float GetSingle()
        {
            var bytes = new byte[4];

            for (int k = 0; k < 4; k++)
            {
                bytes[k] = _readArray[_current];
                _current++;
            }

            return BitConverter.ToSingle(bytes, 0);
        }

        internal double GetDouble()
        {
            var bytes = new byte[8];

            for (int k = 0; k < 8; k++)
            {
                bytes[k] = _readArray[_current];
                _current++;
            }

            return BitConverter.ToDouble(bytes, 0);
        }

        /// <summary>
        /// Reads exactly length bytes as ASCII. Zero bytes stay in the result as '\0' characters
        /// and are not treated as a terminator, and bytes above 127 decode to '?'.
        /// </summary>
        internal string GetString(int length)
        {
            var bytes = new byte[length];
            for (int k = 0; k < length; k++)
            {
                bytes[k] = _readArray[_current];
                _current++;
            }

            var asciiE = new ASCIIEncoding();
            return asciiE.GetString(bytes);
        }

        /// <summary>
        /// Checks first that all length*4 bytes exist, so a corrupt count fails before the array is
        /// allocated. Each 32-bit float is widened to double.
        /// </summary>
        internal double[] GetSingleArray(int length)
        {
            EnsureAvailable((long)length * 4);
            var array = new double[length];
            for (int k = 0; k < length; k++)
            {
                array[k] = GetSingle();
            }
            return array;
        }

        /// <summary>
        /// Splits everything from startOffset to the end of the array into lines at each line feed,
        /// dropping one carriage return just before it, and decodes each line as UTF-8. An offset
        /// at or past the end gives an empty list. Text ending in a line feed yields a final empty
        /// entry: the bytes "A\nB\n" give "A", "B" and "".
        /// </summary>
        internal List<string> GetLogBlock(int startOffset)
        {
            var arr = _readArray;
            var lst = new List<string>();

            if ((arr?.Length??0) <= startOffset)
            {
                return lst;
            }

            int currentOffset = startOffset;
            int pos = -1;

            var encoding = Encoding.UTF8;

            void addEntry(byte[] logbytes)
            {
                var logText = encoding.GetString(logbytes);
                logText = RemoveNonPrintables(logText);
                lst.Add(logText);
            }

            do
            {
                // Array.IndexOf returns -1 when no further line feed exists. The last segment then
                // runs to the end of the array and the loop ends.
                pos = Array.IndexOf(arr, (byte)10, currentOffset);
                var length = (pos >= 0 ? pos : arr.Length) - currentOffset;

                if (length > 0 && arr[currentOffset + length - 1] == 13)
                {
                    --length;
                }

                var logbytes = new byte[length];
                Array.Copy(arr, currentOffset, logbytes, 0, length);
                addEntry(logbytes);
                currentOffset = pos + 1;
            }
            while (pos >= 0);
            return lst;
        }

        /// <summary>
        /// When fdate is zero, the only uint value that passes this check, returns an empty string
        /// and sets specTime to CalrefenDateTime.UtcNow.
        /// </summary>
        internal static string Grams2AspectDate(uint fdate, out DateTime specTime)
        {
            if (fdate <= 0)
            {
                specTime = CalrefenDateTime.UtcNow;
                return string.Empty;
            }

            // The bits are written out as a binary string of at least eight digits and reversed,
            // so index 0 holds the least significant bit. Positions beyond the string stay zero in
            // the 32-slot copy.
            uint[] temp = Convert.ToString(fdate, 2)
                                .PadLeft(8, '0')
                                .Select(c => uint.Parse(c.ToString()))
                                .ToArray();
            Array.Reverse(temp);
            var list = temp.ToList();
            var tempCount = list.Count;
            var dateTemp = new uint[32];

            for (int k = 0; k < 32; k++)
            {
                if (k < tempCount)
                {
                    dateTemp[k] = temp[k];
                }
            }

            var sec = new uint[6];
            var min = new uint[5];
            var hour = new uint[5];
            var day = new uint[4];
            var year = new uint[12];

            // Takes consecutive slices starting from the least significant bit: 6 bits named sec,
            // then 5 min, 5 hour, 4 day and 12 year. Example: 65 has bits 0 and 6 set, giving sec
            // 1 and min 1, with every other slice 0.
            sec = dateTemp.Take(6).ToArray();
            dateTemp = dateTemp.Skip(6).Take(26).ToArray();
            min = dateTemp.Take(5).ToArray();
            dateTemp = dateTemp.Skip(5).Take(21).ToArray();
            hour = dateTemp.Take(5).ToArray();
            dateTemp = dateTemp.Skip(5).Take(16).ToArray();
            day = dateTemp.Take(4).ToArray();
            dateTemp = dateTemp.Skip(4).Take(12).ToArray();
            year = dateTemp.Take(12).ToArray();

            // The text lists the slices as hour.day.year/min:sec, each padded to at least two
            // digits by GetUintValue.
            var date = GetUintValue(hour, out uint dayNumber)
                       + "."
                       + GetUintValue(day, out uint monthNumber)
                       + "."
                       + GetUintValue(year, out uint yearNumber)
                       + "/"
                       + GetUintValue(min, out uint minute)
                       + ":"
                       + GetUintValue(sec, out uint second);

            // The slice values are used by position as year, month, day, hour and minute, with
            // seconds zero. Values outside DateTime's ranges, such as year 0, make the constructor
            // throw ArgumentOutOfRangeException.
            specTime = new DateTime((int)yearNumber, (int)monthNumber, (int)dayNumber, (int)minute, (int)second, 0, DateTimeKind.Local);

            return date;
        }

        /// <summary>
        /// Every entry is checked against all three codes, and later matches overwrite earlier
        /// ones. A ref argument with no matching entry keeps the value it came in with.
        /// </summary>
        internal void UnitGrams2General(List<Dim> dimList, byte xtype, byte ytype, byte ztype,
                                ref string xunit, ref SpectrumType normalization, ref string zunit)
        {
            for (int k = 0; k < dimList.Count; k++)
            {
                if (dimList[k].GramsXzId == xtype)
                {
                    xunit = dimList[k].AspectUnit;
                }

                if (dimList[k].GramsXzId == ztype)
                {
                    zunit = dimList[k].AspectUnit;
                }

                if (dimList[k].GramsYid == ytype)
                {
                    normalization = dimList[k].Normalization;
                }
            }
        }

        /// <summary>
        /// fcatxtref must hold at least three zero-terminated fields for x, y and z; otherwise
        /// indexing txt throws ArgumentOutOfRangeException. "s" becomes "sec", "ABS" becomes "Abs"
        /// for y, and an empty field becomes "Arbitrary". Each name is then matched against a
        /// dimension's Label, Unit or AspectUnit, and the last match wins.
        /// </summary>
        internal void UnitGrams2General(List<Dim> dimList, string fcatxtref,
                                ref string xunit, ref SpectrumType normalization, ref string zunit)
        {
            // Encoding to ASCII first turns any character outside that range into '?' before the
            // split.
            List<string> txt = SplitZeroTerminatedString(new ASCIIEncoding().GetBytes(fcatxtref));
            var x = txt[0];
            string xDim;
            switch (x)
            {
                case "s" :
                    xDim = "sec";
                    break;
                case "" :
                    xDim = "Arbitrary";
                    break;
                default :
                    xDim = txt[0];
                    break;
            }
            x = txt[1];
            string yDim;
            switch (x)
            {
                case "ABS" :
                    yDim = "Abs";
                    break;
                case "" :
                    yDim = "Arbitrary";
                    break;
                default:
                    yDim = txt[1];
                    break;
            }
            x = txt[2];
            string zDim;
            switch (x)
            {
                case "s" :
                    zDim = "sec";
                    break;
                case "" :
                    zDim = "Arbitrary";
                    break;
                default:
                    zDim = txt[2];
                    break;
            }

            for (int k = 0; k < dimList.Count; k++)
            {
                if (dimList[k].Label == xDim || dimList[k].Unit == xDim || dimList[k].AspectUnit == xDim)
                {
                    xunit = dimList[k].AspectUnit;
                }

                if (dimList[k].Label == yDim || dimList[k].Unit == yDim || dimList[k].AspectUnit == yDim)
                {
                    normalization = dimList[k].AspectUnit.GetLabelType();
                }

                if (dimList[k].Label == zDim || dimList[k].Unit == zDim || dimList[k].AspectUnit == zDim)
                {
                    zunit = dimList[k].AspectUnit;
                }
            }
        }

        /// <summary>
        /// A multi-file flag picks one of the three multi-file layouts, and there Txyxys only
        /// counts together with Txvals. Without Tmulti, Txyxys marks the file illegal; otherwise
        /// Txvals alone means single-file uneven X, and neither flag means single-file evenly
        /// spaced X.
        /// </summary>
        internal static SpcType GetSpcType(GramsFlags flags)
        {
            SpcType spc;

            if ((flags & GramsFlags.Tmulti) == GramsFlags.Tmulti)           //if it is a dataset
            {
                if ((flags & GramsFlags.Txvals) == GramsFlags.Txvals)       //if there are any values on the x-axis
                {
                    if ((flags & GramsFlags.Txyxys) == GramsFlags.Txyxys)
                    {
                        spc = SpcType.MultiFileUnevenlyUniqueXarrays;
                    }
                    else
                    {
                        spc = SpcType.MultiFileUnevenlyCommonXarray;
                    }
                }
                else
                {
                    spc = SpcType.MultiFileEvenlyX;
                }
            }
            else if ((flags & GramsFlags.Txyxys) == GramsFlags.Txyxys)
            {
                spc = SpcType.IllegalFileStructureOrHeader;
            }
            else if ((flags & GramsFlags.Txvals) == GramsFlags.Txvals)
            {
                spc = SpcType.SingleFileUnevenlyX;
            }
            else
            {
                spc = SpcType.SingleFileEvenlyX;
            }

            return spc;
        }

        /// <summary>
        /// Reads the 32-byte subfile header: 24 bytes of fields in this exact order, then 8 bytes
        /// that are skipped. This matches the order of WriteGramsElements.WriteSubHeader.
        /// </summary>
        internal SubHeader ReadSubHeader()
        {
            var subFile = new SubHeader();
            subFile.Subflgs = GetU8();
            subFile.Subexp = GetI8();
            subFile.Subindx = GetU16();
            subFile.Subtime = GetSingle();
            subFile.Subnext = GetSingle();
            subFile.Subnois = GetSingle();
            subFile.Subnpts = GetU32();
            subFile.Subscan = GetU32();
            //this filed is not saved and is not important
            GetString(8);

            return subFile;
        }

        /// <summary>
        /// Only exponent 0x80 is handled, for which values are read as 32-bit floats; any other
        /// exponent throws NotImplementedException. The long multiplication keeps points*4 from
        /// overflowing, so EnsureAvailable rejects an oversized count before the int cast and
        /// allocation.
        /// </summary>
        internal double[] ReadYvalues(uint points, int exp, bool single)
        {
            double[] yval;

            if (exp == 0x80)
            {
                EnsureAvailable((long)points * 4);
                yval = new double[(int)points];
                for (int k = 0; k < points; k++)
                {
                    yval[k] = (double)GetSingle();
                }
            }
            else
            {
                throw new NotImplementedException("ReadYvalues not implemented for exponents != x80.");
            }

            return yval;
        }

        /// <summary>
        /// Returns the cursor without moving it and reports the total array length through
        /// fileLength.
        /// </summary>
        internal int GetPosition(out int fileLength)
        {
            fileLength = _readArray.Length;
            return _current;
        }

        /// <summary>
        /// An empty array is marked neither ordered nor equidistant, and one or two values count as
        /// both. Longer arrays are marked ordered without comparing their values, and Zequi comes
        /// from IsArrayEquidistant with its default tolerance.
        /// </summary>
        internal static void ArrayProperties(double[] array, ref GroupInfo group)
        {
            switch (array.Length)
            {
                case 0:
                {
                    group.Zordered = false;
                    group.Zequi = false;
                }
                break;

                case 1:
                {
                    group.Zordered = true;
                    group.Zequi = true;
                }
                break;

                case 2:
                {
                    group.Zordered = true;
                    group.Zequi = true;
                }
                break;

                default:
                {
                    group.Zordered = true;
                    group.Zequi = IsArrayEquidistant(array);
                }
                break;
            }
        }

        /// <summary>
        /// Compares every step with the first step using an absolute tolerance, and arrays of up to
        /// two values always count as equidistant. The negated comparison also fails when a
        /// difference is NaN. Example: 0, 1, 2.5 gives steps 1 and 1.5, which differ by 0.5, so the
        /// result is false.
        /// </summary>
        internal static bool IsArrayEquidistant(double[] array, double epsilon)
        {
            var check = true;
            var points = array.Length;

            if (points > 2)
            {
                var diff = array[1] - array[0];
                for (var k = 2; k < points; k++)
                {
                    if (!(Math.Abs(array[k] - array[k - 1] - diff) <= epsilon))
                    {
                        check = false;
                        break;
                    }
                }
            }

            return check;
        }

        /// <summary>
        /// The default absolute tolerance is 1e-5, in the units of the array values.
        /// </summary>
        internal static bool IsArrayEquidistant(double[] array)
        {
            return IsArrayEquidistant(array, 1e-5);
        }

        /// <summary>
        /// Spaces the values linearly from first to last, both included. Example: 400, 700 and 4
        /// points give a step of 300/3 = 100 and the values 400, 500, 600, 700. Zero points give an
        /// empty array.
        /// </summary>
        internal static double[] CreateArrayFromFirstAndLast(double first, double last, uint points)
        {
            var array = new double[points];
            var diff = last - first;
            float steps = points - 1;

            for (var k = 0; k < points; k++)
            {
                array[k] = diff / steps * k + first;
            }

            return array;
        }

        /// <summary>
        /// The array length is widened to long before the subtraction, so the comparison cannot
        /// overflow for large requests.
        /// </summary>
        private void EnsureAvailable(long byteCount)
        {
            if (byteCount > (long)_readArray.Length - _current)
            {
                throw new IndexOutOfRangeException("Requested data exceeds the end of the file.");
            }
        }

        /// <summary>
        /// Treats the array as bits with the least significant first, weighted 1, 2, 4 and so on,
        /// and returns the sum, with a leading zero when it is below 10. Example: 1, 0, 1 gives 5
        /// and "05".
        /// </summary>
        private static string GetUintValue(uint[] array, out uint value)
        {
            var str = string.Empty;
            value = 0;
            uint factor = 0;
            for (int k = 0; k < array.Length; k++)
            {
                switch (k)
                {
                    case 0: factor = 1;
                        break;
                    case 1: factor = 2;
                        break;
                    default: factor *= 2;
                        break;
                }
                value += array[k] * factor;
            }

            if (value < 10)
            {
                str = "0" + value.ToString();
            }
            else
            {
                str = value.ToString();
            }

            return str;
        }

        /// <summary>
        /// Splits at each zero byte and decodes the pieces with code page 28591. Two adjacent zero
        /// bytes give an empty entry, and bytes after the last zero are not returned. Example:
        /// "s\0ABS\0\0" gives "s", "ABS" and "".
        /// </summary>
        private static List<string> SplitZeroTerminatedString(byte[] array)
        {
            var str = new List<string>();
            var stPos = 0;
            int endPos = -1;
            var encoding = Encoding.GetEncoding(28591, EncoderFallback.ReplacementFallback,
                                                        new Windows1252DecoderFallback());

            do
            {
                endPos = Array.IndexOf(array, (byte)0, stPos);
                if (endPos == stPos)
                {
                    str.Add("");
                }
                else if (endPos > stPos)
                {
                    var arrayCont = new byte[endPos - stPos];
                    Array.Copy(array, stPos, arrayCont, 0, endPos - stPos);
                    str.Add(encoding.GetString(arrayCont));
                }

                stPos = endPos + 1;
            }
            while (endPos >= 0);

            return str;
        }

        private static string RemoveNonPrintables(string inString)
        {
            Regex regex = new Regex("");
            return regex.Replace(inString, "");
        }
    }
}
