/*
 * Models a continuous lamp that is switched by hand. Instead of driving hardware, a switch raises
 * ManualLampStateChanged with a localized title and a message carrying the lamp's Name, so a
 * subscriber can prompt the operator. The shutter and timing properties are hidden and default to
 * zero or false. CheckSwitchingState keeps the runtime state Undefined until a switch has been
 * announced to the current set of subscribers, then falls back to the base check. The lamp type
 * also selects the wavelength range returned by automatic range detection.
 */
using System;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Core
{
    [ComposableType(ComposableKind.SpectrometerContinuousLamp, "Manual", "Manually controlled lamp")]
    public class ManualContinuousLamp : SpectralContinuousLampBase, IManualLampControl
    {
        #region Properties

        [Property("LampHwType", "Lamp Type", "Hardware Reference", "LampType_Description",
            LampTypeContinousManual.Unspecified, IsVisible = true)]
        public LampTypeContinousManual Type { get; set; }

        [Property("hasshutter", "Shutter available", "Hardware Reference", "Does lamp have a shutter", false,
            IsVisible = false)]
        public override bool LampHasShutter { get; set; }

        [Property("lampswitchondelay", "Lamp switch on delay in ms", "Switching times", "Switching time in milliseconds",
            (uint)0, IsVisible = false)]
        public override uint LampSwitchOnDelay { get; set; }

        [Property("lampswitchoffdelay", "Lamp switch off delay in ms", "Switching times",
            "Switching time in milliseconds", (uint)0, IsVisible = false)]
        public override uint LampSwitchOffDelay { get; set; }

        [Property("shutteropendelay", "Shutter open delay in ms", "Switching times", "Switching time in milliseconds",
            (uint)0, IsVisible = false)]
        public override uint ShutterOpenDelay { get; set; }

        [Property("shutterclosedelay", "Shutter close delay in ms", "Switching times",
            "Switching time in milliseconds", (uint)0, IsVisible = false)]
        public override uint ShutterCloseDelay { get; set; }

        [Property("initopensmeasuringbeam", "Default state (open/on)", "Hardware Reference",
            "Is measuring beam open after initialization", false, IsVisible = false)]
        public override bool InitOpensMeasuringbeam { get; set; }


        /// <summary>
        /// Converts between the two enums by their numeric values.
        /// </summary>
        public override AutoWaveRangeDetection.LampType LampType => (AutoWaveRangeDetection.LampType)Type;

        #endregion

        #region event

        /// <summary>
        /// Set once SwitchLamp has actually raised the event; PostSubcomponentsInit resets it.
        /// </summary>
        private bool _firstRealSwitchWasDone;

        /// <summary>
        /// Holds the subscriber delegate last seen by CheckSwitchingState. Delegates compare by
        /// their invocation lists, so any subscribe or unsubscribe makes the current one differ.
        /// </summary>
        private EventHandler<ManualLampStateChangedEventArgs> _oldManualLampStateChanged;

        public event EventHandler<ManualLampStateChangedEventArgs> ManualLampStateChanged
        {
            add
            {
                // Ignores a handler that is already subscribed; remove is not guarded.
                if (_manualLampStateChanged == null || !_manualLampStateChanged.GetInvocationList().Contains(value))
                {
                    _manualLampStateChanged += value;
                }
            }
            remove
            {
                _manualLampStateChanged -= value;
            }
        }

        #endregion

        #region events

        private event EventHandler<ManualLampStateChangedEventArgs> _manualLampStateChanged;

        #endregion

        #region public members

        /// <summary>
        /// Does not call the base hook, and resets the state so checks report Undefined until a
        /// real switch happens.
        /// </summary>
        public override bool PostSubcomponentsInit()
        {
            RuntimeState = SpectralContinuousLampRuntimeState.Undefined;
            _firstRealSwitchWasDone = false;

            return true;
        }

        #endregion

        #region protected members

        protected override void SwitchLamp(bool openMeasuringBeam, bool switchLamp, bool switchShutter)
        {
            // With no subscribers nothing is announced and the flag stays false.
            if (switchLamp | switchShutter)
            {
                if (_manualLampStateChanged != null)
                {
                    var title = openMeasuringBeam ? "ManualLampStateOnDialogTitle".Localize() : "ManualLampStateOffDialogTitle".Localize();
                    var displayMessage = string.Format(openMeasuringBeam ? "ManualLampStateOnDialogMessage".Localize() : "ManualLampStateOffDialogMessage".Localize(), Name);

                    // The last argument is passed as null.
                    _manualLampStateChanged(this, new ManualLampStateChangedEventArgs(openMeasuringBeam, title, displayMessage, null));

                    _firstRealSwitchWasDone = true;
                }
            }
        }

        protected override void CheckSwitchingState()
        {
            if (_manualLampStateChanged != null)
            {
                // The first check after a subscriber change stores the snapshot and reports
                // Undefined. Checks stay Undefined until SwitchLamp raises the event, and after
                // that, with the same subscribers, the base check runs.
                if (_manualLampStateChanged != _oldManualLampStateChanged || !_firstRealSwitchWasDone)
                {
                    _oldManualLampStateChanged = _manualLampStateChanged;
                    RuntimeState = SpectralContinuousLampRuntimeState.Undefined;
                }
                else
                {
                    base.CheckSwitchingState();
                }
            }
            else
            {
                base.CheckSwitchingState();
            }
        }

        #endregion

        /// <summary>
        /// Returns false with a range of 0 to 0 for an unspecified type. Otherwise it looks up the
        /// range by the type's numeric value and cooledNir, and always returns true.
        /// </summary>
        public override bool AutoRangeDetect(int rangeIndex, out double minWave, out double maxWave, bool cooledNir)
        {
            if (Type == LampTypeContinousManual.Unspecified)
            {
                minWave = 0;
                maxWave = 0;
                return false;
            }
            AutoWaveRangeDetection.GetLampRange(rangeIndex, (int)Type, out minWave, out maxWave, cooledNir);
            return true;
        }
    }
}
