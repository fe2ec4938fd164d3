/*
 * Reads or writes the one-byte acceptance filter mode with sub-command 12. In set mode
 * AccFilterMode is sent as the whole payload. Either way, the first reply byte becomes the new
 * AccFilterMode and completion is then signalled.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.JdFilterPlatine
{
    [Command("JdfCANAcceptanceFilterModeCmd", "JdfCANAcceptanceFilterModeCmd", "JdFilterPlatine", "CAN acceptance filter mode")]
    public class JdfCANAcceptanceFilterModeCmd : DeviceCmdBase
    {
        [Property("AccFilterMode", "AccFilterMode", "Parameter", "Gets or sets the filter mode.")]
        public byte AccFilterMode { get; set; }

        public JdfCANAcceptanceFilterModeCmd()
        {
            CmdNr = 0xB3;
            CmdSubNr = 12;
            CmdClassGet = 24;
            CmdClassSet = 25;
            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // The single byte is sent as stored; no range check limits which mode values go out.
            _deviceComProtocol.Data = IsSetCmd ? new byte[] { AccFilterMode } : new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // A reply without data throws before the property is touched, so AccFilterMode keeps
            // its earlier value.
            if (dcp.Data.Length < 1)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            AccFilterMode = dcp.Data[0];
            _dataReceivingFinished.Set();
        }
    }
}
