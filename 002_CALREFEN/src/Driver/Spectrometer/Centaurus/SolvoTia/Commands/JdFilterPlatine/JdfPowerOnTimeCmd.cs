/*
 * Reads or writes a 32-bit power-on time value with sub-command 31. The object starts in set mode
 * and sends PowerOnTime as four host-order bytes. Get mode sends nothing. The reply's first four
 * bytes are parsed back into PowerOnTime.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using System;
using System.Text;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.JdFilterPlatine
{
    [Command("JdfPowerOnTimeCmd", "JdfPowerOnTimeCmd", "JdFilterPlatine", "Get or set power on time.")]
    public class JdfPowerOnTimeCmd : DeviceCmdBase
    {
        [Property("PowerOnTime", "PowerOnTime", "Parameter", "Gets or sets the power on time.")]
        public uint PowerOnTime { get; set; }

        public JdfPowerOnTimeCmd()
        {
            CmdNr = 0xB3;
            CmdSubNr = 31;
            CmdClassGet = 24;
            CmdClassSet = 25;
            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // For example, 7200 (0x1C20) goes out as 20 1C 00 00 on a little-endian host; no unit
            // conversion is applied.
            _deviceComProtocol.Data = IsSetCmd ? BitConverter.GetBytes(PowerOnTime) : new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // ToUInt32 needs four bytes, so a shorter reply throws here.
            if (dcp.Data.Length < 4)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            PowerOnTime = BitConverter.ToUInt32(dcp.Data, 0);
            _dataReceivingFinished.Set();
        }
    }
}
