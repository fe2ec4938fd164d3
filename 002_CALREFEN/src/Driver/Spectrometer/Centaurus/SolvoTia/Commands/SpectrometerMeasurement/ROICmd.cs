/*
 * Gets or sets a region of interest given by four 16-bit pixel coordinates. A set packs X1, Y1, X2
 * and Y2 into an 8-byte block and a get sends an empty block. The reply uses the same layout, and
 * all four properties are overwritten from it before the completion event is set.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.SpectrometerMeasurement
{
    [Command("ROICmd", "ROICmd", "SpectrometerMeasurement", "Gets or sets the region of interest.")]
    public class ROICmd : DeviceCmdBase
    {
        [Property("X1", "X1", "Parameter", "The pixel coordinate of the ROI.")]
        public ushort X1 { get; set; }

        [Property("Y1", "Y1", "Parameter", "The pixel coordinate of the ROI.")]
        public ushort Y1 { get; set; }

        [Property("X2", "X2", "Parameter", "The pixel coordinate of the ROI.")]
        public ushort X2 { get; set; }

        [Property("Y2", "Y2", "Parameter", "The pixel coordinate of the ROI.")]
        public ushort Y2 { get; set; }


        #region constructor

        public ROICmd()
        {
            CmdNr = 0xB0;
            CmdSubNr = 0x0A;

            CmdClassGet = 0x18;
            CmdClassSet = 0x19;

            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        #endregion constructor


        #region methods

        protected override void InsertOutgoingDataIntoProtocol()
        {
            if (IsSetCmd)
            {
                // Layout: X1, Y1, X2 and Y2 as consecutive UInt16 values at bytes 0, 2, 4 and 6.
                // Example: on a little-endian host, X1 = 10 gives bytes 0x0A 0x00 at the start.
                _deviceComProtocol.Data = new byte[1 * 8];
                Array.Copy(BitConverter.GetBytes(X1), 0, _deviceComProtocol.Data, 0 * 2, 2);
                Array.Copy(BitConverter.GetBytes(Y1), 0, _deviceComProtocol.Data, 1 * 2, 2);
                Array.Copy(BitConverter.GetBytes(X2), 0, _deviceComProtocol.Data, 2 * 2, 2);
                Array.Copy(BitConverter.GetBytes(Y2), 0, _deviceComProtocol.Data, 3 * 2, 2);
            }
            else
            {
                _deviceComProtocol.Data = new byte[0];
            }

        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // A reply shorter than 8 bytes throws before any coordinate changes. Otherwise all
            // four are read from the same offsets used when sending.
            if (dcp.Data.Length < 1 * 8)
            {
                throw new ArgumentException("To few bytes in data block".Localize());
            }
            X1 = BitConverter.ToUInt16(dcp.Data, 0 * 2);
            Y1 = BitConverter.ToUInt16(dcp.Data, 1 * 2);
            X2 = BitConverter.ToUInt16(dcp.Data, 2 * 2);
            Y2 = BitConverter.ToUInt16(dcp.Data, 3 * 2);

            _dataReceivingFinished.Set();
        }

        #endregion methods
    }
}
