using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Babel;
using CALREFEN.Composables;
using CALREFEN.Driver;

namespace CALREFEN.GalmeDor.Helpers;

/// <summary>
/// Represents the channel data helper for the extension.
/// </summary>
internal static class ChannelDataHelper
{
    /// <summary>
    /// Returns a proper string for the channel data object for the extension.
    /// </summary>
    /// <param name="spectralMeasurementUnit">The reference to the <see cref="ISpectralMeasurementUnit"/> instance.</param>
    /// <param name="channelData">The reference to the <see cref="SpectralChannelData"/> instance.</param>
    /// <returns>Represents the string for proper channel data object.</returns>
    public static string GetStringForChannelDataExtension(ISpectralMeasurementUnit spectralMeasurementUnit, SpectralChannelData channelData)
    {
        // Without extended info there is nothing to describe, so callers get an empty string
        // rather than a partial suffix.
        var extendedInfo = channelData.Data.ExtendedInfo;
        if (extendedInfo is null)
        {
            return string.Empty;
        }
                    
        var channelType = extendedInfo.SourceType;

        // Measurement behaviour
        var timeDescriptor = $", {extendedInfo.OperationBehaviour.ToString().Replace("MeasurementBehaviour", "")}";

        // Digital inputs counters
        var digInCounter = string.Empty;
        // Each entry is prefixed with its index and entries without a value are skipped, so {3,
        // null, 5} gives ", DI0:3, DI2:5".
        if (extendedInfo.DigInCounter is not null)
        {
            for (var i = 0; i < extendedInfo.DigInCounter.Length; i++)
            {
                var digInEvents = extendedInfo.DigInCounter[i];

                if (digInEvents.HasValue)
                {
                    digInCounter += $", DI{i}:{digInEvents}";
                }
            }
        }
                    
        // SourceID is used directly as the key into SpectrumSources; whether a missing key throws
        // depends on that collection.
        var spectrumSource = spectralMeasurementUnit.SpectrumSources[channelData.SourceID];

        // Source name - only if more sources are available
        var sourceName = spectrumSource is not null && spectralMeasurementUnit.SupportResultValuesFor(channelType) > 1
            ? $", {(spectrumSource.SpectralRange == SpectralRange.UNKNOWN ? spectrumSource.Name : spectrumSource.SpectralRange.ToString())}"
            : string.Empty;
                    
        // Time descriptor - only if measurement is in timer mode
        var addTimeDescriptor =
            spectralMeasurementUnit.TriggerMode == TriggerMode.Timer 
            || spectralMeasurementUnit.TriggerMode == TriggerMode.StartTimeTimer;

        // Every segment starts with ", " so the result can be appended to an existing label;
        // luminance channels omit the channel type segment.
        return $"{", " + extendedInfo.ExecutionStep.LastExecutionStepAsString().Localize()}{(extendedInfo.SourceType != SpectralMeasurementChannelType.Luminance ? $", {extendedInfo.SourceType.ChannelType().Localize()}" : "")}{sourceName}{(addTimeDescriptor ? timeDescriptor : "")}{digInCounter}";
    }
}
