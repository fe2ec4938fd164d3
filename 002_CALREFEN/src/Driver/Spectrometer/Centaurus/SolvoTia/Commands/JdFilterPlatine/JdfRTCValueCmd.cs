/*
 * Reads or writes a date and time as a 7-byte block with sub-command 27.
 * InsertOutgoingDataIntoProtocol and ExtractIncomingData share one layout: year low byte, year
 * high byte, month, day, hour, minute, second. The year is split and joined with shifts, so its
 * byte order does not depend on the host. No field is range-checked in either direction.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.JdFilterPlatine
{
    [Command("JdfRTCValueCmd", "JdfRTCValueCmd", "JdFilterPlatine", "Get or set RTC value.")]
    public class JdfRTCValueCmd : DeviceCmdBase
    {
        #region RTC Date

        [Property("Day", "Day", "RTC Date", "Get or set the RTC datetime parameter.")]
        public byte Day { get; set; }

        [Property("Month", "Month", "RTC Date", "Get or set the RTC datetime parameter.")]
        public byte Month { get; set; }

        [Property("Year", "Year", "RTC Date", "Get or set the RTC datetime parameter.")]
        public ushort Year { get; set; }

        #endregion RTC Date

        #region RTC Time

        [Property("Hour", "Hour", "RTC Time", "Get or set the RTC datetime parameter.")]
        public byte Hour { get; set; }
        [Property("Minute", "Minute", "RTC Time", "Get or set the RTC datetime parameter.")]
        public byte Minute { get; set; }
        [Property("Second", "Second", "RTC Time", "Get or set the RTC datetime parameter.")]
        public byte Second { get; set; }



        #endregion RTC Time

        public JdfRTCValueCmd()
        {
            CmdNr = 0xB3;
            CmdSubNr = 27;
            CmdClassGet = 24;
            CmdClassSet = 25;
            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // The year goes out low byte first, for example 300 (0x012C) as 2C 01. The casts keep
            // only the low 8 bits.
            _deviceComProtocol.Data = IsSetCmd ? new byte[] { (byte)Year, (byte)(Year >> 8), (byte)Month, (byte)Day, (byte)Hour, (byte)Minute, (byte)Second } : new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // At least seven bytes are needed for all fields; extra bytes are ignored.
            if (dcp.Data.Length < 7)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            // The year is rebuilt as high byte × 256 + low byte, so 2C 01 gives 0x012C = 300.
            Year = (ushort)((dcp.Data[1] << 8) + dcp.Data[0]);
            Month = dcp.Data[2];
            Day = dcp.Data[3];
            Hour = dcp.Data[4];
            Minute = dcp.Data[5];
            Second = dcp.Data[6];
            _dataReceivingFinished.Set();
        }
    }
}
