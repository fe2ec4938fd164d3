/*
 * Reads the FPGA version as a get-only command. The constructor fixes the command number,
 * sub-number and get class and sets an empty request block. The reply handler decodes two 16-bit
 * values and then signals the waiting side through the shared completion event.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.SpectrometerManagement
{
    [Command("FpgaVersionCmd", "FpgaVersionCmd", "SpectrometerManagement", "Get the FPGA version.")]
    public class FpgaVersionCmd : DeviceCmdBase
    {
        [Property("MajorVersion", "MajorVersion", "Parameter", "Gets the major version of the FPGA.")]
        public ushort MajorVersion { get; private set; }

        [Property("MinorVersion", "MinorVersion", "Parameter", "Gets the minor version of the FPGA.")]
        public ushort MinorVersion { get; private set; }


        #region constructor

        public FpgaVersionCmd()
        {
            // Command 0xB0 with sub-number 0x88 selects this request. Get class 0x18 is the same
            // one used by the other plain get commands here.
            CmdNr = 0xB0;
            CmdSubNr = 0x88;

            CmdClassGet = 0x18;
            IsSetCmd = false;
            SetCmdBehaviourPossible = false;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;

            // The request carries no payload; InsertOutgoingDataIntoProtocol below leaves this
            // empty block unchanged.
            _deviceComProtocol.Data = new byte[0];
        }

        #endregion constructor


        #region methods

        protected override void InsertOutgoingDataIntoProtocol()
        {
        }

        // if response is ok then store the given response values in given properties
        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // Four bytes are needed: the major version in bytes 0–1 and the minor version in bytes
            // 2–3, each read by BitConverter in the host's byte order. A shorter block throws
            // before either property changes.
            if (dcp.Data.Length < 4)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }
            MajorVersion = BitConverter.ToUInt16(dcp.Data, 0);
            MinorVersion = BitConverter.ToUInt16(dcp.Data, 2);

            // The event is set only after both properties are written, so a woken caller reads a
            // complete pair.
            _dataReceivingFinished.Set();
        }

        #endregion methods
    }
}
