/*
 * Sets or reads the date of a real-time clock as four bytes: day, month and a two-byte year with
 * the high byte first. The year is packed and unpacked by shifting rather than with BitConverter,
 * so its byte order does not depend on the machine.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using System;
using CALREFEN.Common;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement
{
    [Command("DateCmd", "Date", "Device Management", "Set or get the date of the RTC clock")]
    public class DateCmd : DeviceCmdBase
    {
        /// <summary>
        /// Set or get the day of the RTC clock
        /// </summary>
        [Property("Day", "Day", "Parameter", "Set or get the day of the RTC clock", SortOrder = 101)]
        public byte Day { get; set; }

        /// <summary>
        /// Set or get the month of the RTC clock
        /// </summary>
        [Property("Month", "Month", "Parameter", "Set or get the month of the RTC clock", SortOrder = 102)]
        public byte Month { get; set; }

        /// <summary>
        /// Set or get the year of the RTC clock
        /// </summary>
        [Property("Year", "Year", "Parameter", "Set or get the year of the RTC clock", SortOrder = 103)]
        public ushort Year { get; set; }

        public DateCmd()
        {
            CmdNr = 0x02;
            CmdSubNr = 0x02;
            CmdClassGet = 0x18;
            CmdClassSet = 0x19;

            IsSetCmd = true;

            // All three fields are zero unless the caller sets them. Nothing checks that the
            // values form a valid date.
            Day = 0;
            Month = 0;
            Year = 0;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // Year 1000 (0x03E8) goes out as 03 E8 after the day and month bytes. A read request
            // is empty.
            _deviceComProtocol.Data = IsSetCmd ? new[]
            {
                Day,
                Month,
                (byte)(Year >> 8),
                (byte)Year,
            } : new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // Fewer than four bytes throws before any field is changed.
            if (dcp.Data.Length < 4)
                throw new ArgumentException("To few bytes in data block".Localize());

            Day = dcp.Data[0];
            Month = dcp.Data[1];
            // Rebuilds the year in the same high-then-low order, so 03 E8 gives 1000 again.
            Year = (ushort)((dcp.Data[2] << 8) + dcp.Data[3]);

            _dataReceivingFinished.Set();
        }
    }
}
