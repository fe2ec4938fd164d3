/*
 * Simulates a flash lamp plugged into a slot of a simulated spectrometer frame. Initialization
 * derives a one-bit trigger mask from the slot index. The measurement calls pass reset, trigger
 * registration and start on to the frame, the last two only while the measuring beam is open. The
 * runtime state reports a started measurement as finished on its next read, and flash duration is
 * a fixed 50 ms per flash. The duplicate check rejects two enabled lamps with the same slot on the
 * same frame.
 */
using System;
using System.Linq;

using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer.Centaurus;

using CALREFEN.Composables;
using CALREFEN.Composables.StatusValues;

using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Common.Logging;

namespace CALREFEN.Driver.Spectrometer.Simulation
{
    [ComposableType(ComposableKind.SpectrometerFlashLamp, "Simulation")]
    public class SimSpectrometerFlashLamp : SpectralFlashLampBase
    {
        #region Variables

        /// <summary>
        /// Runtime state backward field
        /// </summary>
        private SpectralFlashLampRuntimeState _runtimeState;
        /// <summary>
        /// Holds one bit for this lamp's slot and is passed to the frame when registering for a
        /// trigger.
        /// </summary>
        private ulong _triggerMask;

        #endregion

        #region Properties

        [Property("slotindex", "Slot Index", "Hardware Reference", "SlotIndex_Description", 4u, 1u, 10u, IsVisible = false, EditorType = EditorType.Range, AdjustedNumberOffset = 1)]
        public uint SlotIndex { get; set; }

        [Property("LampHwType", "Lamp Type", PropertyCategories.HardwareReference, "LampType_Description", LampTypeFlash600.Unspecified, IsVisible = true)]
        public LampTypeFlash600 Type { get; set; }

        [Property("AllowSingleFlash", "Allow single flash", PropertyCategories.HardwareReference, "AllowSingleFlash_Description", true, IsVisible = true)]
        public bool AllowSingleFlash { get; set; }

        [ComposableLink(ComposableKind.SpectrometerFrame, "Simulation")]
        public IComposableCollection<SimSpectrometerFrame> Frames { get; set; }

        #endregion

        #region Status values

        /// <summary>
        /// Reading the state completes a measurement: Measuring becomes Finished on the first get,
        /// so a poll after StartMeasurement sees Finished.
        /// </summary>
        public override SpectralFlashLampRuntimeState RuntimeState
        {
            get
            {
                if (_runtimeState == SpectralFlashLampRuntimeState.Measuring)
                {
                    _runtimeState = SpectralFlashLampRuntimeState.Finished;
                }

                return _runtimeState;
            }

            protected set
            {
                _runtimeState = value;
            }
        }

        public override int LampState { get; protected set; }

        #endregion

        private SimSpectrometerFrame Frame => Frames.First();

        #region Initialization

        /// <summary>
        /// Converts the configured lamp type by its numeric value.
        /// </summary>
        public override AutoWaveRangeDetection.LampType LampType => (AutoWaveRangeDetection.LampType)Type;

        public override void PreSubcomponentsInit()
        {
            base.PreSubcomponentsInit();

            if (!AllowSingleFlash)
            {
                // Without single-flash support, at least two flashes are required.
                MinFlashNumb = 2;
            }
        }

        public override bool PostSubcomponentsInit()
        {
            // Sets only the bit at SlotIndex; for example, slot 4 gives 1 << 4 = 16.
            _triggerMask = (uint) (1 << (int) SlotIndex);

            return true;
        }

        public override void PreSubcomponentsDeInit()
        {
        }

        #endregion

        #region Measurement

        public override void ResetMeasurement(Guid callerId)
        {
            Frame.ResetTriggerMask();
        }

        public override void PrepareMeasurement(Guid callerId)
        {
            if (MeasuringBeamOpen)
            {
                Frame.Register4Trigger(_triggerMask);
            }
        }

        public override void StartMeasurement(Guid callerId)
        {
            if (!IsInitialized)
            {
                throw new NotInitializedException(UniqueID, "StartMeasurment", Name);
            }

            if (MeasuringBeamOpen)
            {
                Frame.StartMeasurement();
            }
            
            // Set even when the beam is closed and the frame was not started.
            RuntimeState = SpectralFlashLampRuntimeState.Measuring;
        }

        public override void StopMeasurement(Guid callerId)
        {
            RuntimeState = SpectralFlashLampRuntimeState.Idle;
        }

        #endregion

        /// <summary>
        /// Fixed at 50 ms per flash, so 10 flashes take 500 ms.
        /// </summary>
        public override double Time4FlashsInMs(ulong flashNumb)
        {
            return flashNumb * 50;
        }

        #region Advertise & Check

        protected override void AdvertiseAndCheckInternal(IComposable composable)
        {
            var flashLamp = composable as SimSpectrometerFlashLamp;
            if (flashLamp == null)
            {
                return;
            }
            if (Frame != flashLamp.Frame)
            {
                return;
            }

            // Equal slots are an error only when both lamps' parent devices are enabled.
            if (SlotIndex == flashLamp.SlotIndex)
            {
                if (IsParentDeviceEnabled() && composable.IsParentDeviceEnabled())
                {
                    throw new DuplicateObjectException(UniqueID, composable.UniqueID, "flash lamp", Name, composable.Name);
                }
            }
        }

        #endregion

        public override bool AutoRangeDetect(int rangeIndex, out double minWave, out double maxWave, bool cooledNir)
        {
            // An unspecified lamp type has no known range, so both limits are set to 0 and false
            // is returned.
            if (Type == LampTypeFlash600.Unspecified)
            {
                minWave = 0;
                maxWave = 0;
                return false;
            }

            // The range is looked up by range index, lamp type value and cooled NIR flag.
            AutoWaveRangeDetection.GetLampRange(rangeIndex, (int)Type, out minWave, out maxWave, cooledNir);
            return true;
        }
    }
}
