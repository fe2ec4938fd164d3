/*
 * Reads or writes the one-byte global status register with sub-command 8. The payload is Register
 * in set mode and empty otherwise. The reply's first byte replaces Register, and then
 * _dataReceivingFinished is set so that the waiting side can go on.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.JdFilterPlatine
{
    [Command("JdfCANGlobalStatusRegisterCmd", "JdfCANGlobalStatusRegisterCmd", "JdFilterPlatine", "CAN error status register.")]
    public class JdfCANGlobalStatusRegisterCmd : DeviceCmdBase
    {
        [Property("Register", "Register", "Parameter", "Gets or sets the register.")]
        public byte Register { get; set; }

        public JdfCANGlobalStatusRegisterCmd()
        {
            CmdNr = 0xB3;
            CmdSubNr = 8;
            CmdClassGet = 24;
            CmdClassSet = 25;
            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // The constructor leaves IsSetCmd true, so IsSetCmd must be cleared before sending if
            // only a read is wanted.
            _deviceComProtocol.Data = IsSetCmd ? new byte[] { Register } : new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // An empty reply is an error; only byte 0 is read.
            if (dcp.Data.Length < 1)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            Register = dcp.Data[0];
            _dataReceivingFinished.Set();
        }
    }
}
