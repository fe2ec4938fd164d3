namespace CALREFEN.Driver.Spectrometer.UserAction
{
    using System;
    using CALREFEN.Composables;
    using CALREFEN.Driver.Core;

    /// <summary>
    /// Provides the a manual lamp plugin behavior object.
    /// </summary>
    [ComposableType(ComposableKind.SpectrometerContinuousLamp, "Manual", "Manually controlled lamp")]
    public class ManualContinuousLamp : SpectralContinuousLampBase, IManualLampControl
    {
        /// <summary>
        /// Holds the handler list seen at the last CheckSwitchingState call, so a change in
        /// subscribers can be noticed once.
        /// </summary>
        private event EventHandler<ManualLampStateChangedEventArgs> _oldManualLampStateChanged;

        /// <summary>
        /// Gets or sets the type of the lamp.
        /// </summary>
        /// <value>
        /// The type of the lamp.
        /// </value>
        [Property("LampHwType", "Lamp Type", "Hardware Reference", "LampType_Description", LampTypeContinousManual.Unspecified, IsVisible = true)]
        public LampTypeContinousManual Type { get; set; }

        /// <summary>
        /// Gets or sets if a shutter is available.
        /// </summary>
        [Property("hasshutter", "Shutter available", "Hardware Reference", "Does lamp have a shutter", false, IsVisible = false)]
        public override bool LampHasShutter { get; set; }

        /// <summary>
        /// Gets or sets the lamp switch on delay in ms.
        /// </summary>
        /// <value>
        /// The lamp switch on delay.
        /// </value>
        [Property("lampswitchondelay", "Lamp switch on delay in ms", "Switching times", "Switching time in milliseconds", 0u, IsVisible = false)]
        public override UInt32 LampSwitchOnDelay { get; set; }

        /// <summary>
        /// Gets or sets the lamp switch off delay in ms.
        /// </summary>
        /// <value>
        /// The lamp switch off delay.
        /// </value>
        [Property("lampswitchoffdelay", "Lamp switch off delay in ms", "Switching times", "Switching time in milliseconds", 0u, IsVisible = false)]
        public override UInt32 LampSwitchOffDelay { get; set; }

        /// <summary>
        /// Gets or sets the shutter open delay in ms.
        /// </summary>
        /// <value>
        /// The shutter open delay.
        /// </value>
        [Property("shutteropendelay", "Shutter open delay in ms", "Switching times", "Switching time in milliseconds", 0u, IsVisible = false)]
        public override UInt32 ShutterOpenDelay { get; set; }

        /// <summary>
        /// Gets or sets the shutter close delay in ms.
        /// </summary>
        /// <value>
        /// The shutter close delay.
        /// </value>
        [Property("shutterclosedelay", "Shutter close delay in ms", "Switching times", "Switching time in milliseconds", 0u, IsVisible = false)]
        public override UInt32 ShutterCloseDelay { get; set; }

        /// <summary>
        /// Gets or sets if the beam is open after the initialization of the lamp.
        /// </summary>
        [Property("initopensmeasuringbeam", "Default state (open/on)", "Hardware Reference", "Is measuring beam open after initialization", false, IsVisible = false)]
        public override bool InitOpensMeasuringbeam { get; set; }

        /// <inheritdoc/>
        public event EventHandler<ManualLampStateChangedEventArgs> ManualLampStateChanged;

        /// <inheritdoc/>
        public override bool PostSubcomponentsInit()
        {
            //set to undefined at the end of init. In other cases the state gets updated with the first measurement. The manual selector needs a fresh state, if there is no new action from the UI.
            this.RuntimeState = SpectralContinuousLampRuntimeState.Undefined;
            // Always succeeds; the lamp has no hardware to initialise here.
            return true;
        }

        /// <inheritdoc/>
        protected override void SwitchLamp(bool openMeasuringBeam, bool switchLamp, bool switchShutter)
        {
            // Only raised when the lamp or the shutter actually has to change and someone listens;
            // the event carries the requested beam state for the operator.
            if ((switchLamp || switchShutter) && this.ManualLampStateChanged != null)
            {
                this.ManualLampStateChanged(this, new ManualLampStateChangedEventArgs(openMeasuringBeam));
            }
        }

        /// <inheritdoc/>
        protected override void CheckSwitchingState()
        {
            //lamps produce an event when the user changes the state of the lamp
            //as soon as this event happen the state should not be evaluated till the lamp has produced a first spectrum .. state will be undefined
            if (this.ManualLampStateChanged != null && this.ManualLampStateChanged != this._oldManualLampStateChanged)
            {
                // Remembering the current handlers makes the Undefined reset happen once per
                // subscriber change, after which the base check runs again.
                this._oldManualLampStateChanged = this.ManualLampStateChanged;
                this.RuntimeState = SpectralContinuousLampRuntimeState.Undefined;
            }
            else
            {
                // Without a new subscriber change, the normal switching-state evaluation of the
                // base class applies.
                base.CheckSwitchingState();
            }
        }

        /// <inheritdoc/>
        public override bool AutoRangeDetect(int rangeIndex, out double minWave, out double maxWave, bool cooledNir)
        {
            // A Type of 0 means no lamp type was chosen, so no range can be derived and both
            // limits are reported as 0.
            if ((int)this.Type == 0)
            {
                minWave = 0;
                maxWave = 0;
                return false;
            }
            else
            {
                // The lamp type is passed as its integer value to the range lookup.
                AutoWaveRangeDetection.GetLampRange(rangeIndex, (int)this.Type, out minWave, out maxWave, cooledNir);
                return true;
            }
        }
    }
}
