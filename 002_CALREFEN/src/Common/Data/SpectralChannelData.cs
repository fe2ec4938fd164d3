using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.Utility;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// A channel data object that holds spectral information.
    /// </summary>
    public class SpectralChannelData : ChannelDataBase<Spectrum>
    {
        public SpectralChannelData(Guid sourceId, string sourceName, Spectrum spectrum)
            : base(sourceId, sourceName, spectrum?.TimeStamp ?? CalrefenDateTime.UtcNow, spectrum)
        {
        }

        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </returns>
        public override string ToString()
        {
            // A null Data still gives text, such as ", name".
            return (null != Data ? Data.ToString() : "") + ", " + SourceName;
        }

        /// <summary>
        /// Returns a filtered array of spectral channel data depending on the given filter settings.
        /// </summary>
        /// <param name="src2Filter">The channel data to filter from. If null or empty, null is returned.</param>
        /// <param name="sourceId">A source ID to search for. If Guid.Empty, all source IDs are included in the filter.</param>
        /// <param name="type">A type to search for according to the <see cref="SpectrumInformationExtensions.SourceType"/> of the data. Use type 3 to select all types.</param>
        /// <param name="lastAvailableStepOnly">A flag if only the last available step for each source should be considered. If true, all other flags are ignored.</param>
        /// <param name="forceAvailableRawData">If true, raw data wherever available are included into the filter. Otherwise the filter is applied without any exception.</param>
        /// <param name="flags">A spectrum executionstep filter. If all flags are selected, no filtering is done.</param>
        /// <returns>A new array of the spectral data that pass the filter, may be empty; null if the input is null or empty.</returns>
        public static SpectralChannelData[] GetSpecial(SpectralChannelData[] src2Filter, Guid sourceId,
            CALREFEN.Common.Constants.SpectralMeasurementChannelType type, bool lastAvailableStepOnly, bool forceAvailableRawData,
            Constants.ModuleCompensationFlags flags)
        {
            // Null or empty input returns null, while input that nothing passes returns an empty
            // array; callers must tell these apart.
            if (null == src2Filter || 0 == src2Filter.Length)
                return null;

            if (lastAvailableStepOnly)
            {
                // The caller's flags are discarded and rebuilt from the data, so only the most
                // advanced step found is used.
                flags = default(Constants.ModuleCompensationFlags);
                foreach (SpectralChannelData data in src2Filter)
                {
                    if (sourceId.Equals(Guid.Empty) || data.SourceID == sourceId) // filter by source if necessary
                    {
                        // Elements without a Spectrum are skipped.
                        if (null != data.Data && null != data.Data.ExtendedInfo)
                        {
                            if (type == Constants.SpectralMeasurementChannelType.All || data.Data.ExtendedInfo.SourceType == type)
                            {
                                // This compares the numeric values of the flags, so the highest
                                // value among the matching spectra wins.
                                if (data.Data.ExtendedInfo.ExecutionStep > flags)
                                    flags = data.Data.ExtendedInfo.ExecutionStep;
                            }
                        }
                    }
                }
                // If no spectrum matched, flags stays at the default value before this reduction.
                flags = flags.LastExecutionStep();
            }

            var list = new List<SpectralChannelData>();
            foreach (SpectralChannelData data in src2Filter)
            {
                if (sourceId.Equals(Guid.Empty) || data.SourceID == sourceId) // filter by source if necessary
                {
                    if (null != data.Data && null != data.Data.ExtendedInfo)
                    {
                        if (type == Constants.SpectralMeasurementChannelType.All || data.Data.ExtendedInfo.SourceType == type)
                        {
                            // filter by most advanced execution step
                            if ((data.Data.ExtendedInfo.ExecutionStep == Constants.ModuleCompensationFlags.None &&
                                 (forceAvailableRawData || flags == Constants.ModuleCompensationFlags.None)) ||
                                (data.Data.ExtendedInfo.ExecutionStep & flags) != Constants.ModuleCompensationFlags.None)
                            {
                                    list.Add(data);
                                // add the ones that are selected after above filter processing to the new list
                            }
                        }
                    }
                }
            }

            return list.ToArray();
        }
    }
}
