/*
 * Drives six signal-tower outputs (white, blue, green, yellow, red, acoustic) from a list of
 * linked signal configurations rather than fixed status masks. SetStatus stores the status and
 * calls Update. Update merges every configuration active for that status into one target, compares
 * it signal by signal with the last target in _effectiveConfiguration, and passes only the changed
 * signals to HandleSignal. HandleSignal switches an output off, turns it on steadily, or starts a
 * blink loop that reschedules itself, with its progress kept in _intervalStates. Replacing or
 * nulling a dictionary entry is what stops that output's loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using CALREFEN.Driver.Constants;

namespace CALREFEN.Driver.SystemStatus
{
    [ComposableType(ComposableKind.SystemStatusChannel, "DynamicSignalTowerSystemStatusChannel")]
    public class DynamicSignalTowerSystemStatusChannel : ParameterizableBase, ISystemStatusChannel
    {
        /// <summary>
        /// Last status passed to SetStatus after initialization; Update tests each signal
        /// configuration against it and GetStatus returns it.
        /// </summary>
        private SystemStatusEnum _systemStatus;

        public override string GenericRootName => "Dynamic Signal Tower";

        [Property("WhiteSignalDigitalOutConfiguration", "SignalTowerSystemStatusChannel.WhiteSignalDigitalOutConfiguration", "SignalTowerSystemStatusChannel.WhiteSignal", "SignalTowerSystemStatusChannel.WhiteSignalDigitalOutConfiguration_Description", EditorType = EditorType.ButtonInRowUsingDefaultCommand, SortOrder = 11)]
        public DigitalOutConfiguration WhiteSignalDigitalOutConfiguration { get; set; }

        [Property("WhitePosition", "SignalTowerSystemStatusChannel.WhitePosition", "SignalTowerSystemStatusChannel.WhiteSignal", "SignalTowerSystemStatusChannel.WhitePosition_Description", 1, SortOrder = 12, IsVisible = false)]
        public int WhitePosition { get; set; }

        [Property("BlueSignalDigitalOutConfiguration", "SignalTowerSystemStatusChannel.BlueSignalDigitalOutConfiguration", "SignalTowerSystemStatusChannel.BlueSignal", "SignalTowerSystemStatusChannel.BlueSignalDigitalOutConfiguration_Description", EditorType = EditorType.ButtonInRowUsingDefaultCommand, SortOrder = 21)]
        public DigitalOutConfiguration BlueSignalDigitalOutConfiguration { get; set; }

        [Property("BluePosition", "SignalTowerSystemStatusChannel.BluePosition", "SignalTowerSystemStatusChannel.BlueSignal", "SignalTowerSystemStatusChannel.BluePosition_Description", 2, SortOrder = 22, IsVisible = false)]
        public int BluePosition { get; set; }

        [Property("GreenSignalDigitalOutConfiguration", "SignalTowerSystemStatusChannel.GreenSignalDigitalOutConfiguration", "SignalTowerSystemStatusChannel.GreenSignal", "SignalTowerSystemStatusChannel.GreenSignalDigitalOutConfiguration_Description", EditorType = EditorType.ButtonInRowUsingDefaultCommand, SortOrder = 31)]
        public DigitalOutConfiguration GreenSignalDigitalOutConfiguration { get; set; }

        [Property("GreenPosition", "SignalTowerSystemStatusChannel.GreenPosition", "SignalTowerSystemStatusChannel.GreenSignal", "SignalTowerSystemStatusChannel.GreenPosition_Description", 3, SortOrder = 32, IsVisible = false)]
        public int GreenPosition { get; set; }

        [Property("YellowSignalDigitalOutConfiguration", "SignalTowerSystemStatusChannel.YellowSignalDigitalOutConfiguration", "SignalTowerSystemStatusChannel.YellowSignal", "SignalTowerSystemStatusChannel.YellowSignalDigitalOutConfiguration_Description", EditorType = EditorType.ButtonInRowUsingDefaultCommand, SortOrder = 41)]
        public DigitalOutConfiguration YellowSignalDigitalOutConfiguration { get; set; }

        [Property("YellowPosition", "SignalTowerSystemStatusChannel.YellowPosition", "SignalTowerSystemStatusChannel.YellowSignal", "SignalTowerSystemStatusChannel.YellowPosition_Description", 4, SortOrder = 42, IsVisible = false)]
        public int YellowPosition { get; set; }

        [Property("RedSignalDigitalOutConfiguration", "SignalTowerSystemStatusChannel.RedSignalDigitalOutConfiguration", "SignalTowerSystemStatusChannel.RedSignal", "SignalTowerSystemStatusChannel.RedSignalDigitalOutConfiguration_Description", EditorType = EditorType.ButtonInRowUsingDefaultCommand, SortOrder = 51)]
        public DigitalOutConfiguration RedSignalDigitalOutConfiguration { get; set; }

        [Property("RedPosition", "SignalTowerSystemStatusChannel.RedPosition", "SignalTowerSystemStatusChannel.RedSignal", "SignalTowerSystemStatusChannel.RedPosition_Description", 5, SortOrder = 52, IsVisible = false)]
        public int RedPosition { get; set; }

        [Property("AcousticSignalDigitalOutConfiguration", "SignalTowerSystemStatusChannel.AcousticSignalDigitalOutConfiguration", "SignalTowerSystemStatusChannel.AcousticSignal", "SignalTowerSystemStatusChannel.AcousticSignalDigitalOutConfiguration_Description", EditorType= EditorType.ButtonInRowUsingDefaultCommand, SortOrder = 61)]
        public DigitalOutConfiguration AcousticSignalDigitalOutConfiguration { get; set; }

        [Property("AccousticSignalPosition", "SignalTowerSystemStatusChannel.AccousticSignalPosition", "SignalTowerSystemStatusChannel.AcousticSignal", "SignalTowerSystemStatusChannel.AccousticSignalPosition_Description", 6, SortOrder = 62, IsVisible = false)]
        public int AccousticSignalPosition { get; set; }

        [ComposableLink(ComposableKind.DigitalOutputChannel, 1, 1, 5)]
        public ComposableCollection<IDigitalOutputChannel> DigitalOutputChannels { get; set; }

        [ComposableLink(ComposableKind.DynamicSignalTowerSignalConfiguration, 2, 0, 100)]
        public ComposableCollection<DynamicSignalTowerSignalConfiguration> SignalConfigurations { get; set; }

        public override void PreSubcomponentsInit()
        {
            // Starting from None gives GetStatus a defined value before the first accepted
            // SetStatus.
            _systemStatus = SystemStatusEnum.None;
        }

        public override bool PostSubcomponentsInit()
        {
            // Each configured output is bound to the linked DigitalOutputChannels; outputs left
            // null are skipped here and by every later write, since WriteDigitalOut and
            // HandleSignal ignore null configurations.
            WhiteSignalDigitalOutConfiguration?.SetChannel(DigitalOutputChannels);
            BlueSignalDigitalOutConfiguration?.SetChannel(DigitalOutputChannels);
            GreenSignalDigitalOutConfiguration?.SetChannel(DigitalOutputChannels);
            YellowSignalDigitalOutConfiguration?.SetChannel(DigitalOutputChannels);
            RedSignalDigitalOutConfiguration?.SetChannel(DigitalOutputChannels);
            AcousticSignalDigitalOutConfiguration?.SetChannel(DigitalOutputChannels);
            // Computes the outputs for the None status through Update, but SetStatus does nothing
            // while IsInitialized is false.
            SetStatus(SystemStatusEnum.None);
            return true;
        }

        public override void PreSubcomponentsDeInit()
        {
            // Held so no Update runs during teardown. Nulling every interval state makes each
            // pending blink tick return at its identity check instead of rewriting an output.
            // Resetting _effectiveConfiguration makes the next Update compare against a freshly
            // constructed configuration, the same starting point Update merges into.
            lock (_updateLock)
            {
                lock (_intervalStates)
                {
                    foreach (var key in _intervalStates.Keys.ToList())
                    {
                        _intervalStates[key] = null;
                    }
                }
                _effectiveConfiguration = new DynamicSignalTowerSignalConfiguration();
            }
            // The loops were stopped above, so once an output is driven off here no pending tick
            // can turn it back on before its channel is released.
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

        public bool AdditionalSignalActivated { get; set; }

        public void SetStatus(SystemStatusEnum systemStatus)
        {
            // Calls before initialization are dropped entirely, so the status is not even stored.
            if (!IsInitialized)
            {
                return;
            }

            _systemStatus = systemStatus;
            // Update runs on every call, even for an unchanged status; it only touches outputs
            // whose merged setting differs from the last one applied.
            Update();
        }

        public SystemStatusEnum GetStatus()
        {
            return _systemStatus;
        }

        public void AcknowledgeAdditionalSignal()
        {
          
        }

        /// <summary>
        /// Merge result of the previous Update. Each new merge is diffed against it, so unchanged
        /// signals keep their running blink loops and phase.
        /// </summary>
        private DynamicSignalTowerSignalConfiguration _effectiveConfiguration = new DynamicSignalTowerSignalConfiguration();
        /// <summary>
        /// One blink state per output configuration, sized for the six outputs. A null or replaced
        /// entry tells the loop for that output to stop at its next step. Guarded by locking the
        /// dictionary itself, separately from _updateLock.
        /// </summary>
        private readonly Dictionary<DigitalOutConfiguration, SignalIntervalState> _intervalStates = new Dictionary<DigitalOutConfiguration, SignalIntervalState>(6);
        /// <summary>
        /// Serializes Update with the teardown in PreSubcomponentsDeInit.
        /// </summary>
        private readonly object _updateLock = new object();

        private void Update()
        {
            lock (_updateLock)
            {
                // Without any configurations the outputs and _effectiveConfiguration are left
                // exactly as they are.
                if (SignalConfigurations == null || !SignalConfigurations.Any())
                {
                    return;
                }

                // A non-exclusive configuration only switches signals on, and a later one
                // overwrites the interval an earlier one set for the same signal. The first
                // exclusive configuration replaces all six signals at that point, further
                // exclusive ones are ignored, and non-exclusive ones after it still add their
                // signals. Example: active entries A (non-exclusive, red), B (exclusive, green)
                // and C (non-exclusive, yellow), in collection order, yield green and yellow
                // without red.
                var newConfiguration = new DynamicSignalTowerSignalConfiguration();
                var exclusiveUsed = false;
                foreach (var signalConfiguration in SignalConfigurations.Where(x => x.IsActive(_systemStatus)))
                {
                    if (!signalConfiguration.IsExclusive)
                    {
                        if (signalConfiguration.WhiteSignalActivated)
                        {
                            newConfiguration.WhiteSignalActivated = true;
                            newConfiguration.WhiteSignalInterval = signalConfiguration.WhiteSignalInterval;
                        }
                        if (signalConfiguration.BlueSignalActivated)
                        {
                            newConfiguration.BlueSignalActivated = true;
                            newConfiguration.BlueSignalInterval = signalConfiguration.BlueSignalInterval;
                        }
                        if (signalConfiguration.GreenSignalActivated)
                        {
                            newConfiguration.GreenSignalActivated = true;
                            newConfiguration.GreenSignalInterval = signalConfiguration.GreenSignalInterval;
                        }
                        if (signalConfiguration.YellowSignalActivated)
                        {
                            newConfiguration.YellowSignalActivated = true;
                            newConfiguration.YellowSignalInterval = signalConfiguration.YellowSignalInterval;
                        }
                        if (signalConfiguration.RedSignalActivated)
                        {
                            newConfiguration.RedSignalActivated = true;
                            newConfiguration.RedSignalInterval = signalConfiguration.RedSignalInterval;
                        }
                        if (signalConfiguration.AcousticSignalActivated)
                        {
                            newConfiguration.AcousticSignalActivated = true;
                            newConfiguration.AcousticSignalInterval = signalConfiguration.AcousticSignalInterval;
                        }
                    }
                    else if (!exclusiveUsed)
                    {
                        exclusiveUsed = true;
                        newConfiguration.WhiteSignalActivated = signalConfiguration.WhiteSignalActivated;
                        newConfiguration.WhiteSignalInterval = signalConfiguration.WhiteSignalInterval;
                        newConfiguration.BlueSignalActivated = signalConfiguration.BlueSignalActivated;
                        newConfiguration.BlueSignalInterval = signalConfiguration.BlueSignalInterval;
                        newConfiguration.GreenSignalActivated = signalConfiguration.GreenSignalActivated;
                        newConfiguration.GreenSignalInterval = signalConfiguration.GreenSignalInterval;
                        newConfiguration.YellowSignalActivated = signalConfiguration.YellowSignalActivated;
                        newConfiguration.YellowSignalInterval = signalConfiguration.YellowSignalInterval;
                        newConfiguration.RedSignalActivated = signalConfiguration.RedSignalActivated;
                        newConfiguration.RedSignalInterval = signalConfiguration.RedSignalInterval;
                        newConfiguration.AcousticSignalActivated = signalConfiguration.AcousticSignalActivated;
                        newConfiguration.AcousticSignalInterval = signalConfiguration.AcousticSignalInterval;
                    }
                }

                // Only signals whose activation or interval changed are handled again; handling
                // restarts the blink pattern from its first step.
                if (newConfiguration.WhiteSignalActivated != _effectiveConfiguration.WhiteSignalActivated
                    || newConfiguration.WhiteSignalInterval != _effectiveConfiguration.WhiteSignalInterval)
                {
                    HandleSignal(WhiteSignalDigitalOutConfiguration, newConfiguration.WhiteSignalActivated, newConfiguration.WhiteSignalInterval);
                }
                if (newConfiguration.BlueSignalActivated != _effectiveConfiguration.BlueSignalActivated
                    || newConfiguration.BlueSignalInterval != _effectiveConfiguration.BlueSignalInterval)
                {
                    HandleSignal(BlueSignalDigitalOutConfiguration, newConfiguration.BlueSignalActivated, newConfiguration.BlueSignalInterval);
                }
                if (newConfiguration.GreenSignalActivated != _effectiveConfiguration.GreenSignalActivated
                    || newConfiguration.GreenSignalInterval != _effectiveConfiguration.GreenSignalInterval)
                {
                    HandleSignal(GreenSignalDigitalOutConfiguration, newConfiguration.GreenSignalActivated, newConfiguration.GreenSignalInterval);
                }
                if (newConfiguration.YellowSignalActivated != _effectiveConfiguration.YellowSignalActivated
                    || newConfiguration.YellowSignalInterval != _effectiveConfiguration.YellowSignalInterval)
                {
                    HandleSignal(YellowSignalDigitalOutConfiguration, newConfiguration.YellowSignalActivated, newConfiguration.YellowSignalInterval);
                }
                if (newConfiguration.RedSignalActivated != _effectiveConfiguration.RedSignalActivated
                    || newConfiguration.RedSignalInterval != _effectiveConfiguration.RedSignalInterval)
                {
                    HandleSignal(RedSignalDigitalOutConfiguration, newConfiguration.RedSignalActivated, newConfiguration.RedSignalInterval);
                }
                if (newConfiguration.AcousticSignalActivated != _effectiveConfiguration.AcousticSignalActivated
                    || newConfiguration.AcousticSignalInterval != _effectiveConfiguration.AcousticSignalInterval)
                {
                    HandleSignal(AcousticSignalDigitalOutConfiguration, newConfiguration.AcousticSignalActivated, newConfiguration.AcousticSignalInterval);
                }

                // Stored inside the lock after all six signals are handled, so the next Update
                // diffs against this merge result.
                _effectiveConfiguration = newConfiguration;
            }
        }

        internal void HandleSignal(DigitalOutConfiguration digitalOutConfiguration, bool value, uint[] signalInterval)
        {
            // Outputs without a configuration have nothing to drive and no interval state.
            if (digitalOutConfiguration == null)
            {
                return;
            }

            // Any running blink loop for this output is cancelled first by nulling its state, so
            // an off, steady or new blink setting never competes with an old loop.
            lock (_intervalStates)
            {
                _intervalStates[digitalOutConfiguration] = null;
            }

            if (!value)
            {
                WriteDigitalOut(digitalOutConfiguration, false);
                return;
            }

            // A null interval or one of only zeros means steady on. This check also guarantees a
            // started loop has at least one non-zero entry, which the zero-skipping loop in
            // HandleSignalInterval needs in order to end.
            if (signalInterval == null
                || signalInterval.All(x => x == 0))
            {
                WriteDigitalOut(digitalOutConfiguration, true);
                return;
            }

            lock (_intervalStates)
            {
                var intervalState = new SignalIntervalState()
                {
                    DigitalOutConfiguration = digitalOutConfiguration,
                    SignalInterval = signalInterval
                };
                // The state must be registered before HandleSignalInterval runs, because its first
                // step checks that it is still the registered state. The lock taken there is on
                // the same object, and this thread simply re-enters it.
                _intervalStates[digitalOutConfiguration] = intervalState;
                HandleSignalInterval(intervalState);
            }
        }

        /// <summary>
        /// Blink progress for one output. Index counts steps; even steps drive the output on and
        /// odd steps off. EffectiveInterval is the current step's duration in milliseconds, cycling
        /// through SignalInterval.
        /// </summary>
        private class SignalIntervalState
        {
            public DigitalOutConfiguration DigitalOutConfiguration { get; set; }

            public uint[] SignalInterval { private get; set; }

            public int Index { get; set; }

            /// <summary>
            /// Index wraps through the array; for example, with {500, 250}, Index 2 reads entry 0
            /// again.
            /// </summary>
            public uint EffectiveInterval => SignalInterval[Index % SignalInterval.Length];
        }

        /// <summary>
        /// Runs one blink step and schedules the next. Under the lock it exits if this state is no
        /// longer registered, skips zero-length entries, and writes the output. It then waits the
        /// current entry's duration on a task-pool task and calls itself again. Example: {500, 250}
        /// gives on for 500 ms, off for 250 ms, repeating.
        /// </summary>
        private void HandleSignalInterval(SignalIntervalState intervalState)
        {
            lock (_intervalStates)
            {
                if (_intervalStates[intervalState.DigitalOutConfiguration] != intervalState)
                {
                    return;
                }
                // Skipping a zero entry also moves the on/off parity on. With {400, 0, 200} the
                // output is on for 400 ms, on again for 200 ms, then off for 400 ms and off for
                // 200 ms, so odd-length patterns invert every other cycle.
                while (intervalState.EffectiveInterval == 0)
                {
                    intervalState.Index++;
                }
                WriteDigitalOut(intervalState.DigitalOutConfiguration, intervalState.Index % 2 == 0);
            }
            // Reading the delay and advancing Index happen outside the lock. No other code changes
            // a state object after it is created, and a state replaced meanwhile is caught by the
            // identity check on the next step.
            var delay = (int)intervalState.EffectiveInterval;
            intervalState.Index++;
            // The scheduled task is not awaited, so the loop runs independently of the caller and
            // stops when a later step finds its state no longer registered.
            Task.Factory.StartNew(async () =>
            {
                await Task.Delay(delay);
                HandleSignalInterval(intervalState);
            });
        }

        private void WriteDigitalOut(DigitalOutConfiguration digitalOutConfiguration, bool value)
        {
            // Write failures are logged under the channel Name and swallowed, so one failing
            // output neither stops the remaining writes nor breaks a running blink loop.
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
