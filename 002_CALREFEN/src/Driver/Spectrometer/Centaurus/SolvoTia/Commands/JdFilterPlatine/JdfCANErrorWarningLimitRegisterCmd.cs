/*
 * Reads or writes the one-byte error warning limit register with sub-command 9. IsSetCmd decides
 * whether ErrWarnLimReg is sent as a single byte or nothing is sent. The first reply byte is
 * stored back into the same property, so after a set it holds whatever the device returned.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.JdFilterPlatine
{
    [Command("JdfCANErrorWarningLimitRegisterCmd", "JdfCANErrorWarningLimitRegisterCmd", "JdFilterPlatine", "CAN error warning limit register.")]
    public class JdfCANErrorWarningLimitRegisterCmd : DeviceCmdBase
    {
        [Property("ErrWarnLimReg", "ErrWarnLimReg", "Parameter", "Gets or sets the register.")]
        public byte ErrWarnLimReg { get; set; }

        public JdfCANErrorWarningLimitRegisterCmd()
        {
            CmdNr = 0xB3;
            CmdSubNr = 9;
            CmdClassGet = 24;
            CmdClassSet = 25;
            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // In set mode the payload is exactly one byte. Clearing IsSetCmd turns the same object
            // into a read request with no data.
            _deviceComProtocol.Data = IsSetCmd ? new byte[] { ErrWarnLimReg } : new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // A reply needs at least one byte; extra bytes are accepted but not read.
            if (dcp.Data.Length < 1)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            ErrWarnLimReg = dcp.Data[0];
            _dataReceivingFinished.Set();
        }
    }
}
