/*
 * Reads or writes a 16-bit century base for the clock with sub-command 15. In set mode CenturyBase
 * is serialised as two host-order bytes. The first two reply bytes are decoded back into the same
 * property.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using System;
using System.Text;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.JdFilterPlatine
{
    [Command("JdfRTCCenturyBaseCmd", "JdfRTCCenturyBaseCmd", "JdFilterPlatine", "Get or set RTC century base.")]
    public class JdfRTCCenturyBaseCmd : DeviceCmdBase
    {
        [Property("CenturyBase", "CenturyBase", "Parameter", "Gets or sets the RTC century base.")]
        public ushort CenturyBase { get; set; }

        public JdfRTCCenturyBaseCmd()
        {
            CmdNr = 0xB3;
            CmdSubNr = 15;
            CmdClassGet = 24;
            CmdClassSet = 25;
            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // On a little-endian host 0x1234 is sent as 34 12; a get sends an empty array.
            _deviceComProtocol.Data = IsSetCmd ? BitConverter.GetBytes(CenturyBase) : new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // Two bytes are the minimum for ToUInt16; further bytes are ignored.
            if (dcp.Data.Length < 2)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            CenturyBase = BitConverter.ToUInt16(dcp.Data, 0);
            _dataReceivingFinished.Set();
        }
    }
}
