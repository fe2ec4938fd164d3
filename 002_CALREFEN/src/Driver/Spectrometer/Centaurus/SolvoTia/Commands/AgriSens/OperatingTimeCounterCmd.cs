/*
 * Reads or writes a 32-bit operating-minutes counter. The command starts in get mode, so unless
 * IsSetCmd is switched the request has an empty payload. In set mode OperatingMinutes is sent as
 * four bytes, and any reply of at least four bytes is decoded back into OperatingMinutes.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Common.Logging;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Converter;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.AgriSens
{
    /// <summary>
    /// OperatingTimeCounterCmd
    /// </summary>
    [Command("OperatingTimeCounterCmd", "OperatingTimeCounterCmd", "AgriSens", "Get or set the operating time counter.")]
    public class OperatingTimeCounterCmd : DeviceCmdBase
    {
        public OperatingTimeCounterCmd()
        {
            CmdNr = 0xb0;
            CmdSubNr = 0xa2;
            CmdClassGet = 0x18;
            CmdClassSet = 0x19;
            // Get mode is the default here, unlike the LED commands, which start in set mode.
            IsSetCmd = false;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        [Property("OperatingMinutes", "OperatingMinutes", "Parameter", "Gets or sets the operating time counter in minutes.")]
        public UInt32 OperatingMinutes { get; set; }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // Four bytes in BitConverter's platform order, e.g. 90 minutes becomes 5A 00 00 00 on
            // a little-endian host.
            _deviceComProtocol.Data = IsSetCmd ? BitConverter.GetBytes(OperatingMinutes) : new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // Short replies throw and leave OperatingMinutes unchanged.
            if (dcp.Data.Length < 4)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            OperatingMinutes = BitConverter.ToUInt32(dcp.Data, 0);
            _dataReceivingFinished.Set();
        }
    }
}
