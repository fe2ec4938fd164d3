/*
 * Requests a system reset with an empty payload and reports completion without waiting for a
 * reply.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Logging;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Converter;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement
{
    /// <summary>
    /// Class is used to force a system reset.
    /// </summary>
    [Command("SystemResetCmd", "SystemReset", "Device Management", "Forces a system reset on the device")]
    public class SystemResetCmd : DeviceCmdBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SystemResetCmd()
        {
            CmdNr = 0x02;
            CmdSubNr = 0x01;
            CmdClassGet = 0x00;
            CmdClassSet = 0x00;
            SetCmdBehaviourPossible = true;
            IsSetCmd = true;

            // The empty payload is assigned once here because InsertOutgoingDataIntoProtocol
            // writes nothing.
            _deviceComProtocol.Data = new byte[0];
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // A reply, if any, is not parsed, and Status is left as it is.
            _dataReceivingFinished.Set();
        }

        /// <summary>
        /// Returns true immediately and ignores timeOutMs; clearing MessageInPipe is its only side
        /// effect.
        /// </summary>
        public override bool WaitFinished(int timeOutMs)
        {
            MessageInPipe = false;
            return true;
        }
    }
}
