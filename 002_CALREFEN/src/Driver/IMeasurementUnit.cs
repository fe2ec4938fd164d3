using CALREFEN.Composables;
using CALREFEN.Common.Data;
using CALREFEN.Common;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;

namespace CALREFEN.Driver
{
    /// <summary>
    /// A measurement unit with parameters, time stamps and external reference settings.
    /// </summary>
    public interface IMeasurementUnit : IInitializableComposable, IParameterizable, ITimeStampSynchronize, IUnitParameter, INamedSource, IBasicExternalReferenceMeasurementSettings, IExternalReferenceVerificationSettings
    {
        bool IsReading { get; }

        /// <summary>
        /// How long StopReading may wait for reading to end.
        /// </summary>
        int StopReadingTimeout { get; set; }

        /// <summary>
        /// Gets or sets Autorange-Behavior
        /// </summary>
        ReadMode ReadMode { get; set; }
        string DeviceName { get;  }
        void Reset();
        /// <summary>
        /// Reads one scan directly.
        /// </summary>
        ChannelScan Read();

        /// <summary>
        /// Continuous reading; results arrive through DataReadEvent until StopReading is called.
        /// </summary>
        void StartReading(ReadMode readMode);
        void StopReading();

        UnitParameter GetUnitParameter();
        void SetUnitParameter(UnitParameter unitParameter);

        /// <summary>
        /// Measurement Data Event. Will be fired, when new data are available
        /// </summary>
        event MeasurementUnitDataEvent DataReadEvent;

        /// <summary>
        /// Measurement Error Event. Will be fired, when measurement error occurs.
        /// </summary>
        event MeasurementUnitErrorEvent ErrorEvent;

    }
}
