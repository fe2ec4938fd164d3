/*
 * Drives a continuous lamp through the command states. On Preparing it applies the beam state from
 * the operation behaviour mapping and switches the lamp; on Prepared it waits until the lamp
 * reports Stable. A manually controlled lamp in sample measurement is left as it is and counts as
 * prepared at once. Two commands contradict only when they hold the same lamp object with
 * different beam states.
 */
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;

namespace CALREFEN.Driver.Spectrometer.Common
{
    public class LampContinuousCommand : ActionCommandBase
    {
        private OperationBehaviourMapping _operationBehaviourMapping;

        public SpectralOperationBehavior OperationBehaviour { get; set; }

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
        public ISpectralContinuousLampControl Lamp { get; set; }

        public bool MeasuringBeamOpen
        {
            get
            {
                // Looked up from the mapping on every read, using the lamp's ID, the current
                // behaviour and the lamp's name, so Lamp must be set first.
                return _operationBehaviourMapping.MeasuringBeamOpen(Lamp.UniqueID, OperationBehaviour, Lamp.Name);
            }
        }

        public LampContinuousCommand(OperationBehaviourMapping operationBehaviourMapping)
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
            //only (re)configure manually controlled lamp in measuring states
            bool manualControl = Lamp.ManualControl && OperationBehaviour == SpectralOperationBehavior.SampleMeasurementBehaviour;

            if (this.DestinationActionCommandState == ActionCommandState.Preparing)
            {
                if (!manualControl)
                {
                    Lamp.MeasuringBeamOpen = this.MeasuringBeamOpen;
                    Lamp.Switch();
                }

                this.CurrentActionCommandState = this.DestinationActionCommandState;
            }
            else if (this.DestinationActionCommandState == ActionCommandState.Prepared)
            {
                //is lamp stable?
                if (manualControl || (Lamp.RuntimeState == SpectralContinuousLampRuntimeState.Stable))
                {
                    this.CurrentActionCommandState = this.DestinationActionCommandState;
                }
            }
            else
            {
                // Any other destination state is adopted without touching the lamp.
                this.CurrentActionCommandState = this.DestinationActionCommandState;
            }
            return this.CurrentActionCommandState;
        }

        public override bool IsContradictory(IActionCommand cmd2Compare)
        {
            var lightSourceCommand = cmd2Compare as LampContinuousCommand;
            if (lightSourceCommand == null)
            {
                return false;
            }

            // different lamp => no contradiction
            if (this.Lamp != lightSourceCommand.Lamp)
            {
                return false;
            }

            return !this.MeasuringBeamOpen.Equals(lightSourceCommand.MeasuringBeamOpen);
        }
    }
}
