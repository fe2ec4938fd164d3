/*
 * Gets or sets the simulation mode as a single byte. A set sends that byte, a get sends an empty
 * block, and the reply's first byte is stored back into SimMode before the completion event is
 * set.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.SpectrometerMeasurement
{
    [Command("SimModeCmd", "SimModeCmd", "SpectrometerMeasurement", "Gets or sets the simulation mode.")]
    public class SimModeCmd : DeviceCmdBase
    {
        [Property("SimMode", "SimMode", "Parameter", "Gets or sets the simulation mode (0 -> simulation off, 1 -> simulation on).")]
        public byte SimMode { get; set; }

        #region constructor

        public SimModeCmd()
        {
            CmdNr = 0xB0;
            CmdSubNr = 0x0B;

            CmdClassGet = 0x18;
            CmdClassSet = 0x19;

            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
            SimMode = 0;
        }

        #endregion constructor


        #region methods

        protected override void InsertOutgoingDataIntoProtocol()
        {
            if (IsSetCmd)
            {
                _deviceComProtocol.Data = new byte[1 * 1];
                // SimMode is copied into the block unchanged. No check limits it to the values
                // listed in the property text.
                _deviceComProtocol.Data[0] = SimMode;
            }
            else
            {
                _deviceComProtocol.Data = new byte[0];
            }
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // One byte is the whole reply payload needed; an empty block throws.
            if (dcp.Data.Length < 1 * 1)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }
            SimMode = dcp.Data[0];

            _dataReceivingFinished.Set();
        }

        #endregion methods
    }
}
