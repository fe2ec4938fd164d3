/*
 * Sets or reads how many pixels on each side of the monitored pixel are averaged, as one 16-bit
 * value. A set request sends PixelAverage, or 1 when it is null. A read request is empty, and the
 * first two reply bytes are stored back in PixelAverage.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using System;
using CALREFEN.Common;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Garmerio
{
    [Command("OptoPixelWidthCmd", "OptoPixelWidthCmd", "Garmerio", "Gets or sets the pixel average around the monitored pixel.")]
    public class OptoPixelWidthCmd : DeviceCmdBase
    {
        /// <summary>
        /// Gets or sets the +/- pixel to be used for averaging around the monitored pixel.
        /// </summary>
        [Property("PixelAverage", "PixelAverage", "Parameter", "Gets or sets the +/- pixel to be used for averaging around the monitored pixel.")]
        public ushort? PixelAverage { get; set; }

        public OptoPixelWidthCmd()
        {
            CmdNr = 0xb0;
            CmdSubNr = 0x93;
            CmdClassGet = 0x18;
            CmdClassSet = 0x19;

            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // The default 1 fits a ushort, so the ?? result stays ushort and GetBytes yields two
            // bytes: 01 00 on little-endian hardware.
            _deviceComProtocol.Data = IsSetCmd ? BitConverter.GetBytes(PixelAverage ?? 1) : new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // Fewer than two bytes throws and leaves PixelAverage unchanged.
            if (dcp.Data.Length < 2)
                throw new ArgumentException("Too few bytes in data block".Localize());

            // After a successful reply, PixelAverage is never null.
            PixelAverage = BitConverter.ToUInt16(dcp.Data, 0);

            _dataReceivingFinished.Set();
        }
    }
}
