/*
 * Asks a device which download type one of its memories uses. The returned type number selects the
 * sector layout and block size from DownloadType.AvailableTypes.
 */
using System;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Download
{
    [Command("GetDownloadTypeCmd", "GetDownloadTypeCmd", "Download", "get download type.")]
    public class GetDownloadTypeCmd : DeviceCmdBase
    {
        [Property("DownloadType", "DownloadType", "Parameter", "Gets the type of the download.")]
        public ushort DownloadType { get; private set; }


        [Property("MemNumber", "MemNumber", "Parameter", @"Gets or sets the memory number:
        Speicher des Mikrocontrollers -> Memnumber 1;
        Speicher des FPGA (auf SI) -> Memnumber 4;
        Speicher des FPGA (DIO Board 1) -> Memnumber 5;
        Speicher des FPGA (DIO Board 2) -> Memnumber 6;
        Speicher des FPGA (Kanal 3/4) -> Memnumber 7;
        Speicher des FPGA (Kanal 5/6) -> Memnumber 8;")]
        public byte MemNumber { get; set; }

        public GetDownloadTypeCmd()
        {
            CmdNr = 14;
            CmdSubNr = 2; // GetDownloadType
            CmdClassGet = 24;
            IsSetCmd = false;
            SetCmdBehaviourPossible = false;
            MemNumber = 0;
            DownloadType = 0;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // Reset before sending, so a reply of three bytes or fewer leaves 0. No entry in
            // AvailableTypes has type 0, so GetDownloadTypeByTypeNumber returns null and the
            // download stops.
            DownloadType = 0;

            _deviceComProtocol.Data = new byte[1];
            _deviceComProtocol.Data[0] = MemNumber;
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            if (dcp.Data.Length > 2)
            {
                MemNumber = dcp.Data[0];
                // Bytes 1 and 2 hold the type high byte first. Swapping them for BitConverter
                // decodes it on a little-endian host; for example, reply bytes 01 00 0C give type
                // 12.
                DownloadType = BitConverter.ToUInt16(new byte[] { dcp.Data[2], dcp.Data[1] }, 0);

            }

            _dataReceivingFinished.Set();
        }
    }
}
