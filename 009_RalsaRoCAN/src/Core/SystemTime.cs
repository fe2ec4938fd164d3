/*
 * Reads and sets the Windows system clock through kernel32, converting between DateTime and the
 * native SYSTEMTIME layout of eight ushort fields. GetSystemTime returns the clock as Windows
 * reports it, in UTC, but the resulting DateTime has Kind Unspecified. SetSystemTime converts its
 * argument to UTC first, and throws an ExternalException carrying the Win32 error code when the
 * native call returns zero.
 */
using System;
using System.Runtime.InteropServices;

namespace RalsaRo.CAN.Core
{
    internal static class SystemTime
    {
        [DllImport("kernel32.dll", EntryPoint = "GetSystemTime", SetLastError = true)]
        static extern void GetSystemTimeInternal(ref SYSTEMTIME lpSystemTime);

        [DllImport("kernel32.dll", EntryPoint = "SetSystemTime", SetLastError = true)]
        static extern UInt32 SetSystemTimeInternal(ref SYSTEMTIME lpSystemTime);

        public static DateTime GetSystemTime()
        {
            var st = new SYSTEMTIME();
            GetSystemTimeInternal(ref st);

            return st.ToDateTime();
        }

        public static void SetSystemTime(DateTime time)
        {
            // ToUniversalTime treats an Unspecified value as local time, so such a value is
            // shifted by the local offset before it is set.
            var st = new SYSTEMTIME(time.ToUniversalTime());
            // A failed set, for example one made without the needed privilege, throws.
            if (SetSystemTimeInternal(ref st) == 0)
            {
                var lastError = Marshal.GetLastWin32Error();
                throw new ExternalException(string.Format("Error {0:X8} occured when calling 'SetSystemTime'!", lastError), lastError);
            }
        }

        /// <summary>
        /// The fields must stay in this order, because the struct is passed by reference to native
        /// code that expects exactly this sequence.
        /// </summary>
        struct SYSTEMTIME
        {
            public ushort wYear;
            public ushort wMonth;
            public ushort wDayOfWeek;
            public ushort wDay;
            public ushort wHour;
            public ushort wMinute;
            public ushort wSecond;
            public ushort wMilliseconds;

            public SYSTEMTIME(DateTime value)
            {
                wYear = Convert.ToUInt16(value.Year);
                wMonth = Convert.ToUInt16(value.Month);
                // DayOfWeek converts as Sunday = 0 through Saturday = 6.
                wDayOfWeek = Convert.ToUInt16(value.DayOfWeek);
                wDay = Convert.ToUInt16(value.Day);
                wHour = Convert.ToUInt16(value.Hour);
                wMinute = Convert.ToUInt16(value.Minute);
                wSecond = Convert.ToUInt16(value.Second);
                wMilliseconds = Convert.ToUInt16(value.Millisecond);
            }

            /// <summary>
            /// wDayOfWeek is ignored here; the date is rebuilt from the other seven fields.
            /// </summary>
            public DateTime ToDateTime()
            {
                return new DateTime(wYear, wMonth, wDay, wHour, wMinute, wSecond, wMilliseconds);
            }
        }
    }
}
