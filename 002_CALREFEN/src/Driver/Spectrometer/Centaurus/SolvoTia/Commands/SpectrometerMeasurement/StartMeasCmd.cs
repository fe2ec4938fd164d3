/*
 * Starts a measurement as a set-only command that sends Mode as two bytes. The reply's first two
 * bytes are written back into Mode before the completion event is set. PostExecution blocks for
 * 500 ms after a failed attempt unless retryCount exceeds MaxRetryCount.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.SpectrometerMeasurement
{
    [Command("StartMeasCmd", "StartMeasCmd", "SpectrometerMeasurement", "Starts the measurment in the given measurement mode.")]
    public class StartMeasCmd : DeviceCmdBase
    {
        [Property("Mode", "Mode", "Parameter", @"Gets or sets the mode. 
        •	Bit 0: Hardwaretriggerung (0 = nein; 1 = ja)
        •	Bit 1: Signalflanke HW-Triggerung: 0 = negativ (High -> Low); 1 = positiv (Low -> High)
        •	Bit 2: Automatische Glassdetektion (0 = nein; 1 = ja)")]
        public ushort Mode { get; set; }

        /// <summary>
        /// ModeFlags names only bit 0, the hardware trigger. Mode itself is a plain ushort, so
        /// other bits are set by value.
        /// </summary>
        [Flags]
        public enum ModeFlags
        {
            NoneTrigger = 0,
            HwTrigger = 1 << 0,
        }


        #region constructor

        public StartMeasCmd()
        {
            CmdNr = 0xB0;
            CmdSubNr = 0x03;

            CmdClassSet = 0x19;
            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
            GetCmdBehaviourPossible = false;
            Mode = 0;
            _deviceComProtocol.Data = new byte[2];
        }

        #endregion constructor


        #region methods

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // Mode is sent without checking IsSetCmd, because get behaviour is disabled for this
            // command.
            _deviceComProtocol.Data = BitConverter.GetBytes(Mode);
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            if (dcp.Data.Length < 2)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }
            Mode = BitConverter.ToUInt16(dcp.Data, 0);

            _dataReceivingFinished.Set();
        }

        /// <summary>
        /// Returns at once on success or when retryCount exceeds MaxRetryCount. Otherwise it blocks
        /// the calling thread for 500 ms; a retryCount equal to MaxRetryCount still waits.
        /// </summary>
        public override void PostExecution(ref bool isOk, uint retryCount)
        {
            if (isOk)
            {
                return;
            }
            if (retryCount > MaxRetryCount)
            {
                return;
            }

            System.Threading.Thread.Sleep(500);
        }

        #endregion methods
    }
}
