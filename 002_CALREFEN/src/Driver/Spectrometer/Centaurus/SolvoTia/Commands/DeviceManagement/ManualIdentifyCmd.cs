/*
 * Sends or queries a 32-bit manual identify mode. In set mode the payload is Mode's 4 bytes, and
 * in get mode it is empty. Either reply must hold at least 4 bytes; its first 4 bytes are read
 * back into Mode before the wait handle is set.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement
{
    [Command(nameof(ManualIdentifyCmd), "ManualIdentify", "Device Management", "")]
    public class ManualIdentifyCmd : DeviceCmdBase
    {
        #region Constructors

        public ManualIdentifyCmd()
        {
            CmdNr = 0xb0;       // 176
            CmdSubNr = 0x87;    // 135
            CmdClassGet = 0x18; // 24
            CmdClassSet = 0x19; // 25
            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;

            Mode = 0;
        }

        #endregion

        #region Properties

        [Property("Mode", "Mode", "Parameter", "The manual identify mode")]
        public UInt32 Mode { get; set; }

        #endregion

        #region Protected Methods

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // The payload is 4 bytes of Mode in host byte order when setting, and an empty array
            // when IsSetCmd is false.
            _deviceComProtocol.Data = IsSetCmd ? BitConverter.GetBytes(Mode) : new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // A reply shorter than 4 bytes throws and the handle is not set. Bytes after offset 3
            // are ignored.
            if (dcp.Data.Length < 4)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            Mode = BitConverter.ToUInt32(dcp.Data, 0);

            _dataReceivingFinished.Set();
        }

        #endregion
    }
}
