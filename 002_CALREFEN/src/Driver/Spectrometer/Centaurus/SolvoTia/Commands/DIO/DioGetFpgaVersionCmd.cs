/*
 * Reads the FPGA firmware version as a get-only request with an empty payload. ExtractIncomingData
 * decodes the reply into MajorVersion and MinorVersion and then signals that receiving is done.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using System;
using CALREFEN.Common;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DIO
{
    [Command("DioGetFpgaVersionCmd", "get FPGA version", "DIO", "Get and return current FPGA version.")]
    public class DioGetFpgaVersionCmd : DeviceCmdBase
    {
        public DioGetFpgaVersionCmd()
        {
            CmdNr = 0xb0;
            CmdSubNr = 0x28;
            CmdClassGet = 0x18;

            IsSetCmd = false;
            SetCmdBehaviourPossible = false;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;

            // The empty payload is set once here, because InsertOutgoingDataIntoProtocol leaves
            // Data untouched.
            _deviceComProtocol.Data = new byte[0];
        }

        /// <summary>
        /// returns the major version of the fpga firmware
        /// </summary>
        [Property("MajorVersion", "MajorVersion", "Version", "returns the major version of the fpga firmware")]
        public ushort MajorVersion { get; private set; }

        /// <summary>
        /// returns the minor version of the fpga firmware
        /// </summary>
        [Property("MinorVersion", "MinorVersion", "Version", "returns the minor version of the fpga firmware")]
        public ushort MinorVersion { get; private set; }

        protected override void InsertOutgoingDataIntoProtocol()
        {
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // Two 16-bit fields need four bytes. A shorter reply throws before either property
            // changes.
            if (dcp.Data.Length < 4)
                throw new ArgumentException("Too few bytes in data block".Localize());

            // BitConverter uses the machine's byte order. On little-endian hardware, the bytes 02
            // 00 05 00 give MajorVersion 2 and MinorVersion 5.
            MajorVersion = BitConverter.ToUInt16(dcp.Data, 0);
            MinorVersion = BitConverter.ToUInt16(dcp.Data, 2);

            // This is set only after both properties are assigned, so a waiter sees the decoded
            // version.
            _dataReceivingFinished.Set();
        }
    }
}
