/*
 * Sets or reads the measurement interval in milliseconds as one 16-bit value. A set request sends
 * StepInMs, or 1000 when it is null. A read request is empty, and the first two reply bytes are
 * stored back in StepInMs.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using System;
using CALREFEN.Common;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Garmerio
{
    [Command("OptoStepCmd", "OptoStepCmd", "Garmerio", "Gets or sets the measurement measurement interval.")]
    public class OptoStepCmd : DeviceCmdBase
    {
        /// <summary>
        /// Gets or sets the measurement interval in ms.
        /// </summary>
        [Property("StepInMs", "StepInMs", "Parameter", "Gets or sets the measurement interval in ms.")]
        public ushort? StepInMs { get; set; }

        public OptoStepCmd()
        {
            CmdNr = 0xb0;
            CmdSubNr = 0x9b;
            CmdClassGet = 0x18;
            CmdClassSet = 0x19;

            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // The default is worked out even for a read, where it goes unused. Declaring i as
            // ushort keeps the payload at two bytes, e.g. E8 03 for 1000 on little-endian
            // hardware.
            ushort i = StepInMs ?? 1000;
            _deviceComProtocol.Data = IsSetCmd ? BitConverter.GetBytes(i) : new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // Fewer than two bytes throws and leaves StepInMs unchanged.
            if (dcp.Data.Length < 2)
                throw new ArgumentException("Too few bytes in data block".Localize());

            // After a successful reply, StepInMs is never null.
            StepInMs = BitConverter.ToUInt16(dcp.Data, 0);

            _dataReceivingFinished.Set();
        }
    }
}
