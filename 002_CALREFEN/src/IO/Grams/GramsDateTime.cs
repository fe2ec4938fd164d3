/*
 * Packs a DateTime, converted to local time, into a 32-bit date word held as four bytes. Each
 * component is turned into bits, least significant first. The low bits are then laid out as minute
 * (6 bits), hour (5), day (5), month (4) and year (12). Read with AsUInt32, this gives minute |
 * hour<<6 | day<<11 | month<<16 | year<<20, and bits above those widths are dropped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.IO.Grams
{
    public class GramsDateTime
    {
        public byte[] Bytes { get; }

        public GramsDateTime(DateTime otime)
        {
            // ToLocalTime leaves a Local value unchanged and treats an Unspecified one as UTC.
            var localTime = otime.ToLocalTime();
            var minute = GetBitArrayOfTimeComponent(BitConverter.GetBytes(localTime.Minute), 8);
            var hour = GetBitArrayOfTimeComponent(BitConverter.GetBytes(localTime.Hour), 8);
            var day = GetBitArrayOfTimeComponent(BitConverter.GetBytes(localTime.Day), 8);
            var month = GetBitArrayOfTimeComponent(BitConverter.GetBytes(localTime.Month), 8);
            var year = GetBitArrayOfTimeComponent(BitConverter.GetBytes(localTime.Year), 16);
            var arrayBits = new BitArray(4 * 8);
            var q = 0;
            for (var i = 0; i < 6; i++)
            {
                arrayBits[q] = minute[i];
                q++;
            }
            for (var i = 0; i < 5; i++)
            {
                arrayBits[q] = hour[i];
                q++;
            }
            for (var i = 0; i < 5; i++)
            {
                arrayBits[q] = day[i];
                q++;
            }
            for (var i = 0; i < 4; i++)
            {
                arrayBits[q] = month[i];
                q++;
            }
            for (var i = 0; i < 12; i++)
            {
                arrayBits[q] = year[i];
                q++;
            }
            Bytes = new byte[4];
            // BitArray.CopyTo puts bit index 0 into the lowest bit of the first byte, so the
            // minute lands in the lowest bits.
            arrayBits.CopyTo(Bytes, 0);
        }

        /// <summary>
        /// Returns the low length bits of an int, least significant first. On a little-endian
        /// machine BitConverter puts the low byte first. For 16 bits, the two low bytes are swapped
        /// so the high byte leads, the bits are read most significant first and the result is
        /// reversed. For example, 5 with length 8 gives true, false, true, then five false.
        /// </summary>
        private static bool[] GetBitArrayOfTimeComponent(byte[] array, int length)
        {
            bool[] resultArray;

            if (length > 8)
            {
                var help = array[0];
                array[0] = array[1];
                array[1] = help;
            }
            var boolArray = array.SelectMany(GetBits).ToArray();
            resultArray = new bool[length];
            Array.Copy(boolArray, resultArray, length);
            Array.Reverse(resultArray);
            return resultArray;
        }

        /// <summary>
        /// Yields a byte's bits from most to least significant; doubling b shifts the next bit into
        /// the 0x80 position.
        /// </summary>
        private static IEnumerable<bool> GetBits(byte b)
        {
            for (var i = 0; i < 8; i++)
            {
                yield return (b & 0x80) != 0;
                b *= 2;
            }
        }

        public uint AsUInt32()
        {
            // Reads the four bytes in machine byte order.
            return BitConverter.ToUInt32(Bytes, 0);
        }
    }
}
