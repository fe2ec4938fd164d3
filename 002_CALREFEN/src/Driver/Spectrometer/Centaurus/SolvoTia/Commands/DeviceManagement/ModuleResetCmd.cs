/*
 * Asks the device for a reset with a one-byte mode and does not wait for an answer. WaitFinished
 * returns true at once after clearing MessageInPipe. If a reply does arrive, ExtractIncomingData
 * records success without reading it.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Logging;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Converter;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement
{
    /// <summary>
    /// Class is used to force a module reset.
    /// </summary>
    [Command("ModuleResetCmd", "ModuleReset", "Device Management", "Forces a module reset on the device")]
    public class ModuleResetCmd : DeviceCmdBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ModuleResetCmd()
        {
            CmdNr = 0x02;
            CmdSubNr = 0x00;
            CmdClassGet = 0x00;
            CmdClassSet = 0x00;
            SetCmdBehaviourPossible = true;
            IsSetCmd = true;
            // TimeoutMs is 0, and WaitFinished below ignores its timeout argument anyway.
            TimeoutMs = 0;
            Mode = 0;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // The mode byte is sent unchecked; values other than 0, 1 or 2 are not rejected here.
            _deviceComProtocol.Data = new[] { Mode };
        }

        [Property("Mode", "Mode", "Parameter", "The module reset mode (0 = Hardware reset; 1 = Software reset; 2 = Subbus reset)")]
        public byte Mode { get; set; }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            Status = ReturnValue_NoError;
            _dataReceivingFinished.Set();
        }

        /// <summary>
        /// timeOutMs is ignored and _dataReceivingFinished is not consulted, so this returns true
        /// even when the device never replies.
        /// </summary>
        public override bool WaitFinished(int timeOutMs)
        {
            MessageInPipe = false;
            return true;
        }
    }
}
