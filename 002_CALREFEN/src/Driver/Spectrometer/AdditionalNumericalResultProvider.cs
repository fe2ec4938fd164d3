/*
 * Collects extra numerical results that accompany a spectral measurement. These are a distance
 * channel when a CoronaProcessDevice is among the unit's ancestors, one temperature channel per
 * module that reports its temperature, and every numerical input channel found below the unit. The
 * constructor resolves these sources once. GetResultChannelParameters describes them, and the two
 * Append methods add their current values to a ChannelScan.
 * UpdateSpectrumMetainfoWithConfiguredNumericalInputs copies input values already in the scan into
 * each spectrum's properties, so AppendResultsForConfiguredNumericalChannels must run before it on
 * the same scan.
 */
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Spectrometer.Centaurus.Devices;
using CALREFEN.Driver.Spectrometer.Compensation;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.Driver.Spectrometer
{
    public class AdditionalNumericalResultProvider
    {
        private readonly List<ISpectrumSource> _temperatureProvidingSpectrumSources;
        private readonly bool _supportsDistance;
        private readonly ISpectralMeasurementUnit _measurementUnit;
        private readonly List<NumericalInputChannelBase> _numericalInputChannels;
        /// <summary>
        /// Keeps one parameter per spectrum source, so the temperature name is built once and the
        /// same object serves both the channel list and the appended results.
        /// </summary>
        private readonly ConcurrentDictionary<ISpectrumSource, NumericalResultChannelParameter> _cachedTemperatureNumericalChannelParameters = new ConcurrentDictionary<ISpectrumSource, NumericalResultChannelParameter>();

        public AdditionalNumericalResultProvider(ISpectralMeasurementUnit measurementUnit)
        {
            if (measurementUnit == null)
            {
                throw new ArgumentException("Measurement unit is null!");
            }
            _measurementUnit = measurementUnit;
            // Distance support is fixed at construction.
            _supportsDistance = _measurementUnit.FindParentComponentsOfTypeRecursive<CoronaProcessDevice>().Any();
            _numericalInputChannels = _measurementUnit.FindChildComponentsOfTypeRecursive<NumericalInputChannelBase>().ToList();
            _temperatureProvidingSpectrumSources = new List<ISpectrumSource>();
            foreach (var spectrumSource in measurementUnit.SpectrumSources)
            {
                var mcs = spectrumSource.Module as IModuleControlStatus;
                if (mcs == null || !mcs.ProvideTemperatureAsResult)
                {
                    continue;
                }
                // Several spectrum sources can share one module, and only the first one seen for a
                // module is kept. Example: sources A and B on module M, both reporting
                // temperature, give one entry, A.
                if (_temperatureProvidingSpectrumSources.Any(checkSs => ReferenceEquals(checkSs.Module, mcs)))
                {
                    continue;
                }
                _temperatureProvidingSpectrumSources.Add(spectrumSource);
            }
        }

        private static string BuildDistanceChannelName()
        {
            return (string)"Distance".ToLocalizableText();
        }

        /// <summary>
        /// Yields lazily in a fixed order: distance if supported, then temperatures in source
        /// order, then input channels.
        /// </summary>
        public IEnumerable<NumericalResultChannelParameter> GetResultChannelParameters()
        {
            if (_supportsDistance)
            {
                yield return new NumericalResultChannelParameter(BuildDistanceChannelName(),
                    NumericalMeasurementType.Distance);
            }
            foreach (var tpm in _temperatureProvidingSpectrumSources)
            {
                yield return GetOrCreateTemperatureResultChannelParameter(tpm);
            }
            foreach (var nic in _numericalInputChannels)
            {
                yield return new NumericalResultChannelParameter(nic.Name, nic.MeasurementType);
            }
        }

        private NumericalResultChannelParameter GetOrCreateTemperatureResultChannelParameter(ISpectrumSource spectrumSource)
        {
            // Under concurrent first calls GetOrAdd may run the factory more than once, but only
            // one result is stored and returned to all callers.
            return _cachedTemperatureNumericalChannelParameters.GetOrAdd(spectrumSource, source => new NumericalResultChannelParameter(BuildTemperatureChannelResultName(spectrumSource), NumericalMeasurementType.Temperature));
        }

        private static string BuildTemperatureChannelResultName(ISpectrumSource tpm)
        {
            var smuBase = tpm.FindParentComponentsOfTypeRecursive<SpectralMeasurementUnitBase>().FirstOrDefault();
            // Without a parent SpectralMeasurementUnitBase, or with an empty device name, the
            // plain source name is used.
            if (string.IsNullOrEmpty(smuBase?.DeviceName))
            {
                return tpm.Name;
            }
            // The spectral type is added when the unit reports NIR results and either this source
            // is NIR or the unit also reports both Reflection and TransmissionReflectance results.
            // Otherwise the name has only range and temperature.
            if ((smuBase?.SupportResultValuesFor(SpectralMeasurementChannelType.NIR) > 0) && (tpm.SpectralType == SpectralMeasurementChannelType.NIR || (smuBase.SupportResultValuesFor(SpectralMeasurementChannelType.Reflection) > 0 && smuBase.SupportResultValuesFor(SpectralMeasurementChannelType.TransmissionReflectance) > 0)))
            {
                return (string)new LocalizableText(false, "{0} {1} {2}", tpm.SpectralType.ToLocalizableText(), tpm.SpectralRange.ToLocalizableText(), NumericalMeasurementType.Temperature.ToLocalizableText());
            }
            return (string)new LocalizableText(false, "{0} {1}", tpm.SpectralRange.ToLocalizableText(), NumericalMeasurementType.Temperature.ToLocalizableText());
        }

        public void AppendResultsForConfiguredNumericalChannels(ChannelScan allRequestedResults)
        {
            // The cast throws InvalidCastException if the unit does not implement
            // ITimeStampSynchronize. One stamp is shared by all channels read in this call.
            var useLocalTime = ((ITimeStampSynchronize)_measurementUnit).UseLocalTime;
            var stamp = useLocalTime ? CalrefenDateTime.Now : CalrefenDateTime.UtcNow;
            foreach (var nic in _numericalInputChannels)
            {
                var nicData = nic.Read();
                if (nicData == null)
                {
                    // A null read skips the channel, so the scan may hold fewer entries than there
                    // are configured channels.
                    continue;
                }
                allRequestedResults.Add(new NumericalChannelData(nic.UniqueID, nic.Name, nic.MeasurementType, stamp, nicData.Data));
            }
        }

        public void AppendResultsForAdditionalSpectrumSourceValues(ChannelScan allRequestedResults, List<ModuleCompensationBuffer> buffers)
        {
            var useLocalTime = ((ITimeStampSynchronize)_measurementUnit).UseLocalTime;
            var stamp = useLocalTime ? CalrefenDateTime.Now : CalrefenDateTime.UtcNow;
            SpectrumInformation specExtInfo = null;
            // The first non-NIR buffer with extended info supplies both the timestamp (its raw
            // stamp) and the distance. Later buffers are ignored.
            foreach (var moduleCompensationBuffer in buffers)
            {
                if (moduleCompensationBuffer.SpectralType == SpectralMeasurementChannelType.NIR)
                {
                    continue;
                }
                var info = moduleCompensationBuffer.CompensationStepExtendedInfo(ModuleCompensationFlags.None);
                if (info == null)
                {
                    continue;
                }
                stamp = moduleCompensationBuffer.StampOfRaw;
                specExtInfo = info;
                break;
            }
            if (specExtInfo == null)
            {
                // Without such a buffer nothing is appended, neither temperatures nor distance.
                return;
            }
            foreach (var tpm in _temperatureProvidingSpectrumSources)
            {
                var myTpm = tpm.Module as IModuleControlStatus;
                // Temperature falls back to 0.0 when the module gives no value.
                allRequestedResults.Add(new NumericalChannelData(tpm.UniqueID, GetOrCreateTemperatureResultChannelParameter(tpm).Name, NumericalMeasurementType.Temperature, stamp, myTpm?.TemperatureInC ?? 0.0));
            }
            if (_supportsDistance)
            {
                // Distance is reported as -1 when the extended info holds none.
                allRequestedResults.Add(new NumericalChannelData(_measurementUnit.SourceID, BuildDistanceChannelName(), NumericalMeasurementType.Distance, stamp, specExtInfo.DistanceInMm ?? (-1)));
            }
        }

        public void UpdateSpectrumMetainfoWithConfiguredNumericalInputs(ChannelScan allRequestedResults)
        {
            // This query is deferred, so it is re-evaluated for every numerical entry below.
            var itemExtendedInfos = allRequestedResults.OfType<SpectralChannelData>().Select(x => x.Data.ExtendedInfo.AdditionalProperties);
            // Only entries whose SourceID matches a configured input channel's UniqueID are
            // copied. Temperature and distance entries are not copied.
            foreach (var numericalChannelData in allRequestedResults.OfType<NumericalChannelData>().Where(x => _numericalInputChannels.Any(y => y.UniqueID == x.SourceID)))
            {
                foreach (var itemExtendedInfo in itemExtendedInfos)
                {
                    // Each value is written with three decimals in invariant culture, so 12.3456
                    // becomes "12.346".
                    itemExtendedInfo.Add(new CALREFEN.Common.Data.Property(numericalChannelData.SourceName, numericalChannelData.Data.ToString("F3", System.Globalization.CultureInfo.InvariantCulture)));
                }
            }
        }
    }
}
