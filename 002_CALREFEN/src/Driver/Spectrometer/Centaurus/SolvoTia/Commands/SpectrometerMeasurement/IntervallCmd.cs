/*
 * Gets or sets the interval as an unsigned 32-bit value. A set sends the 4-byte value and a get
 * sends an empty block. The reply always overwrites Intervall with the returned value before the
 * completion event is set.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.SpectrometerMeasurement
{
    [Command("IntervallCmd", "IntervallCmd", "SpectrometerMeasurement", "Gets or sets the intervall.")]
    public class IntervallCmd : DeviceCmdBase
    {
        [Property("Intervall", "Intervall", "Parameter", "Gets or sets the intervall.")]
        public uint? Intervall { get; set; }

        #region constructor

        public IntervallCmd()
        {
            CmdNr = 0xB0;
            CmdSubNr = 0x07;

            CmdClassGet = 0x18;
            CmdClassSet = 0x19;

            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;

            // This initial block is replaced on every send by InsertOutgoingDataIntoProtocol.
            _deviceComProtocol.Data = new byte[4];
        }

        #endregion constructor


        #region methods

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // A null Intervall is sent as 0 through GetValueOrDefault.
            _deviceComProtocol.Data = IsSetCmd ? BitConverter.GetBytes(Intervall.GetValueOrDefault()) : new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            if (dcp.Data.Length < 4)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }
            Intervall = BitConverter.ToUInt32(dcp.Data, 0);

            _dataReceivingFinished.Set();
        }

        #endregion methods
    }
}
