/*
 * Asks, with sub-command 35 and an empty payload, whether the error log is full. The reply must be
 * exactly one byte, and it is turned into the boolean IsFull.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.JdFilterPlatine
{
    [Command("JdfGetIsErrorLogFullCmd", "JdfGetIsErrorLogFullCmd", "JdFilterPlatine", "Get info wether error log is full.")]
    public class JdfGetIsErrorLogFullCmd : DeviceCmdBase
    {
        [Property("IsFull", "IsFull", "Parameter", "Get or Set wether Error log is full.", IsReadonly = true)]
        public bool IsFull { get; private set; }

        public JdfGetIsErrorLogFullCmd()
        {
            CmdNr = 0xB3;
            CmdSubNr = 35;
            CmdClassGet = 24;
            CmdClassSet = 25;
            IsSetCmd = false;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            _deviceComProtocol.Data = new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // Exactly one byte is allowed; both an empty and a longer reply throw.
            if (dcp.Data.Length != 1)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            // Only the value 1 means full. A reply of 0 or of any other value, such as 2, leaves
            // IsFull false.
            IsFull = dcp.Data[0] == 1;
            _dataReceivingFinished.Set();
        }
    }
}
