using System;
using CALREFEN.Common;
using CALREFEN.Common.Attributes;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Composables;

namespace CALREFEN.Driver
{
    /// <summary>
    /// Driver contract for a pulsed lamp that is both a lamp control and the timing source of a
    /// flash measurement.
    /// </summary>
    public interface ISpectralFlashLampControl : ILampControl
    {
        /// <summary>
        /// Number of flash measurements averaged into one result.
        /// </summary>
        uint Average { get; set; }
        /// <summary>
        /// Flashes per measurement; callers are expected to keep it between MinFlashNumb and
        /// MaxFlashNumb.
        /// </summary>
        uint FlashNumb { get; set; }
        uint MaxFlashNumb { get; }
        uint MinFlashNumb { get; }
        SpectralFlashLampRuntimeState RuntimeState { get; }
        ReadMode ReadMode { get; set; }
        /// <summary>
        /// Specifies the number of measuring cycles for a SpectrumStream (or DataStream)
        /// </summary>
        uint StreamCycleCount { get; set; }
        /// <summary>
        /// Specifies the pause time in ms between two measurement starts for a SpectrumStream (or DataStream)
        /// </summary>
        uint StreamCycleIntervalMs { get; set; }

        /// <summary>
        /// All four lifecycle calls take the same caller id so an implementation can tell which
        /// measurement unit issued the request.
        /// </summary>
        void ResetMeasurement(Guid callerId);
        void PrepareMeasurement(Guid callerId);

        [Usage(UsageDomains.Esc2000 | UsageDomains.Evo | UsageDomains.Xim, Tags = new[] { "CALREFEN", "Flexible" })]
        void StartMeasurement(Guid callerId);
        
        [Usage(UsageDomains.Esc2000 | UsageDomains.Evo | UsageDomains.Xim, Tags = new[] { "CALREFEN", "Flexible" })]
        void StopMeasurement(Guid callerId);

        /// <summary>
        /// This function calculates the time in ms after first flash, based on the internal period of the pulsed lamp (currently 300µs)
        /// </summary>
        /// <param name="flashNumb">the number of flashes</param>
        /// <returns>time in ms, which is flashNumb-1- times the flashperiod</returns>
        double Time4FlashsInMs(ulong flashNumb);
    }

    /// <summary>
    /// Lifecycle of one flash measurement, reported through RuntimeState.
    /// </summary>
    public enum SpectralFlashLampRuntimeState
    {
        Undefined,
        Idle,
        Measuring,
        Finished,
        // The lamp flashes without waiting for a hardware trigger.
        IgnoringHardwareTrigger,
        // Names drivers use for the states above.
        Unknown = Undefined,
        Uninitialized = Undefined,
        Ready = Idle,
        StopTriggerWait = Idle,
        StartTriggerWait = Measuring,
        MeasurementComplete = Finished
    }
}
