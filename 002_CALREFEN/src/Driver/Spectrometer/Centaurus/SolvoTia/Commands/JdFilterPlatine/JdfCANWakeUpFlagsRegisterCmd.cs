/*
 * Reads or writes the one-byte wake-up flags register with sub-command 11. IsSetCmd chooses
 * between sending WakeUpFlags and sending nothing. ExtractIncomingData copies the first reply byte
 * into WakeUpFlags and then sets _dataReceivingFinished.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.JdFilterPlatine
{
    [Command("JdfCANWakeUpFlagsRegisterCmd", "JdfCANWakeUpFlagsRegisterCmd", "JdFilterPlatine", "CAN wake up flags.")]
    public class JdfCANWakeUpFlagsRegisterCmd : DeviceCmdBase
    {
        [Property("WakeUpFlags", "WakeUpFlags", "Parameter", "Gets or sets the wakeup flags.")]
        public byte WakeUpFlags { get; set; }

        public JdfCANWakeUpFlagsRegisterCmd()
        {
            CmdNr = 0xB3;
            CmdSubNr = 11;
            CmdClassGet = 24;
            CmdClassSet = 25;
            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // The flags are sent as a single raw byte, unchanged.
            _deviceComProtocol.Data = IsSetCmd ? new byte[] { WakeUpFlags } : new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // At least one reply byte is required; a longer reply is accepted and truncated to
            // byte 0.
            if (dcp.Data.Length < 1)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            WakeUpFlags = dcp.Data[0];
            _dataReceivingFinished.Set();
        }
    }
}
