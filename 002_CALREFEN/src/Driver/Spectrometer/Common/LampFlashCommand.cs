/*
 * Drives a flash lamp through one measurement. Resetting resets it, and Preparing copies the
 * command's flash and stream settings and the mapped beam state onto the lamp and then prepares
 * it. Processing starts the lamp, and Finished is reached only once the lamp reports Finished.
 * Each lamp call carries the CallerId set by Reset, and other states are adopted without touching
 * the lamp. Two commands contradict when they target the same lamp object with different flash
 * count, average or beam state.
 */
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Common
{
    public class LampFlashCommand : ActionCommandBase
    {
        private OperationBehaviourMapping _operationBehaviourMapping;

        public uint Average { get; set; }

        public uint FlashNumb { get; set; }

        public SpectralOperationBehavior OperationBehaviour { get; set; }

        public ReadMode ReadMode { get; set; }

        public uint StreamCycleCount { get; set; }

        public uint StreamCycleIntervalMs { get; set; }

        public override bool IsInitialized
        {
            get
            {
                if (this.Lamp == null)
                {
                    return false;
                }
                else
                {
                    return this.Lamp.IsInitialized;
                }
            }
        }

        /// <summary>
        /// lamp to control (external lamp)
        /// </summary>
        public ISpectralFlashLampControl Lamp { get; set; }

        public bool MeasuringBeamOpen
        {
            get
            {
                return _operationBehaviourMapping.MeasuringBeamOpen(Lamp.UniqueID, OperationBehaviour, Lamp.Name);
            }
        }

        public LampFlashCommand(OperationBehaviourMapping operationBehaviourMapping)
        {
            _operationBehaviourMapping = operationBehaviourMapping;
        }

        public override bool Init()
        {
            if (this.Lamp == null)
            {
                return false;
            }
            return this.Lamp.Init();
        }

        public override ActionCommandState Do()
        {
            //resetAll
            if (this.DestinationActionCommandState == ActionCommandState.Resetting)
            {
                this.Lamp.ResetMeasurement(this.CallerId);
                this.CurrentActionCommandState = this.DestinationActionCommandState;
            }

            else if (this.DestinationActionCommandState == ActionCommandState.Preparing)
            {
                //pass measurement settings
                this.Lamp.Average = this.Average;
                this.Lamp.FlashNumb = this.FlashNumb;
                this.Lamp.MeasuringBeamOpen = this.MeasuringBeamOpen;
                this.Lamp.ReadMode = this.ReadMode;
                this.Lamp.StreamCycleCount = this.StreamCycleCount;
                this.Lamp.StreamCycleIntervalMs = this.StreamCycleIntervalMs;

                Lamp.PrepareMeasurement(this.CallerId);
                this.CurrentActionCommandState = this.DestinationActionCommandState;
            }

            else if (this.DestinationActionCommandState == ActionCommandState.Processing)
            {
                Lamp.StartMeasurement(this.CallerId);
                this.CurrentActionCommandState = this.DestinationActionCommandState;
            }

            else if (this.DestinationActionCommandState == ActionCommandState.Finished)
            {
                // Stays unreached until the lamp itself reports Finished; ActionGroup keeps
                // calling Do until then.
                if (Lamp.RuntimeState == SpectralFlashLampRuntimeState.Finished)
                {
                    this.CurrentActionCommandState = this.DestinationActionCommandState;
                }
            }
            else
            {
                this.CurrentActionCommandState = this.DestinationActionCommandState;
            }

            return this.CurrentActionCommandState;
        }

        public override bool IsContradictory(IActionCommand cmd2Compare)
        {
            var lightSourceCommand = cmd2Compare as LampFlashCommand;
            if (lightSourceCommand == null)
            {
                return false;
            }

            // different lamp => no contradiction
            if (this.Lamp != lightSourceCommand.Lamp)
            {
                return false;
            }

            // ReadMode and the stream settings are not compared, so commands that differ only in
            // these can share a group, and whichever member prepares last leaves its values on the
            // lamp.
            if (this.FlashNumb != lightSourceCommand.FlashNumb)
            {
                return true;
            }

            if (this.Average != lightSourceCommand.Average)
            {
                return true;
            }

            if (this.MeasuringBeamOpen != lightSourceCommand.MeasuringBeamOpen)
            {
                return true;
            }

            return false;
        }
    }
}
