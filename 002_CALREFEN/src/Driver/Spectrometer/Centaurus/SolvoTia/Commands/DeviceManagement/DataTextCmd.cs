/*
 * Reads or writes a short ASCII text on the device, addressed by Mode and Channel bytes. In set
 * mode, the text is cut to 20 characters and placed in a fixed 23-byte block. In get mode, only
 * the two address bytes go out. ExtractIncomingData decodes everything after the address bytes and
 * strips trailing zero bytes.
 */
using System;
using System.Text;
using CALREFEN.Babel;
using CALREFEN.Composables;
using CALREFEN.Common;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement
{
    [Command("DataTextCmd", "DataTextCmd", "Data transfer", "Reads from or writes to a device a string of 20 ASCII character")]
    public class DataTextCmd : DeviceCmdBase
    {
        public DataTextCmd()
        {
            CmdNr = 0xb0;
            CmdSubNr = 0xfb;
            CmdClassGet = 0x18;
            CmdClassSet = 0x19;

            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        [Property("Mode", "Mode", "Parameter", "")]
        public byte Mode { get; set; }

        [Property("Channel", "Channel", "Parameter", "")]
        public byte Channel { get; set; }

        [Property("Text", "Text", "Parameter", "String of up to 20 ASCII character")]
        public string Text { get; set; }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            if (IsSetCmd)
            {
                // Text must not be null in set mode. Characters beyond the 20th are dropped, and
                // Encoding.ASCII turns any non-ASCII character into '?'.
                byte[] bText = Encoding.ASCII.GetBytes(Text.Substring(0, System.Math.Min(20, Text.Length)));
                // The new array is zero-filled, so shorter text is padded. For example, "AB" gives
                // Mode, Channel, 41 42 and then nineteen zero bytes. Byte 22 is never written.
                _deviceComProtocol.Data = new byte[23];
                _deviceComProtocol.Data[0] = Mode;
                _deviceComProtocol.Data[1] = Channel;
                Array.Copy(bText, 0, _deviceComProtocol.Data, 2, bText.Length);
            }
            else
            {
                _deviceComProtocol.Data = new byte[2];
                _deviceComProtocol.Data[0] = Mode;
                _deviceComProtocol.Data[1] = Channel;
            }
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // Three bytes is the minimum, so at least one text byte must follow Mode and Channel.
            if (dcp.Data.Length < 3)
                throw new ArgumentException("Too few bytes in data block".Localize());

            Mode = dcp.Data[0];
            Channel = dcp.Data[1];
            // Only trailing zero padding is removed. Zero bytes in the middle of the text stay in
            // the string.
            Text = Encoding.ASCII.GetString(dcp.Data, 2, dcp.Data.Length - 2).TrimEnd('\0');

            _dataReceivingFinished.Set();
        }
    }
}
