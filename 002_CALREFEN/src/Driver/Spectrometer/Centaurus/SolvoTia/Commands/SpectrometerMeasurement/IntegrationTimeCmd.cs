/*
 * Gets or sets the integration time in milliseconds as a double. IsSetCmd chooses the direction:
 * InsertOutgoingDataIntoProtocol sends the 8-byte value for a set and an empty block for a get.
 * The reply handler writes the returned double back into IntegTime in either direction, so after a
 * set the property holds the value the device returned.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.SpectrometerMeasurement
{
    [Command("IntegrationTimeCmd", "IntegrationTimeCmd", "SpectrometerMeasurement", "Gets or sets the integration time.")]
    public class IntegrationTimeCmd : DeviceCmdBase
    {
        [Property("IntegTime", "IntegTime", "Parameter", "Gets or sets the integration time in milliseconds.")]
        public double? IntegTime { get; set; }


        #region constructor

        public IntegrationTimeCmd()
        {
            CmdNr = 0xB0;
            CmdSubNr = 0x01;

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
            // A null IntegTime is sent as 0.0 through GetValueOrDefault.
            _deviceComProtocol.Data = IsSetCmd ? BitConverter.GetBytes(IntegTime.GetValueOrDefault()) : new byte[0];
        }

        // if response is ok then store the given response values in given properties
        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // Needs 8 bytes for the double; a shorter block throws before IntegTime changes.
            if (dcp.Data.Length < 8)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }
            IntegTime = BitConverter.ToDouble(dcp.Data, 0);

            _dataReceivingFinished.Set();
        }

        #endregion methods
    }
}
