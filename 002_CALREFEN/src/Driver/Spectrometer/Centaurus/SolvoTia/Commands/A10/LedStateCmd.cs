/*
 * Switches the LEDs or reads their state as a single byte. In set mode the State byte is the whole
 * payload, and in get mode the payload is empty. The reply's first byte is copied back into State
 * before _dataReceivingFinished is signalled.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Common.Logging;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Converter;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.A10
{
    /// <summary>
    /// LedStateCmd
    /// </summary>
    [Command("LedStateCmd", "LedState", "A10", "Set or get the state of the leds")]
    public class LedStateCmd : DeviceCmdBase
    {
        public LedStateCmd()
        {
            CmdNr = 0xb0;
            CmdSubNr = 0x53;
            DeviceId = 1;
            CmdClassGet = 0x18;
            CmdClassSet = 0x19;
            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
            State = 0;
        }

        /// <summary>
        /// 0 - LED off
        /// 1 - LED on
        /// </summary>
        [Property("State", "State", "Parameter", "Status 0 = LED off; Status 1 = LED on")]
        public byte State { get; set; }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // No range check is made, so any byte value, not only 0 or 1, is sent as given.
            _deviceComProtocol.Data = IsSetCmd ? new[] { State } : new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // An empty reply throws. Otherwise only the first byte is used and the rest are
            // ignored.
            if (dcp.Data.Length < 1)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            State = dcp.Data[0];
            _dataReceivingFinished.Set();
        }
    }
}
