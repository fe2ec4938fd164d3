/*
 * Reads or writes a 32-bit power-down delay, described by its property as milliseconds, with
 * sub-command 16. Set mode, the default, sends PowerDownDelay. The first four reply bytes are
 * written back into the property before completion is signalled.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using System;
using System.Text;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.JdFilterPlatine
{
    [Command("JdfPowerDownDelayTimeCmd", "JdfPowerDownDelayTimeCmd", "JdFilterPlatine", "Get or set power down delay.")]
    public class JdfPowerDownDelayTimeCmd : DeviceCmdBase
    {
        [Property("PowerDownDelay", "PowerDownDelay", "Parameter", "Gets or sets the power down delay in ms.")]
        public uint PowerDownDelay { get; set; }

        public JdfPowerDownDelayTimeCmd()
        {
            CmdNr = 0xB3;
            CmdSubNr = 16;
            CmdClassGet = 24;
            CmdClassSet = 25;
            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // In host order a delay of 1000 ms (0x3E8) is sent as E8 03 00 00 on a little-endian
            // host.
            _deviceComProtocol.Data = IsSetCmd ? BitConverter.GetBytes(PowerDownDelay) : new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // A reply shorter than four bytes is rejected; a longer one is cut to its first four
            // bytes.
            if (dcp.Data.Length < 4)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            PowerDownDelay = BitConverter.ToUInt32(dcp.Data, 0);
            _dataReceivingFinished.Set();
        }
    }
}
