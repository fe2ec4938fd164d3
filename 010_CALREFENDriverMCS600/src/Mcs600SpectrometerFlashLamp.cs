/*
 * Drives a flash lamp in one slot of a frame. Initialization validates the slot index and checks
 * that the slot's firmware string contains "BLX". It then builds a job parameter block and
 * transmits it through the frame. A measurement runs PrepareMeasurement (trigger registration and
 * parameter transmission), then StartMeasurement, then StopMeasurement. Single mode sends one
 * sequence; stream mode repeats bursts at StreamCycleIntervalMs. While streaming, parameter
 * transmission is suppressed until StopMeasurement, which restores single mode and retransmits. A
 * firmware 2.5 flag read at init lowers the burst count by one.
 */
using System;
using System.Linq;

using static CALREFEN.Driver.MCS600.EthspecOem;

using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver.Actions;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Driver.MCS600
{
    /// <summary>
    /// MCS600 flash lamp composable.
    /// </summary>
    [ComposableType(ComposableKind.SpectrometerFlashLamp, "MCS600 Flash Lamp")]
    public class Mcs600SpectrometerFlashLamp : SpectralFlashLampBase
    {
        /// <summary>
        /// Link: MCS600 frame.
        /// </summary>
        [ComposableLink(ComposableKind.SpectrometerFrame, new[] { "MCS600|CORONA PLUS Frame" })]
        public IComposableCollection<Mcs600SpectrometerFrame> Frames { get; set; }

        /// <summary>
        /// Allowed values are 0 to 4, checked in PreSubcomponentsInit. The index also selects this
        /// lamp's bit in the frame trigger mask.
        /// </summary>
        [Property("slotindex", "Slot Index", "Hardware Reference", "SlotIndex_Description",
            4u, IsVisible = false, EditorType = EditorType.InvalidIndex,
            AdjustedNumberOffset = +1)]
        public uint SlotIndex { get; set; }

        /// <summary>
        /// Default 50, range 10 to 5000. It is converted to microseconds as the burst delay and
        /// also drives Time4FlashsInMs.
        /// </summary>
        [Property("FlashInMs", "Flash in ms", "Hardware Reference", "FlashInMs_Description",
            50u, 10u, 5000u, IsVisible = true)]
        public uint FlashInMs { get; set; }

        /// <summary>
        /// Undefined disables AutoRangeDetect; any other value is cast directly to the
        /// auto-detection lamp type.
        /// </summary>
        [Property("LampHwType", "Lamp Type", "Hardware Reference", "LampType_Description",
            LampTypeFlash600.Undefined, IsVisible = true)]
        public LampTypeFlash600 Type { get; set; }

        /// <summary>
        /// When false, PreSubcomponentsInit raises MinFlashNumb to 2.
        /// </summary>
        [Property("AllowSingleFlash", "Allow single flash", "Hardware Reference", "AllowSingleFlash_Description", false, IsVisible = true)]
        public bool AllowSingleFlash { get; set; }

        internal Mcs600SpectrometerFrame Frame => Frames.FirstOrDefault();

        private SpectralFlashLampRuntimeState _runtimeState;

        public override SpectralFlashLampRuntimeState RuntimeState
        {
            get
            {
                // Reading the property has a side effect: the first read after StartMeasurement
                // turns Measuring into MeasurementComplete, which is what every later read
                // returns.
                if (_runtimeState == SpectralFlashLampRuntimeState.Measuring)
                {
                    //the Mcs600 sends no event when the measurement is complete, therefore we cannot set the runtime state 
                    //by using event anymore
                    _runtimeState = SpectralFlashLampRuntimeState.MeasurementComplete;
                }

                return _runtimeState;
            }
            protected set => _runtimeState = value;
        }

        public override int LampState { get; protected set; }

        /// <summary>
        /// True unless ReadMode is Stream when the measurement is prepared; TransmitPara uses it to
        /// choose period and sequence count.
        /// </summary>
        private bool IsSingleMeasurement
        {
            get;
            set;
        }

        public override AutoWaveRangeDetection.LampType LampType => (AutoWaveRangeDetection.LampType)Type;

        /// <inheritdoc />
        public override void PreSubcomponentsInit()
        {
            // The slot is validated before base initialization, so an index out of range never
            // reaches the frame.
            if (SlotIndex > 4)
            {
                throw new MissingObjectException(UniqueID, $"Invalid slot index for flash lamp", Name);
            }

            base.PreSubcomponentsInit();

            _isStreamMode = false;
            IsSingleMeasurement = true;

            if (!AllowSingleFlash)
            {
                // Requiring at least two flashes prevents single-flash measurements unless
                // AllowSingleFlash is set.
                MinFlashNumb = 2;
            }
        }

        /// <summary>
        /// One bit per slot, for example slot 3 gives 1 &lt;&lt; 3 = 8; it is registered with the
        /// frame only while the measuring beam is open.
        /// </summary>
        private uint _triggerMask;

        /// <inheritdoc />
        public override unsafe bool PostSubcomponentsInit()
        {
            RuntimeState = SpectralFlashLampRuntimeState.Uninitialized;

            if (!Frame.IsSlotAvailable(SlotIndex))
            {
                throw new MissingObjectException(UniqueID, $"Slot in frame not available for flash lamp", Name);
            }

            _triggerMask = 1u << (int)SlotIndex;

            _info = new slot_information_t();
            Frame.GetSlotInfo(SlotIndex, ref _info);

            // adapter for the error-bug in flash lamp adapter firmware version 2.5
            fixed (byte* ptrByte = _info.mcon_info.fw_version)
            {
                // True when the first two firmware version bytes are 2 and 5.
                _isflashFW2_5 = (*ptrByte == 0x02) && (*(ptrByte + 1) == 0x05);
            }

            // The comparison is case-insensitive because the firmware string is upper-cased first.
            if (!EthspecOem.GetFirmwareVersion(ref _info).ToUpper().Contains("BLX"))
            {
                throw new MissingObjectException(UniqueID, $"Slot does not contain flash lamp", Name);
            }

            // The flag is set before SetDefaultPara and TransmitPara, since both return false
            // without doing anything when uninitialized.
            IsInitialized = true;

            try
            {
                //the initialization is propagated by the frame
                SetDefaultPara();

                TransmitPara();
            }
            catch (Exception)
            {
                // On failure the flag is cleared and the exception rethrown, leaving RuntimeState
                // at Uninitialized.
                IsInitialized = false;
                throw;
            }

            RuntimeState = SpectralFlashLampRuntimeState.Ready;

            return true;
        }

        /// <inheritdoc />
        public override void PreSubcomponentsDeInit()
        {
            RuntimeState = SpectralFlashLampRuntimeState.Uninitialized;
        }

        /// <summary>
        /// Reused across transmissions: SetDefaultPara fills every field, and TransmitPara later
        /// overwrites burst_count, period and sequence_count.
        /// </summary>
        private job_param_t _para4eoSetJobParameters;
        private bool _isflashFW2_5;
        /// <summary>
        /// True from a stream-mode StartMeasurement until StopMeasurement; while set, TransmitPara
        /// sends nothing.
        /// </summary>
        private bool _isStreamMode;
        private slot_information_t _info;

        private bool SetDefaultPara()
        {
            if (!IsInitialized)
            {
                return false;
            }

            const bool intern = true;

            _para4eoSetJobParameters.type = 1;
            // For example, 50 ms becomes a 50000 µs burst delay and 25000 µs preparation on the
            // next line.
            _para4eoSetJobParameters.burst_delay = FlashInMs * 1000;    // ms -> us
            _para4eoSetJobParameters.pulse_width = 0;
            _para4eoSetJobParameters.burst_count = 1;
            _para4eoSetJobParameters.preparation = _para4eoSetJobParameters.burst_delay / 2;
            _para4eoSetJobParameters.period = 0;                // delay between start of bursts
            _para4eoSetJobParameters.sequence_count = 1;        // single sequence
            _para4eoSetJobParameters.trigger_mode = 1;
            _para4eoSetJobParameters.trigger_count = 0;
            _para4eoSetJobParameters.trigger_ignore = 0;
            _para4eoSetJobParameters.average_flag = 1;
            _para4eoSetJobParameters.transmit_order = 0;

            //we will use the flash lamp only as master on this frame
            Frame.ForceParameterTransmission2FlashLamp(this.SlotIndex);

            // The result is always true once initialized, since the transmission call above
            // returns nothing.
            return intern;
        }

        public override void ResetMeasurement(Guid callerId)
        {
            Frame.ResetTriggerMask(callerId);
        }

        public override void PrepareMeasurement(Guid callerId)
        {
            if (MeasuringBeamOpen)
            {
                // With the beam closed this lamp adds no trigger bit, and StartMeasurement also
                // skips the frame start.
                Frame.Register4Trigger(callerId, _triggerMask);
            }

            IsSingleMeasurement = ReadMode != ReadMode.Stream;

            // Parameters are resent for every measurement; if a stream is still marked active,
            // this call does nothing.
            TransmitPara();
        }

        public override void StartMeasurement(Guid callerId)
        {
            if (!IsInitialized)
            {
                throw new NotInitializedException(UniqueID, $"StartMeasurement", Name);
            }

            //see comment for SpectralFlashLampRuntimeState.Measuring in RuntimeState getter
            _isStreamMode = !IsSingleMeasurement;

            if (MeasuringBeamOpen)
            {
                Frame.StartMeasurement(callerId, false);
            }

            // Measuring is set even when the beam is closed; the first read of RuntimeState turns
            // it into MeasurementComplete.
            _runtimeState = SpectralFlashLampRuntimeState.Measuring;
        }

        public override void StopMeasurement(Guid callerId)
        {
            RuntimeState = SpectralFlashLampRuntimeState.Ready;

            // The flags are reset before TransmitPara, because it returns early while
            // _isStreamMode is still true.
            if (_isStreamMode)
            {
                _isStreamMode = false;
                IsSingleMeasurement = true;

                //this is only because of MCS600 firmware bug
                TransmitPara();
            }

            Frame.StopMeasurement(this.SlotIndex);
        }

        private bool TransmitPara()
        {
            if (!IsInitialized)
            {
                return false;
            }

            //when in stream mode we don't have to reset our parameters
            if (_isStreamMode)
            {
                return false;
            }

            _para4eoSetJobParameters.burst_count = FlashNumb;
            // The burst count is FlashNumb times Average. For example, 3 × 4 = 12, which becomes
            // 11 on firmware 2.5; a count of 1 is never reduced.
            _para4eoSetJobParameters.burst_count *= Average;
            if (_isflashFW2_5 && (_para4eoSetJobParameters.burst_count > 1))
            {
                _para4eoSetJobParameters.burst_count--;    // firmware 2.5 bug => hack
            }

            var cnt = StreamCycleCount > 0 ? (int)StreamCycleCount : 0;   // 0 == infinite

            // Stream mode with a 200 ms interval sends a period of 200000 µs and cnt sequences;
            // single mode sends period 0 and one sequence.
            _para4eoSetJobParameters.period = IsSingleMeasurement ? 0 : StreamCycleIntervalMs * 1000;   // ms -> us
            _para4eoSetJobParameters.sequence_count = IsSingleMeasurement ? 1 : (uint)cnt;

            // The frame's result is returned; false also comes back early when uninitialized or
            // streaming.
            return Frame.TransmitPara(SlotIndex, ref _para4eoSetJobParameters);
        }

        public override double Time4FlashsInMs(ulong flashNumb)
        {
            // For example, 10 flashes at 50 ms give 500 ms.
            return flashNumb * FlashInMs;
        }

        protected override void AdvertiseAndCheckInternal(IComposable composable)
        {
            // Another flash lamp or continuous lamp on the same frame and slot is a duplicate, but
            // only when both parent devices are enabled.
            if (composable is Mcs600SpectrometerFlashLamp mcs600SpectrometerFlashLamp)
            {
                if (Frame != mcs600SpectrometerFlashLamp.Frame)
                    return;

                if (SlotIndex == mcs600SpectrometerFlashLamp.SlotIndex &&
                    IsParentDeviceEnabled() && composable.IsParentDeviceEnabled())
                {
                    throw new DuplicateObjectException(UniqueID, composable.UniqueID,
                        "flash lamp", Name, composable.Name);

                }
            }

            if (composable is Mcs600SpectrometerContinuousLamp mcs600SpectrometerContinuousLamp)
            {
                if (Frame != mcs600SpectrometerContinuousLamp.Frame)
                    return;

                if (SlotIndex == mcs600SpectrometerContinuousLamp.SlotIndex &&
                    IsParentDeviceEnabled() && composable.IsParentDeviceEnabled())
                {
                    throw new DuplicateObjectException(UniqueID, composable.UniqueID,
                        "flash lamp", Name, composable.Name);

                }
            }
        }

        public override bool AutoRangeDetect(int rangeIndex, out double minWave, out double maxWave, bool cooledNir)
        {
            // Without a lamp type, no range is known: both bounds are 0 and false is returned.
            if (Type == LampTypeFlash600.Undefined)
            {
                minWave = 0;
                maxWave = 0;
                return false;
            }

            AutoWaveRangeDetection.GetLampRange(rangeIndex, (int)Type, out minWave, out maxWave, cooledNir);
            
            return true;
        }


        public override void WriteHardwareInfoToIni(IIniFileWrapper ini, string section)
        {
            // Restrict hardware info to active slots only
            if (_info.ident_info.device_present == 0)
                return;

            // All of these values come from the slot information read in PostSubcomponentsInit.
            ini.WriteIniValue(section, "Board-serial", EthspecOem.GetSerialIBM(_info));
            ini.WriteIniValue(section, "FW-version", EthspecOem.GetFirmwareVersion(ref _info));
            ini.WriteIniValue(section, "Logic-version", EthspecOem.GetLogicVersion(ref _info));
            ini.WriteIniValue(section, "Slot", SlotIndex.ToString());
            ini.WriteIniValue(section, "Descriptor", EthspecOem.GetLampDescriptor(ref _info));
        }
    }
}
