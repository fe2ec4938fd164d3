/*
 * Reads or writes the one-byte mode register with sub-command 7. The outgoing payload holds
 * Register only while IsSetCmd is true. The reply's first byte is copied into Register before the
 * receive event is set.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.JdFilterPlatine
{
    [Command("JdfCANModeRegisterCmd", "JdfCANModeRegisterCmd", "JdFilterPlatine", "CAN mode register.")]
    public class JdfCANModeRegisterCmd : DeviceCmdBase
    {
        [Property("Register", "Register", "Parameter", "Gets or sets the register.")]
        public byte Register { get; set; }

        public JdfCANModeRegisterCmd()
        {
            CmdNr = 0xB3;
            CmdSubNr = 7;
            CmdClassGet = 24;
            CmdClassSet = 25;
            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // Set mode sends exactly one byte. Get mode sends an empty array rather than null.
            _deviceComProtocol.Data = IsSetCmd ? new byte[] { Register } : new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // The reply must carry at least one byte; anything after byte 0 is ignored.
            if (dcp.Data.Length < 1)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            Register = dcp.Data[0];
            _dataReceivingFinished.Set();
        }
    }
}
