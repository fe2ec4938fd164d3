/*
 * Sets or reads the zero-based index of the pixel to monitor as one 16-bit value. A set request
 * sends Pixel, or 124 when Pixel is null. A read request is empty, and the first two reply bytes
 * are stored back in Pixel.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using System;
using CALREFEN.Common;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Garmerio
{
    [Command("OptoMonitorPixelCmd", "OptoMonitorPixelCmd", "Garmerio", "Gets or sets the pixel to monitor scaling.")]
    public class OptoMonitorPixelCmd : DeviceCmdBase
    {
        /// <summary>
        /// Gets or sets the zero based index of pixel to monitor.
        /// </summary>
        [Property("Pixel", "Pixel", "Parameter", "Gets or sets the zero based index of pixel to monitor.")]
        public ushort? Pixel { get; set; }

        public OptoMonitorPixelCmd()
        {
            CmdNr = 0xb0;
            CmdSubNr = 0x92;
            CmdClassGet = 0x18;
            CmdClassSet = 0x19;

            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // 124 is a constant that fits a ushort, so the ?? result stays ushort and GetBytes
            // yields two bytes: 7C 00 on little-endian hardware.
            _deviceComProtocol.Data = IsSetCmd ? BitConverter.GetBytes(Pixel ?? 124) : new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // Fewer than two bytes throws and leaves Pixel unchanged.
            if (dcp.Data.Length < 2)
                throw new ArgumentException("Too few bytes in data block".Localize());

            // After a successful reply, Pixel is never null.
            Pixel = BitConverter.ToUInt16(dcp.Data, 0);

            _dataReceivingFinished.Set();
        }
    }
}
