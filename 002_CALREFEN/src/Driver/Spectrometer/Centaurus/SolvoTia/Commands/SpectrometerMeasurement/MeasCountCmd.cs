/*
 * Gets or sets the measurement count as an unsigned 32-bit value. A set sends four bytes and a get
 * sends an empty block. The reply always overwrites Count with the device's value before the
 * completion event is set.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.SpectrometerMeasurement
{
    [Command("MeasCountCmd", "MeasCountCmd", "SpectrometerMeasurement", "Gets or sets the measurement count.")]
    public class MeasCountCmd : DeviceCmdBase
    {

        [Property("Count", "Count", "Parameter", "Gets or sets the measurement count.")]
        public uint? Count { get; set; }

        #region constructor

        public MeasCountCmd()
        {
            CmdNr = 0xB0;
            CmdSubNr = 0x08;

            CmdClassGet = 0x18;
            CmdClassSet = 0x19;

            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
            Count = 0;
            _deviceComProtocol.Data = new byte[4];
        }

        #endregion constructor


        #region methods

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // A null Count is sent as 1 through GetValueOrDefault(1). A Count of 0, the
            // constructor's value, is still sent as 0.
            _deviceComProtocol.Data = IsSetCmd ? BitConverter.GetBytes(Count.GetValueOrDefault(1)) : new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // Needs 4 bytes for the UInt32 count; a shorter block throws before Count changes.
            if (dcp.Data.Length < 4)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }
            Count = BitConverter.ToUInt32(dcp.Data, 0);

            _dataReceivingFinished.Set();
        }

        #endregion methods
    }
}
