/*
 * Reads or writes the one-byte sleep clear register with sub-command 10. The constructor starts in
 * set mode. The payload is SleepClrReg or empty, chosen by IsSetCmd, and the first reply byte is
 * stored back into SleepClrReg before completion is signalled.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.JdFilterPlatine
{
    [Command("JdfCANSleepClearRegisterCmd", "JdfCANSleepClearRegisterCmd", "JdFilterPlatine", "CAN sleep clear register.")]
    public class JdfCANSleepClearRegisterCmd : DeviceCmdBase
    {
        [Property("SleepClrReg", "SleepClrReg", "Parameter", "Gets or sets the register.")]
        public byte SleepClrReg { get; set; }

        public JdfCANSleepClearRegisterCmd()
        {
            CmdNr = 0xB3;
            CmdSubNr = 10;
            CmdClassGet = 24;
            CmdClassSet = 25;
            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // Because set mode is the default, IsSetCmd must be cleared before sending to read the
            // register without changing it.
            _deviceComProtocol.Data = IsSetCmd ? new byte[] { SleepClrReg } : new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // An empty reply throws; otherwise only the first byte counts.
            if (dcp.Data.Length < 1)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            SleepClrReg = dcp.Data[0];
            _dataReceivingFinished.Set();
        }
    }
}
