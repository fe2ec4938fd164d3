using System;
using System.Linq;
using CALREFEN.Composables;
using CALREFEN.Common.Constants;
using CALREFEN.Driver.Core;


namespace CALREFEN.Driver.Callalia
{
    /// <summary>
    /// Class to encapsulate an arc lamp (controlled by a callalia
    /// spectrometer)
    /// </summary>
    [ComposableType(ComposableKind.SpectrometerContinuousLamp,
        "CALLALIA Lamp", "CALLALIA controlled lamp")]
    public class Tec5SpectrometerContinuousLamp :
		SpectralContinuousLampBase
    {
        /// <summary>
        /// Available frames
        /// </summary>
        [ComposableLink(ComposableKind.SpectrometerFrame,
            new string[] { "CALLALIA Frame USB", "CALLALIA Frame PCI", "CALLALIA Frame Ethernet",
            "CALLALIA Frame USB Legacy", "CALLALIA Frame PCI Legacy" })]
        public IComposableCollection<ITec5Frame> Frames { get; set; }

        /// <summary>
        /// Adapt switching behaviour to the logic 'low (0) is on'
        /// </summary>
        [Property("InvertSwitchingBehaviour", "Invert",
                  "Hardware Reference",
                  "Adapt switching behaviour", false)]
        public bool InvertSwitchingBehaviour { get; set; }

        /// <summary>
        /// Flag specifying whether this lamp has a shutter or not
        /// </summary>
        [Property("hasshutter", "Shutter available", "Hardware Reference",
                   "Does lamp have a shutter", false, IsVisible = false)]
        public override bool LampHasShutter { get; set; }

        /// <summary>
        /// Shutter open delay in ms
        /// </summary>
        [Property("shutteropendelay", "Shutter open delay in ms",
                  "Switching times", "Switching time in milliseconds", 100u,
                  IsVisible = false)]
        public override uint ShutterOpenDelay { get; set; }

        /// <summary>
        /// Shutter close delay in ms
        /// </summary>
        [Property("shutterclosedelay", "Shutter close delay in ms",
                  "Switching times", "Switching time in milliseconds", 100u,
                  IsVisible = false)]
        public override uint ShutterCloseDelay { get; set; }

        /// <summary>
        /// Index of the digital out, which is toggeled in switching;
        /// 1..3 (while 2 is default)
        /// </summary>
        [Property("IndexDO", "Index", "Hardware Reference",
                  "Index of digital out", 2u, 
                AvailableValues = new object[]{1u,2u,3u}, 
                EditorType = EditorType.SpinBox, IsVisible = false)]
        public UInt32 IndexDO { get; set; }

        /// <summary>
        /// Only the first linked frame is used; with no frame linked this yields null and any
        /// switch call fails on it.
        /// </summary>
        internal ITec5Frame Frame
        {
            get
            {
                return Frames.FirstOrDefault();
            }
        }

		#region SpectralContinuousLampBase implementation

        /// <summary>
        /// The lamp type (for automatic wavelength range)
        /// </summary>
        public override AutoWaveRangeDetection.LampType LampType
		{
			get
			{
				return  AutoWaveRangeDetection.LampType.Arc;
			}
		}

        /// <summary>
        /// Implementation of interface-defined method
        /// </summary>
        public override void PreSubcomponentsInit()
        {
			// Forced off before the base init runs, so a stored or configured shutter setting
			// never takes effect for this lamp.
			LampHasShutter = false; // this lamp class has no shutter
            base.PreSubcomponentsInit();
        }

        /// <summary>
        /// Implementation of interface-defined method
        /// </summary>
        public override bool PostSubcomponentsInit()
        {
            // Ready is set before the first switch so the base class accepts the initial switching
            // request.
            RuntimeState = SpectralContinuousLampRuntimeState.Ready;
			// The initial beam state comes from InitOpensMeasuringbeam; PostSubcomponentsInit
			// always reports success, whatever the write returns.
			FirstSwitch(InitOpensMeasuringbeam);
            return true;
        }

        /// <summary>
        /// switch the lamp
        /// </summary>
        /// <param name="openMeasuringBeam">Specifies whether lamp shall be switched on</param>
        /// <param name="switchLamp">switching the lamp - does not apply here</param>
        /// <param name="switchShutter">switching the shutter - does not apply here</param>
        protected override void SwitchLamp(bool openMeasuringBeam, bool switchLamp, bool switchShutter)
        {
            // Inversion happens before the output is chosen, so it applies the same way to all
            // three digital outputs.
            if (InvertSwitchingBehaviour)
				openMeasuringBeam = !openMeasuringBeam;

			switch (IndexDO)
			{
				case 1:
					Frame.WriteDigitalOut1(openMeasuringBeam);
					break;
				case 3:
					Frame.WriteDigitalOut3(openMeasuringBeam);
					break;
				// Any IndexDO other than 1 or 3, including 0 or out-of-range values, drives output
				// 2, matching the default of 2.
				default:
					Frame.WriteDigitalOut2(openMeasuringBeam);
					break;
			}
        }

        /// <summary>
        /// Implementation of interface defined method
        /// </summary>
        /// <returns>Success of refreshing the properties</returns>
        public override bool RefreshConfigurationProperties()
        {
            base.RefreshConfigurationProperties();
            // IndexDO is declared hidden and is only shown when ServiceMode is set.
            ShowConfigurationProperty(((IComposable)this).ComposableProperties, "IndexDO", ServiceMode);

            return true;
        }
		#endregion
    }
}
