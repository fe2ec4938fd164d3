/*
 * Formats a byte array as uppercase two-digit hex pairs joined by single spaces, e.g. {0x0A, 0xFF}
 * gives "0A FF".
 */
using System;
using System.Linq;

namespace RalsaRo.CAN.Core
{
    internal static class ByteArrayExtensions
    {
        internal static string ToHexString(this Byte[] data)
        {
            return string.Join(" ", data.Select(x => string.Format("{0:X2}", x)));
        }
    }
}
