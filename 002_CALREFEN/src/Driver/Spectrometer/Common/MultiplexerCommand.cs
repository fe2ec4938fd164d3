/*
 * Drives a multiplexer through the command states. Setting OperationBehaviour looks up the channel
 * index for this multiplexer from the mapping. Preparing selects that channel and switches, and
 * Prepared waits until the multiplexer reports Stable. A manually controlled multiplexer in sample
 * measurement is left untouched and counts as prepared at once. Two commands contradict when they
 * address the same multiplexer object with different channel indices.
 */
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;

namespace CALREFEN.Driver.Spectrometer.Common
{
    public class MultiplexerCommand : ActionCommandBase
    {
        private OperationBehaviourMapping _operationBehaviourMapping;
        private SpectralOperationBehavior _operationBehaviour;
        /// <summary>
        /// Cached channel that is recomputed only when OperationBehaviour is set, so Multiplexer
        /// must be assigned before that.
        /// </summary>
        private uint _channelIndex;

        public SpectralOperationBehavior OperationBehaviour
        {
            get
            {
                return _operationBehaviour;
            }
            set
            {
                // The behaviour is stored before the null check, so after the exception the
                // behaviour has changed but the channel index has not.
                _operationBehaviour = value;

                if (Multiplexer == null)
                {
                    throw new Exceptions.DataServiceException("internal error preparing operation behaviour for multiplexer");
                }

                //update channel index when operation behaviour has changed
                _channelIndex = _operationBehaviourMapping.MultiplexerChannel(Multiplexer.UniqueID, _operationBehaviour);
            }
        }

        public override bool IsInitialized
        {
            get
            {
                if (this.Multiplexer == null)
                {
                    return false;
                }
                else
                {
                    return this.Multiplexer.IsInitialized;
                }
            }
        }

        /// <summary>
        /// multiplexer to control (external multiplexer)
        /// </summary>
        public ISpectralMultiplexerControl Multiplexer { get; set; }

        public MultiplexerCommand(OperationBehaviourMapping operationBehaviourMapping)
        {
            _operationBehaviourMapping = operationBehaviourMapping;
        }

        public override bool Init()
        {
            if (this.Multiplexer == null)
            {
                return false;
            }
            return this.Multiplexer.Init();
        }

        public override ActionCommandState Do()
        {
            //only (re)configure manually controlled multiplexer in measuring states
            bool manualControl = Multiplexer.ManualControl && OperationBehaviour == SpectralOperationBehavior.SampleMeasurementBehaviour;

            if (this.DestinationActionCommandState == ActionCommandState.Preparing)
            {
                if (!manualControl)
                {
                    //multiplexer only in preparation state
                    Multiplexer.ChannelIndex = this._channelIndex;
                    Multiplexer.Switch();
                }

                this.CurrentActionCommandState = this.DestinationActionCommandState;
            }
            else if (this.DestinationActionCommandState == ActionCommandState.Prepared)
            {
                //is mutliplexer channel stable?
                if (manualControl || (Multiplexer.RuntimeState == SpectralMultiplexerRuntimeState.Stable))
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
            var multiplexerCommand = cmd2Compare as MultiplexerCommand;
            if (multiplexerCommand == null)
            {
                return false;
            }

            // different multiplexer => no contradiction
            if (this.Multiplexer != multiplexerCommand.Multiplexer)
            {
                return false;
            }

            //contradiction if different channel index
            return !(this._channelIndex == multiplexerCommand._channelIndex);
        }
    }
}
