/*
 * Two acquisition modes for a web time-interval preset, numbered 0 and 1 in declaration order,
 * each with its own Description key.
 */
using System.ComponentModel;

namespace CALREFEN.Driver.Data.PositioningSystem
{
    public enum WebTimeIntervalPresetAcquisitionMode
    {
        [Description("WebTimeIntervalPresetAcquisitionMode_SoftwareTriggeredSynchronizedMeasurement")]
        SoftwareTriggeredSynchronizedMeasurement,

        [Description("WebTimeIntervalPresetAcquisitionMode_StreamingIndependentMeasurement")]
        StreamingIndependentMeasurement,
    }
}
