using System;
using System.Linq;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Driver.Callalia
{
	/// <summary>
	/// This module class encapsulates a flash lamp driven by a callalia
	/// spectrometer.
	/// </summary>
    [ComposableType(ComposableKind.SpectrometerFlashLamp, "CALLALIA Flash Lamp",
        "CALLALIA controlled flash lamp")]
    public class Tec5SpectrometerFlashLamp :
		SpectralFlashLampBase
    {
        /// <summary>
        /// Available frames
        /// </summary>
        [ComposableLink(ComposableKind.SpectrometerFrame,
            new string[] { "CALLALIA Frame USB", "CALLALIA Frame PCI", "CALLALIA Frame Ethernet",
			"CALLALIA Frame USB Legacy", "CALLALIA Frame PCI Legacy" })]
        public IComposableCollection<ITec5Frame> Frames { get; set; }

        /// <summary>
        /// Only the first linked frame is used; with no frame linked this is null.
        /// </summary>
        private ITec5Frame Frame
        {
            get
            {
                return Frames.FirstOrDefault();
            }
        }

        /// <summary>
		/// Implementation of interface defined property
		/// </summary>
		public override AutoWaveRangeDetection.LampType LampType
		{
			get
			{
                return AutoWaveRangeDetection.LampType.FlashLamp;
			}
		}

        /// <summary>
        /// Flash in ms
        /// </summary>
        [Property("FlashInMs", "Flash in ms", "Hardware Reference",
                  "FlashInMs_Description", 50u, 1u, 5000u, IsVisible = true)]
        public uint FlashInMs { get; set; }

        /// <summary>
        /// Flash polarity
        /// </summary>
        [Property("FlashPolarity", "Flash polarity", "Hardware Reference",
                   "Flash polarity", true, IsVisible = true)]
        public bool FlashPolarity { get; set; }

        #region SpectralFlashLampBase implementation

        /// <summary>
        /// Implementation of interface-defined method
        /// </summary>
        public override void PreSubcomponentsInit()
        {
            // this flash lamp class can only do one flash per measurement step
            MaxFlashNumb = 1;
            // Set before the base init so the base sees the single-flash limit during its own
            // setup.
            base.PreSubcomponentsInit();
        }

        /// <summary>
        /// Implementation of interface-defined method
        /// </summary>
        /// <returns></returns>
        public override bool PostSubcomponentsInit()
        {
            // The base init is not called; the lamp starts out ignoring hardware triggers.
            RuntimeState = SpectralFlashLampRuntimeState.IgnoringHardwareTrigger;
            return true;
        }

        /// <summary>
        /// Implementation of interface-defined method
        /// </summary>
        public override void PreSubcomponentsDeInit()
        {
            RuntimeState = SpectralFlashLampRuntimeState.Unknown;
        }

        private SpectralFlashLampRuntimeState _runtimeState;

        public override SpectralFlashLampRuntimeState RuntimeState
        {
            get
            {
                // StartTriggerWait is reported once and then turns into StopTriggerWait on the
                // next read, so the wait state is consumed by its first observer.
                if (_runtimeState == SpectralFlashLampRuntimeState.StartTriggerWait)
                {
                    _runtimeState = SpectralFlashLampRuntimeState.StopTriggerWait;
                }
                return _runtimeState;
            }
            protected set
            {
                _runtimeState = value;
            }
        }

        public override void ResetMeasurement(Guid callerId)
        {
        }

        public override void PrepareMeasurement(Guid callerId)
        {
        }

        public override void StartMeasurement(Guid callerId)
        {
            if (!IsInitialized)
            {
                throw new NotInitializedException(UniqueID, "StartMeasurement", Name);
            }

            // Arms the frame with the current beam state, polarity and flash count; the flash
            // itself is fired by the hardware trigger.
            Frame.PrepareFlash(MeasuringBeamOpen, FlashPolarity, FlashNumb, false);
            RuntimeState = SpectralFlashLampRuntimeState.StartTriggerWait;
        }

        public override void StopMeasurement(Guid callerId)
        {
            RuntimeState = SpectralFlashLampRuntimeState.IgnoringHardwareTrigger;
        }

        /// <summary>
        /// Estimate how long it takes to run 'n' flashs (in ms)
        /// </summary>
        /// <param name="flashNumb">flash number</param>
        /// <returns>estimated time</returns>
        public override double Time4FlashsInMs(UInt64 flashNumb)
        {
            // A linear estimate with no fixed overhead, for example 3 flashes at 50 ms give 150
            // ms.
            return flashNumb * FlashInMs;
        }

        #endregion

        #region ISpectralFlashLamp implementation

        public override int LampState { get; protected set; }
		#endregion
	}
}
