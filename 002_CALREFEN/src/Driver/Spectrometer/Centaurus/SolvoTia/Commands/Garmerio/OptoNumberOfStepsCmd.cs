/*
 * Sets or reads the maximum number of steps per plate as one 16-bit value. A set request sends
 * StepNumb, or 1 when it is null. A read request is empty, and the first two reply bytes are
 * stored back in StepNumb.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using System;
using CALREFEN.Common;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Garmerio
{
    [Command("OptoNumberOfStepsCmd", "OptoNumberOfStepsCmd", "Garmerio", "Gets or sets the number of step per plate.")]
    public class OptoNumberOfStepsCmd : DeviceCmdBase
    {
        /// <summary>
        /// Gets or sets the maximum number of steps for a plate.
        /// </summary>
        [Property("StepNumb", "StepNumb", "Parameter", "Gets or sets the maximum number of steps for a plate.")]
        public ushort? StepNumb { get; set; }

        public OptoNumberOfStepsCmd()
        {
            CmdNr = 0xb0;
            CmdSubNr = 0x9c;
            CmdClassGet = 0x18;
            CmdClassSet = 0x19;

            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // The default 1 fits a ushort, so the ?? result stays ushort and the payload is two
            // bytes: 01 00 on little-endian hardware.
            _deviceComProtocol.Data = IsSetCmd ? BitConverter.GetBytes(StepNumb ?? 1) : new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // Fewer than two bytes throws and leaves StepNumb unchanged.
            if (dcp.Data.Length < 2)
                throw new ArgumentException("Too few bytes in data block".Localize());

            // After a successful reply, StepNumb is never null.
            StepNumb = BitConverter.ToUInt16(dcp.Data, 0);

            _dataReceivingFinished.Set();
        }
    }
}
