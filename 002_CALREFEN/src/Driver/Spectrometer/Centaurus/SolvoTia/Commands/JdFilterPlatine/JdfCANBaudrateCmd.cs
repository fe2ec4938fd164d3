/*
 * Reads or writes a 32-bit baud rate. The constructor selects sub-command 6 and starts in set
 * mode. InsertOutgoingDataIntoProtocol fills the payload from Baudrate, and ExtractIncomingData
 * writes the reply back into Baudrate and then signals that reception is done.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using System;
using System.Text;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.JdFilterPlatine
{
    [Command("JdfCANBaudrateCmd", "JdfCANBaudrateCmd", "JdFilterPlatine", "CAN baudrate")]
    public class JdfCANBaudrateCmd : DeviceCmdBase
    {
        [Property("Baudrate", "Baudrate", "Parameter", "Gets or sets the baudrate.")]
        public uint Baudrate { get; set; }

        public JdfCANBaudrateCmd()
        {
            CmdNr = 0xB3;
            CmdSubNr = 6;
            CmdClassGet = 24;
            CmdClassSet = 25;
            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // BitConverter uses host byte order, so on a little-endian host 500000 (0x7A120) is
            // sent as 20 A1 07 00. A get sends an empty payload.
            _deviceComProtocol.Data = IsSetCmd ? BitConverter.GetBytes(Baudrate) : new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // ToUInt32 needs four bytes, so a shorter reply is rejected here; any bytes after the
            // fourth are ignored.
            if (dcp.Data.Length < 4)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            Baudrate = BitConverter.ToUInt32(dcp.Data, 0);
            _dataReceivingFinished.Set();
        }
    }
}
