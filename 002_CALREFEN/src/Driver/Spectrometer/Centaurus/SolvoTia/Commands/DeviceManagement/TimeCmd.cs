using System;
using System.IO.Ports;
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement
{
    /// <summary>
    /// Command sends Management Command (Command number 2, SubNr 3, IsSetCmd: CommandClass 0x19/ IsGetCmd: CommandClass 0x18) to set or get the time of the RTC clock.
    /// </summary>
    [Command("TimeCmd", "Time", "Device Management", "Set or get the time of the RTC clock")]
    public class TimeCmd : DeviceCmdBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public TimeCmd()
        {
            // Get uses class 0x18 and set uses 0x19; the command starts as a set.
            CmdNr = 0x02;
            CmdSubNr = 0x03;
            CmdClassGet = 0x18;
            CmdClassSet = 0x19;
            IsSetCmd = true;
            Hour = 0;
            Minute = 0;
            Second = 0;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // A set sends hour, minute and second as three bytes; a get sends nothing.
            _deviceComProtocol.Data = IsSetCmd ? new[] { Hour, Minute, Second } : new byte[0];
        }

        /// <summary>
        /// The hour of the RTC clock
        /// </summary>
        [Property("Hour", "Hour", "Parameter", "Set or get the hour of the RTC clock", SortOrder = 101)]
        public byte Hour { get; set; }

        /// <summary>
        /// The minute of the RTC clock
        /// </summary>
        [Property("Minute", "Minute", "Parameter", "Set or get the minute of the RTC clock", SortOrder = 102)]
        public byte Minute { get; set; }

        /// <summary>
        /// The second of the RTC clock
        /// </summary>
        [Property("Second", "Second", "Parameter", "Set or get the second of the RTC clock", SortOrder = 103)]
        public byte Second { get; set; }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // Both get and set replies must echo all three time fields, so a shorter reply raises
            // an error instead of leaving the fields half updated.
            if (dcp.Data.Length < 3)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            Hour = dcp.Data[0];
            Minute = dcp.Data[1];
            Second = dcp.Data[2];

            // Inform the waiting thread
            _dataReceivingFinished.Set();
        }
    }
}
