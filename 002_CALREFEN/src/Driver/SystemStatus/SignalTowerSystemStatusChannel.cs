/*
 * Drives six signal-tower outputs from fixed per-signal status masks. On each accepted SetStatus,
 * every colour output is switched on when its SystemStatusEnum mask shares a flag with the new
 * status, and off otherwise. The acoustic output follows its own mask only while
 * AdditionalSignalActivated is true and is forced off otherwise. Setting that property or calling
 * AcknowledgeAdditionalSignal silences it at once, and the property's value takes effect on the
 * next SetStatus. Outputs are bound to DigitalOutputChannels after subcomponent init, and switched
 * off and released before deinit.
 */
using System;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using CALREFEN.Driver.Constants;

namespace CALREFEN.Driver.SystemStatus
{
    [ComposableType(ComposableKind.SystemStatusChannel, "SignalTowerSystemStatusChannel")]
    public class SignalTowerSystemStatusChannel : ParameterizableBase, ISystemStatusChannel
    {
        /// <summary>
        /// Last status accepted by SetStatus, returned by GetStatus.
        /// </summary>
        private SystemStatusEnum _systemStatus;
        /// <summary>
        /// Backing field for AdditionalSignalActivated; it decides whether the acoustic output may
        /// follow its mask.
        /// </summary>
        private bool _additionalSignalActivated;

        public override string GenericRootName => "Signal Tower";

        [Property("WhiteSignallingStatus", "SignalTowerSystemStatusChannel.WhiteSignallingStatus", "SignalTowerSystemStatusChannel.WhiteSignal", "SignalTowerSystemStatusChannel.WhiteSignallingStatus_Description", SystemStatusEnum.StandBy, SortOrder = 10)]
        public SystemStatusEnum WhiteSignallingStatus { get; set; }

        [Property("WhiteSignalDigitalOutConfiguration", "SignalTowerSystemStatusChannel.WhiteSignalDigitalOutConfiguration", "SignalTowerSystemStatusChannel.WhiteSignal", "SignalTowerSystemStatusChannel.WhiteSignalDigitalOutConfiguration_Description", EditorType = EditorType.ButtonInRowUsingDefaultCommand, SortOrder = 11)]
        public DigitalOutConfiguration WhiteSignalDigitalOutConfiguration { get; set; }


        [Property("BlueSignallingStatus", "SignalTowerSystemStatusChannel.BlueSignallingStatus", "SignalTowerSystemStatusChannel.BlueSignal", "SignalTowerSystemStatusChannel.BlueSignallingStatus_Description", SystemStatusEnum.NormalRunning, SortOrder = 15)]
        public SystemStatusEnum BlueSignallingStatus { get; set; }

        [Property("BlueSignalDigitalOutConfiguration", "SignalTowerSystemStatusChannel.BlueSignalDigitalOutConfiguration", "SignalTowerSystemStatusChannel.BlueSignal", "SignalTowerSystemStatusChannel.BlueSignalDigitalOutConfiguration_Description", EditorType = EditorType.ButtonInRowUsingDefaultCommand, SortOrder = 16)]
        public DigitalOutConfiguration BlueSignalDigitalOutConfiguration { get; set; }


        [Property("GreenSignallingStatus", "SignalTowerSystemStatusChannel.GreenSignallingStatus", "SignalTowerSystemStatusChannel.GreenSignal", "SignalTowerSystemStatusChannel.GreenSignallingStatus_Description", SystemStatusEnum.NormalRunning, SortOrder = 20)]
        public SystemStatusEnum GreenSignallingStatus { get; set; }

        [Property("GreenSignalDigitalOutConfiguration", "SignalTowerSystemStatusChannel.GreenSignalDigitalOutConfiguration", "SignalTowerSystemStatusChannel.GreenSignal", "SignalTowerSystemStatusChannel.GreenSignalDigitalOutConfiguration_Description", EditorType = EditorType.ButtonInRowUsingDefaultCommand, SortOrder = 21)]
        public DigitalOutConfiguration GreenSignalDigitalOutConfiguration { get; set; }

        [Property("YellowSignallingStatus", "SignalTowerSystemStatusChannel.YellowSignallingStatus", "SignalTowerSystemStatusChannel.YellowSignal", "SignalTowerSystemStatusChannel.YellowSignallingStatus_Description", SystemStatusEnum.WarningLimit|SystemStatusEnum.ErrorLimit, SortOrder = 30)]
        public SystemStatusEnum YellowSignallingStatus { get; set; }

        [Property("YellowSignalDigitalOutConfiguration", "SignalTowerSystemStatusChannel.YellowSignalDigitalOutConfiguration", "SignalTowerSystemStatusChannel.YellowSignal", "SignalTowerSystemStatusChannel.YellowSignalDigitalOutConfiguration_Description", EditorType = EditorType.ButtonInRowUsingDefaultCommand, SortOrder = 31)]
        public DigitalOutConfiguration YellowSignalDigitalOutConfiguration { get; set; }

        [Property("RedSignallingStatus", "SignalTowerSystemStatusChannel.RedSignallingStatus", "SignalTowerSystemStatusChannel.RedSignal", "SignalTowerSystemStatusChannel.RedSignallingStatus_Description", SystemStatusEnum.SystemFailure, SortOrder = 40)]
        public SystemStatusEnum RedSignallingStatus { get; set; }

        [Property("RedSignalDigitalOutConfiguration", "SignalTowerSystemStatusChannel.RedSignalDigitalOutConfiguration", "SignalTowerSystemStatusChannel.RedSignal", "SignalTowerSystemStatusChannel.RedSignalDigitalOutConfiguration_Description", EditorType = EditorType.ButtonInRowUsingDefaultCommand, SortOrder = 41)]
        public DigitalOutConfiguration RedSignalDigitalOutConfiguration { get; set; }

        [Property("AcousticSignalActivated", "SignalTowerSystemStatusChannel.AcousticSignalActivated", "SignalTowerSystemStatusChannel.AcousticSignal", "SignalTowerSystemStatusChannel.AcousticSignalActivated_Description", false, SortOrder = 50)]
        public bool AcousticSignalActivated { get; set; }

        [Property("AcousticSignallingStatus", "SignalTowerSystemStatusChannel.AcousticSignallingStatus", "SignalTowerSystemStatusChannel.AcousticSignal", "SignalTowerSystemStatusChannel.AcousticSignallingStatus_Description", SystemStatusEnum.SystemFailure, SortOrder = 51)]
        public SystemStatusEnum AcousticSignallingStatus { get; set; }

        [Property("AcousticSignalDigitalOutConfiguration", "SignalTowerSystemStatusChannel.AcousticSignalDigitalOutConfiguration", "SignalTowerSystemStatusChannel.AcousticSignal", "SignalTowerSystemStatusChannel.AcousticSignalDigitalOutConfiguration_Description", EditorType= EditorType.ButtonInRowUsingDefaultCommand, SortOrder = 52)]
        public DigitalOutConfiguration AcousticSignalDigitalOutConfiguration { get; set; }

        [ComposableLink(ComposableKind.DigitalOutputChannel, 1, 1, 5)]
        public IComposableCollection<IDigitalOutputChannel> DigitalOutputChannels { get; set; }

        public override void PreSubcomponentsInit()
        {
            _systemStatus = SystemStatusEnum.None;
            // Seeds the runtime flag from the configured AcousticSignalActivated. The setter also
            // calls AcknowledgeAdditionalSignal, which writes nothing while IsInitialized is
            // false.
            AdditionalSignalActivated = AcousticSignalActivated;
        }

        public override bool PostSubcomponentsInit()
        {
            // Binds each configured output to the linked channels; null outputs are skipped here
            // and by every later write.
            WhiteSignalDigitalOutConfiguration?.SetChannel(DigitalOutputChannels);
            BlueSignalDigitalOutConfiguration?.SetChannel(DigitalOutputChannels);
            GreenSignalDigitalOutConfiguration?.SetChannel(DigitalOutputChannels);
            YellowSignalDigitalOutConfiguration?.SetChannel(DigitalOutputChannels);
            RedSignalDigitalOutConfiguration?.SetChannel(DigitalOutputChannels);
            AcousticSignalDigitalOutConfiguration?.SetChannel(DigitalOutputChannels);
            // Drives all outputs for the None status, provided IsInitialized already allows
            // SetStatus to act.
            SetStatus(SystemStatusEnum.None);
            return true;
        }

        public override void PreSubcomponentsDeInit()
        {
            // Each output is driven off before its channel is released, so the tower is left dark
            // on teardown.
            WriteDigitalOut(WhiteSignalDigitalOutConfiguration, false);
            WhiteSignalDigitalOutConfiguration?.ResetChannel();

            WriteDigitalOut(BlueSignalDigitalOutConfiguration, false);
            BlueSignalDigitalOutConfiguration?.ResetChannel();

            WriteDigitalOut(GreenSignalDigitalOutConfiguration, false);
            GreenSignalDigitalOutConfiguration?.ResetChannel();

            WriteDigitalOut(YellowSignalDigitalOutConfiguration, false);
            YellowSignalDigitalOutConfiguration?.ResetChannel();

            WriteDigitalOut(RedSignalDigitalOutConfiguration, false);
            RedSignalDigitalOutConfiguration?.ResetChannel();

            WriteDigitalOut(AcousticSignalDigitalOutConfiguration, false);
            AcousticSignalDigitalOutConfiguration?.ResetChannel();
        }

        public bool AdditionalSignalActivated 
        {
            get => _additionalSignalActivated;
            // Either value first silences the acoustic output. The new value reaches the outputs
            // only through the next SetStatus, so re-enabling does not sound the acoustic output
            // until then.
            set
            {
                AcknowledgeAdditionalSignal();
                _additionalSignalActivated = value;
            }
        }

        public void SetStatus(SystemStatusEnum systemStatus)
        {
            // Before initialization the status is neither stored nor written to any output.
            if (!IsInitialized)
            {
                return;
            }

            _systemStatus = systemStatus;
            SetDigitalOut(systemStatus);
        }

        public SystemStatusEnum GetStatus()
        {
            return _systemStatus;
        }

        public void AcknowledgeAdditionalSignal()
        {
            if (!IsInitialized)
            {
                return;
            }

            // Only the acoustic output is switched off. The next SetStatus turns it on again if
            // AdditionalSignalActivated is still true and its mask matches.
            WriteDigitalOut(AcousticSignalDigitalOutConfiguration, false);
        }
        
        /// <summary>
        /// Re-evaluates all six outputs from scratch on every call, so repeating a status rewrites
        /// the same values.
        /// </summary>
        private void SetDigitalOut(SystemStatusEnum systemStatus)
        {
            SetDigitalOut(WhiteSignalDigitalOutConfiguration, WhiteSignallingStatus, systemStatus);
            SetDigitalOut(BlueSignalDigitalOutConfiguration, BlueSignallingStatus, systemStatus);
            SetDigitalOut(GreenSignalDigitalOutConfiguration, GreenSignallingStatus, systemStatus);
            SetDigitalOut(YellowSignalDigitalOutConfiguration, YellowSignallingStatus, systemStatus);
            SetDigitalOut(RedSignalDigitalOutConfiguration, RedSignallingStatus, systemStatus);
            // With the flag cleared, the acoustic output is forced off regardless of
            // AcousticSignallingStatus.
            if (AdditionalSignalActivated)
            {
                SetDigitalOut(AcousticSignalDigitalOutConfiguration, AcousticSignallingStatus, systemStatus);
            }
            else
            {
                WriteDigitalOut(AcousticSignalDigitalOutConfiguration, false);
            }
        }

        private void SetDigitalOut(DigitalOutConfiguration digitalOut, SystemStatusEnum status, SystemStatusEnum systemStatus)
        {
            // An output is on when its mask and the status share at least one flag. Example: mask
            // WarningLimit|ErrorLimit ANDed with status ErrorLimit leaves ErrorLimit, so the
            // output turns on; a status sharing no flag with the mask turns it off.
            var on = (status & systemStatus) != SystemStatusEnum.None;
            WriteDigitalOut(digitalOut, on);
        }

        private void WriteDigitalOut(DigitalOutConfiguration digitalOutConfiguration, bool value)
        {
            // Null configurations are ignored, and write errors are logged under Name and
            // swallowed, so the remaining outputs are still written.
            try
            {
                digitalOutConfiguration?.SetDigitalOut(value);
            }
            catch (Exception ex)
            {
                Logger.Error(Name,
                    $"Error writing digital out: {ex.GetWellFormatedExceptionTree()}");
            }
        }
    }
}
