/*
 * Abstract base for continuous lamps that open or close the measuring beam by switching the lamp,
 * a shutter or both, with settling time tracked in software. Switch takes target 1 (open) or 0
 * (closed) from MeasuringBeamOpen, asks CheckSwitchingParameters which parts to drive and how long
 * to wait, hands the hardware work to the derived SwitchLamp and marks the lamp Switching until a
 * computed end tick. The RuntimeState and LampState getters call CheckSwitchingState, which turns
 * the state Stable and copies the destination once that tick has passed. FirstSwitch performs the
 * initial switch, and PowerOn and PowerOff drive the lamp alone and drop the switching history.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common.Reflection;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Driver.Core
{
    public abstract class SpectralContinuousLampBase : ParameterizableBase, ISpectralContinuousLampControl
    {
        /// <summary>
        /// True only while FirstSwitch runs Switch: it lets Switch and PowerOnOff run before
        /// IsInitialized, makes CheckSwitchingParameters drive lamp and shutter together, and keeps
        /// CheckSwitchingState from declaring the lamp stable.
        /// </summary>
        protected bool _isInitializing;

        protected SpectralContinuousLampBase()
        {
            MeasuringBeamOpen = false;
            RuntimeState = SpectralContinuousLampRuntimeState.Undefined;
            _isInitializing = false;
            // Sets LampState to -1, so neither target 0 nor 1 matches it until a switch has
            // settled.
            ResetState();
            FirstSwitchDoneByAntiSolarization = false;
        }

        #region private classes

        /// <summary>
        /// Lamp type codes for 600-series continuous lamps; the numbers are not in declaration
        /// order, the first eleven members match LampTypeContinousManual in name and number, and
        /// NoBlx shares 0 with Unspecified, so a stored 0 cannot tell the two apart.
        /// </summary>
        [ReflectionKnownType]
        public enum LampTypeContinous600
        {
            [LocalizedDescription("LampUnknown")]
            Unspecified = 0,

            [LocalizedDescription("CLH 600")]
            CLH600 = 1,

            [LocalizedDescription("CLH 600 F")]
            CLH600F = 2,

            [LocalizedDescription("CLD 600")]
            CLD600 = 3,

            [LocalizedDescription("CLD 600 w/o filter")]
            CLD600WOF = 13,

            [LocalizedDescription("CLH & CLD")]
            CLH_CLD = 11,

            [LocalizedDescription("CLH 606/A")]
            CLH606A = 4,

            [LocalizedDescription("CLH 606 F")]
            CLH606F = 5,

            [LocalizedDescription("OFR-d8/OMK")]
            OFRd8OMK = 6,

            [LocalizedDescription("OFR 104|155")]
            OFR104 = 7,

            [LocalizedDescription("OFR 104|155 LED")]
            OFR104LED = 8,

            [LocalizedDescription("Armor lamp")]
            ArmorLamp = 20,

            [LocalizedDescription("InAl doped")]
            InAlDoped = 21,

            [LocalizedDescription("PelbeVel additional")]
            PelbeVelAdditional = 22,

            [LocalizedDescription("Dual beam")]
            DualBeam = 23,

            [LocalizedDescription("Type 5 with shutter")]
            Type5_WithShutter = 24,

            [LocalizedDescription("Type 1 without shutter")]
            Type1_WithoutShutter = 25,

            [LocalizedDescription("Halogen 10 W, 10000 h, 95 % nominal")]
            Halogen10W_10000h_95pct_nom = 26,

            // No BLX lamp fitted.
            [LocalizedDescription("LampUnknown")]
            NoBlx = Unspecified
        }

        [ReflectionKnownType]
        public enum LampTypeContinousManual
        {
            [LocalizedDescription("LampUnknown")]
            Unspecified = 0,

            [LocalizedDescription("CLH 600, Tungsten-Halogen")]
            CLH600 = 1,

            [LocalizedDescription("CLH 600 F, CLH 600 PelbeVel")]
            CLH600F = 2,

            [LocalizedDescription("CLD 600")]
            CLD600 = 3,

            [LocalizedDescription("CLD 600 w/o filter")]
            CLD600WOF = 13,

            [LocalizedDescription("CLH & CLD")]
            CLH_CLD = 11,

            [LocalizedDescription("CLH 606/A, CLH 606 PelbeVel")]
            CLH606A = 4,

            [LocalizedDescription("CLH 606 F")]
            CLH606F = 5,

            [LocalizedDescription("OFR-d8/OMK")]
            OFRd8OMK = 6,

            [LocalizedDescription("OFR 104|155")]
            OFR104 = 7,

            [LocalizedDescription("OFR 104|155 LED")]
            OFR104LED = 8
        }

        /// <summary>
        /// Here 2 is CLHBLUE while in the 600 and manual enums 2 is CLH600F, so a number only has
        /// meaning together with its enum type.
        /// </summary>
        [ReflectionKnownType]
        public enum LampTypeContinousCLH711
        {
            [LocalizedDescription("LampUnknown")]
            Unspecified = 0,

            [LocalizedDescription("Tungsten-Halogen")]
            CLH = 1,

            [LocalizedDescription("CLH blue enhanced")]
            CLHBLUE = 2
        }

        /// <summary>
        /// OFR104 and OFR104LED keep the numbers 7 and 8 of the other enums; CombinedMuxLampA10 and
        /// CombinedMuxLampA10c are the same values as 14 and 15, while A10c is the separate value
        /// 16.
        /// </summary>
        [ReflectionKnownType]
        public enum LampTypeContinousCen
        {
            [LocalizedDescription("LampUnknown")]
            Unspecified = 0,

            [LocalizedDescription("Tungsten-Halogen")]
            CLH = 1,

            [LocalizedDescription("OFR-A8A10")]
            OFRA10 = 14,

            [LocalizedDescription("OFR 104|155")]
            OFR104 = 7,

            [LocalizedDescription("OFR 104|155 LED")]
            OFR104LED = 8,

            [LocalizedDescription("OFR A10c")]
            OFRA10c = 15,
            // Names callers use for the members above; the A10 lamps sit in the multiplexer.
            [LocalizedDescription("OFR-A8A10")]
            CombinedMuxLampA10 = OFRA10,
            [LocalizedDescription("OFR A10c")]
            CombinedMuxLampA10c = OFRA10c,
            // The older A10 lamp type that CenSpectrometerContinuousLampA10 stores as OFRA10: a value
            // of its own, so that the OFRA10c type the A10c devices set is kept.
            [LocalizedDescription("OFR-A8A10")]
            A10c = 16
        }

        /// <summary>
        /// Uses 2 and 4 for the PelbeVel CLH 600 and CLH 606, the numbers CLH600F and CLH606A carry
        /// in the 600 and manual enums; LampType_Continous_Off is the same value as Unspecified.
        /// </summary>
        [ReflectionKnownType]
        public enum LampTypeContinousGarmerio
        {
            [LocalizedDescription("LampUnknown")]
            Unspecified = 0,

            [LocalizedDescription("CLH 600 PelbeVel")]
            CLH600 = 2,

            [LocalizedDescription("CLH 606 PelbeVel")]
            CLH606 = 4,

            // The lamp is switched off, no type set.
            [LocalizedDescription("LampUnknown")]
            LampType_Continous_Off = Unspecified
        }

        #endregion private classes

        #region private fields

        private SpectralContinuousLampRuntimeState _runtimeState;
        /// <summary>
        /// -1 after ResetState; otherwise 0 (closed) or 1 (open), copied from the destination when
        /// a switch settles.
        /// </summary>
        private int _lampState;
        /// <summary>
        /// UTC tick at which the current switch counts as settled, compared with
        /// CalrefenDateTime.UtcNow.Ticks.
        /// </summary>
        private long _switchingEndTimeInTicks;
        /// <summary>
        /// Set once CheckSwitchingState has seen a started switch settle; until then a shutter
        /// switch can only extend the end tick and no extended delay is applied.
        /// </summary>
        private bool _firstSwitchEnded;
        /// <summary>
        /// Set by Switch before calling SwitchLamp and cleared by ResetState and PowerOnOff; while
        /// false, the next switch drives lamp and shutter together and CheckSwitchingState marks
        /// nothing stable.
        /// </summary>
        private bool _firstSwitchStarted;
        /// <summary>
        /// Target of the last Switch, copied into LampState when the switch settles.
        /// </summary>
        private int _switchingDestinationLampState;

        #endregion private fields

        #region public properties

        public abstract AutoWaveRangeDetection.LampType LampType { get; }

        public SpectralContinuousLampRuntimeState RuntimeState
        {
            get
            {
                // Reading the state resolves an elapsed switch first, so a switch whose end tick
                // has passed shows as Stable rather than Switching.
                CheckSwitchingState();
                return _runtimeState;
            }
            protected set
            {
                _runtimeState = value;
            }
        }

        public int LampState
        {
            get
            {
                CheckSwitchingState();
                return _lampState;
            }
            protected set
            {
                _lampState = value;
            }
        }

        public bool MeasuringBeamOpen { get; set; }

        public bool FirstSwitchDoneByAntiSolarization { get; set; }

        public DateTime? LastExtendedSwitchTimeUtc { get; protected set; }

        public bool ForceSwitching { get; set; }

        /// <summary>
        /// Fixed false for continuous lamps and hidden from the property list.
        /// </summary>
        [CALREFEN.Composables.Property("isflash", "Flash Lamp", "Hardware Reference", "Is lamp a flash lamp", false, IsVisible = false)]
        public bool LampIsFlash { get; set; } = false;

        [CALREFEN.Composables.Property("isswitchable", "Lamp switchable", "Hardware Reference", "Is lamp a switchable", true, IsVisible = false)]
        public virtual bool LampIsSwitchable { get; set; }

        [CALREFEN.Composables.Property("hasshutter", "Shutter available", "Hardware Reference", "Does lamp have a shutter", false)]
        public virtual bool LampHasShutter { get; set; }

        /// <summary>
        /// The attribute lists 60000 ms; Switch adds this delay to LastExtendedSwitchTimeUtc only
        /// after the first switch has ended.
        /// </summary>
        [CALREFEN.Composables.Property("LampSwitchExtendedDelay", "LampSwitchExtendedDelayMs", "Switching times", "LampSwitchExtendedDelayMs_Description", (uint)60000)]
        public virtual uint LampSwitchExtendedDelay { get; set; }

        [CALREFEN.Composables.Property("lampswitchondelay", "Lamp switch on delay in ms", "Switching times", "Switching time in milliseconds", (uint)1000)]
        public virtual uint LampSwitchOnDelay { get; set; }

        [CALREFEN.Composables.Property("lampswitchoffdelay", "Lamp switch off delay in ms", "Switching times", "Switching time in milliseconds", (uint)1000)]
        public virtual uint LampSwitchOffDelay { get; set; }

        [CALREFEN.Composables.Property("shutteropendelay", "Shutter open delay in ms", "Switching times", "Switching time in milliseconds", (uint)100)]
        public virtual uint ShutterOpenDelay { get; set; }

        [CALREFEN.Composables.Property("shutterclosedelay", "Shutter close delay in ms", "Switching times", "Switching time in milliseconds", (uint)100)]
        public virtual uint ShutterCloseDelay { get; set; }

        [CALREFEN.Composables.Property("initopensmeasuringbeam", "Default state (open/on)", "Hardware Reference", "Is measuring beam open after initialization", false)]
        public virtual bool InitOpensMeasuringbeam { get; set; }

        public virtual bool ManualControl { get; set; }

        #endregion public properties

        #region private methods

        /// <summary>
        /// Returns the lamp to an unknown state: LampState -1, Undefined, no first switch started
        /// or ended, and an end tick of now so no earlier deadline remains pending.
        /// </summary>
        protected void ResetState()
        {
            LampState = -1;
            RuntimeState = SpectralContinuousLampRuntimeState.Undefined;
            _firstSwitchStarted = false;
            _firstSwitchEnded = false;
            _switchingEndTimeInTicks = CalrefenDateTime.UtcNow.Ticks;
        }
        /// <summary>
        /// Collects the spectrometer devices this lamp is connected to as parent; if more than one
        /// of them has IsAllChildsEnabled after RemoveNonActiveProfiles, the lamp counts as shared
        /// and a SharedObjectException is thrown. Otherwise the switching state is reset, so the
        /// next switch acts as a first switch.
        /// </summary>
        public override void PreSubcomponentsInit()
        {
            List<ISpectrometerDevice> devicesConnectedToMe = new List<ISpectrometerDevice>();
            GetConnectedParentObjectsOfType<ISpectrometerDevice, ISpectrometerDevice>(this, devicesConnectedToMe);
            RemoveNonActiveProfiles(devicesConnectedToMe);
            if(devicesConnectedToMe.Count(dd => dd.IsAllChildsEnabled == true) > 1)
                throw new Exceptions.SharedObjectException(
                    devicesConnectedToMe[0].UniqueID,
                    devicesConnectedToMe[1].UniqueID,
                    $"lamp '{Name}'",
                    devicesConnectedToMe[0].Name,
                    devicesConnectedToMe[1].Name);

            ResetState();
        }

        /// <summary>
        /// Clears the anti-solarization flag so the next FirstSwitch switches again; the other
        /// switching fields stay until PreSubcomponentsInit resets them.
        /// </summary>
        public override void PreSubcomponentsDeInit()
        {
            FirstSwitchDoneByAntiSolarization = false;
            RuntimeState = SpectralContinuousLampRuntimeState.Undefined;
        }

        /// <summary>
        /// All three conditions are needed: the end tick has passed, no initial switch is running,
        /// and a switch has been started since the last reset or power change. Every state read
        /// repeats this, which changes nothing once the state is Stable.
        /// </summary>
        protected virtual void CheckSwitchingState()
        {
            if (CalrefenDateTime.UtcNow.Ticks >= _switchingEndTimeInTicks && !_isInitializing && _firstSwitchStarted)
            {
                RuntimeState = SpectralContinuousLampRuntimeState.Stable;
                LampState = _switchingDestinationLampState;
                _firstSwitchEnded = true;
            }
        }

        /// <summary>
        /// Works out how long a switch to value (0 closed, 1 open) takes and which parts SwitchLamp
        /// must drive. With a switchable lamp, a shutter and the listed defaults, opening gives a
        /// lamp time of 1000 ms and a shutter time of 100 ms.
        /// </summary>
        protected virtual void CheckSwitchingParameters(long value, out long delay, out bool switchLamp, out bool switchShutter)
        {
            long localDelay;
            long shutterDelay;
            switch (value)
            {
                case 0:
                    // For closing, a switchable lamp with a shutter takes LampSwitchOnDelay and
                    // one without a shutter LampSwitchOffDelay; a lamp that is not switchable adds
                    // no lamp time.
                    localDelay = LampIsSwitchable
                                                ? LampHasShutter
                                                      ? LampSwitchOnDelay
                                                      : LampSwitchOffDelay
                                                : 0;
                    shutterDelay = LampHasShutter
                                       ? ShutterCloseDelay
                                       : 0;
                    break;

                case 1:
                    localDelay = LampIsSwitchable
                                     ? LampSwitchOnDelay
                                     : 0;
                    shutterDelay = LampHasShutter
                                       ? ShutterOpenDelay
                                       : 0;
                    break;

                // Any other value gives no delay.
                default:
                    localDelay = 0;
                    shutterDelay = 0;
                    break;
            }

            switchLamp = false;
            switchShutter = false;
            // First switch: drive every part the lamp has and wait for the slower one, e.g.
            // max(1000, 100) = 1000 ms.
            if (_isInitializing || !_firstSwitchStarted)
            {
                delay = (localDelay > shutterDelay) == true ? localDelay : shutterDelay;
                switchLamp = LampIsSwitchable;
                switchShutter = LampHasShutter;
            }
            else if (LampHasShutter)
            {
                // Later switches with a shutter move only the shutter, e.g. for 100 ms, and leave
                // the lamp as it is.
                delay = shutterDelay;
                switchShutter = true;
            }
            else
            {
                // Later switches without a shutter drive the lamp; from Switch this branch is only
                // reached for a switchable lamp, since a lamp with neither part returns early
                // there.
                delay = localDelay;
                switchLamp = true;
            }
        }

        protected abstract void SwitchLamp(
            bool openMeasuringBeam, 
            bool switchLamp,
            bool switchShutter);

        #endregion private methods

        #region public methods

        /// <summary>
        /// Runs the initial switch to measuringBeamOpen unless anti-solarization has already done
        /// it, in which case the lamp is left as it is. _isInitializing is raised around Switch so
        /// it may run before IsInitialized, drives lamp and shutter together and sets a plain end
        /// tick.
        /// </summary>
        protected void FirstSwitch(bool measuringBeamOpen)
        {
            if (FirstSwitchDoneByAntiSolarization)
            {
                _isInitializing = false;
            }
            else
            {
                MeasuringBeamOpen = measuringBeamOpen;
                _isInitializing = true;
                _firstSwitchEnded = false;
                Switch();
                _isInitializing = false;
            }
        }

        /// <summary>
        /// Brings lamp or shutter to the state MeasuringBeamOpen asks for and starts the settling
        /// timer; callers read RuntimeState to learn when it is Stable.
        /// </summary>
        public void Switch()
        {
            if (!IsInitialized && !_isInitializing)
            {
                throw new NotInitializedException(UniqueID);
            }
            if (!LampIsSwitchable && !LampHasShutter)
            {
                return;
            }
            int targetLampState;

            targetLampState = MeasuringBeamOpen
                                  ? 1
                                  : 0;

            if (targetLampState != 0 && targetLampState != 1)
            {
                throw new ArgumentException("Only 0 or 1 supported");
            }

            // Reading RuntimeState and LampState here resolves an elapsed switch first;
            // ForceSwitching makes an already stable target switch again.
            if (RuntimeState == SpectralContinuousLampRuntimeState.Stable
                && LampState == targetLampState
                && !ForceSwitching)
            {
                // since lamp cannot be forcibly be switched no further switching is neccesary
                return;
            }
            // A pending switch to a different target is not waited for; it is replaced by the
            // switch below.
            if (RuntimeState == SpectralContinuousLampRuntimeState.Switching
                   && _switchingDestinationLampState == targetLampState)
            {
                // do nothing as we are asked to switch to the same state again
                return;
            }
            CheckSwitchingParameters(targetLampState, out long delay, out bool switchLamp, out bool switchShutter);
            // Set before SwitchLamp so CheckSwitchingState can settle this switch once its end
            // tick has passed.
            _firstSwitchStarted = true;
            SwitchLamp(targetLampState == 1, switchLamp, switchShutter);
            DateTime now = CalrefenDateTime.UtcNow;

            //extend only for shutter, since extended delay is not required for lamps.
            if (_firstSwitchEnded || !LampHasShutter || _isInitializing)
            {
                // delay is in milliseconds and TicksPerMillisecond is 10000, so 100 ms adds
                // 1,000,000 ticks.
                _switchingEndTimeInTicks = now.Ticks + delay * TimeSpan.TicksPerMillisecond;
            }
            else
            {
                // Before the first switch has ended, a later shutter switch keeps the older end
                // tick if that is later: a 1000 ms first switch at T and a 100 ms shutter switch
                // at T+50 ms leave the end at T+1000 ms.
                _switchingEndTimeInTicks = System.Math.Max(_switchingEndTimeInTicks, now.Ticks + delay * TimeSpan.TicksPerMillisecond);
            }


            // After the first switch has ended and with a non-zero LampSwitchExtendedDelay, this
            // lies that many milliseconds ahead; otherwise it is set 10 ms in the past.
            LastExtendedSwitchTimeUtc = now
                    + (_firstSwitchEnded && LampSwitchExtendedDelay > 0
                           ? TimeSpan.FromMilliseconds(LampSwitchExtendedDelay)
                           : TimeSpan.FromMilliseconds(-10));

            // Destination and Switching are set only after the hardware call, so if SwitchLamp
            // throws the previous destination and runtime state remain.
            _switchingDestinationLampState = targetLampState;
            RuntimeState = SpectralContinuousLampRuntimeState.Switching;
        }

        public void PowerOff()
        {
            PowerOnOff(false);
        }

        public void PowerOn()
        {
            PowerOnOff(true);
        }

        /// <summary>
        /// Drives only the lamp: LampHasShutter is set false for the duration of SwitchLamp so
        /// derived code sees no shutter, and the finally block restores it even if SwitchLamp
        /// throws.
        /// </summary>
        private void PowerOnOff(bool on)
        {
            if (!IsInitialized && !_isInitializing)
            {
                throw new NotInitializedException(UniqueID);
            }
            if (!LampIsSwitchable && !LampHasShutter)
            {
                return;
            }
            bool ignoreShutterParam = LampHasShutter;
            try
            {
                LampHasShutter = false;
                SwitchLamp(on, true, false);
            }
            finally
            {
                LampHasShutter = ignoreShutterParam;
            }

            // The state is unknown afterwards and _firstSwitchStarted is cleared, so the next
            // Switch acts as a first switch again, driving all parts with the longer delay.
            RuntimeState = SpectralContinuousLampRuntimeState.Undefined;
            _firstSwitchStarted = false;
        }

        /// <summary>
        /// Default: no wavelength range is detected, both outputs are 0 and false is returned;
        /// derived lamps may override.
        /// </summary>
        public virtual bool AutoRangeDetect(int rangeIndex, out double minWave, out double maxWave, bool cooledNir)
        {
            minWave = 0.0;
            maxWave = 0.0;
            return false;
        }

        #endregion public methods
    }
}
