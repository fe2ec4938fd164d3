/*
 * Gets or sets the measurement start delay in milliseconds as a 16-bit value. A set sends two
 * bytes and a get sends an empty block. The reply overwrites DelayInMs before the completion event
 * is set.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.SpectrometerMeasurement
{
    [Command("MeasDelayCmd", "MeasDelayCmd", "SpectrometerMeasurement", "Get or set the start delay in ms")]
    public class MeasDelayCmd : DeviceCmdBase
    {
        [Property("DelayInMs", "DelayInMs", "Parameter", "Gets or sets the start delay in ms.")]
        public ushort? DelayInMs { get; set; }


        #region constructor

        public MeasDelayCmd()
        {
            CmdNr = 0xB0;
            CmdSubNr = 0xA0;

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
            // A null DelayInMs is sent as 0, and the ushort goes out as exactly two bytes.
            _deviceComProtocol.Data = IsSetCmd ? BitConverter.GetBytes(DelayInMs.GetValueOrDefault()) : new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // Two bytes are enough for the UInt16 delay; a shorter block throws.
            if (dcp.Data.Length < 2)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }
            DelayInMs = BitConverter.ToUInt16(dcp.Data, 0);

            _dataReceivingFinished.Set();
        }

        #endregion methods
    }
}
