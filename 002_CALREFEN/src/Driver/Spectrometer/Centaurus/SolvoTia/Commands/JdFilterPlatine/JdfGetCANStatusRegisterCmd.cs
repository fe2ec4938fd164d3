/*
 * Reads a 32-bit status register with sub-command 21. IsSetCmd starts false and the payload is
 * always empty, even though the property has a public setter and a set class is assigned. The
 * first four reply bytes are read in host byte order.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.JdFilterPlatine
{
    [Command("JdfGetCANStatusRegisterCmd", "JdfGetCANStatusRegisterCmd", "JdFilterPlatine", "Get or set CAN status register.")]
    public class JdfGetCANStatusRegisterCmd : DeviceCmdBase
    {
        [Property("CANStatusRegister", "CANStatusRegister", "Parameter", "Gets or sets the CAN status register.")]
        public uint CANStatusRegister { get; set; }

        public JdfGetCANStatusRegisterCmd()
        {
            CmdNr = 0xB3;
            CmdSubNr = 21;
            CmdClassGet = 24;
            CmdClassSet = 25;
            IsSetCmd = false;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // The payload stays empty whatever IsSetCmd holds, so this class never sends a
            // register value.
            _deviceComProtocol.Data = new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // ToUInt32 reads bytes 0–3; for example 01 00 00 80 gives 0x80000001 on a
            // little-endian host.
            if (dcp.Data.Length < 4)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            CANStatusRegister = BitConverter.ToUInt32(dcp.Data, 0);
            _dataReceivingFinished.Set();
        }
    }
}
