/*
 * Shared setup for A10 measurement units, written as extension methods on the spectral unit
 * interface. The reflection and transmission unit classes call the two pre-init checks after their
 * base pre-init; these validate source types and multiplexers and set unit options. AdaptBehaviour
 * rewrites each spectrum source's operation-behaviour mapping. It decides which behaviours are
 * measured and routes them to multiplexer channels through SetMuxChannel, which requires exactly
 * one multiplexer per source.
 */
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.Spectrometer.Centaurus;
using System.Linq;

namespace CALREFEN.Driver.MeasurementUnits
{
    public static class OfrA10Extensions
    {
        /// <summary>
        /// Each source's mapping is refreshed, then every behaviour is reset to measured before the
        /// rules below may skip it. Behaviours without a rule stay measured with their channel
        /// untouched. Example for a reflection source with isA10cParallel false: dark uses channel
        /// 3, TransmissionWhite uses 2 and maximum reference uses 1. Absorption is skipped, and
        /// TransmissionDark is skipped but still set to channel 2.
        /// </summary>
        public static void AdaptBehaviour(this ISpectralMeasurementUnit smu, bool isA10cParallel)
        {
            foreach (var ss in smu.SpectrumSources)
            {
                var ssIsTransmissionOrUV = ss.SpectralType == SpectralMeasurementChannelType.Transmission;
                var ssIsReflectionOrUV = ss.SpectralType == SpectralMeasurementChannelType.Reflection;

                var mapping = ss.OperationBehaviourMapping;
                mapping.Refresh(ss);

                // Distinct drops the repeats GetValues returns when enum members share a value, so
                // no behaviour is handled twice.
                foreach (var behaviour in System.Enum.GetValues(typeof(SpectralOperationBehavior)).Cast<SpectralOperationBehavior>().Distinct())
                {
                    if (behaviour == SpectralOperationBehavior.UnknownBehaviour)
                    {
                        continue;
                    }

                    mapping.SpectrumSourceSettings.DontMeasure(behaviour, false);

                    if (behaviour == SpectralOperationBehavior.Absorption)
                    {
                        mapping.SpectrumSourceSettings.DontMeasure(behaviour, true);
                    }
                    else if (behaviour == SpectralOperationBehavior.TransmissionDark)
                    {
                        // Measured only on transmission sources, yet the channel is set for every
                        // source, so any source without exactly one multiplexer throws here.
                        mapping.SpectrumSourceSettings.DontMeasure(behaviour, !ssIsTransmissionOrUV);
                        SetMuxChannel(ss, behaviour, 2);
                    }
                    else if (behaviour == SpectralOperationBehavior.DarkMeasurementBehaviour)
                    {
                        if (ssIsTransmissionOrUV)
                        {
                            mapping.SpectrumSourceSettings.DontMeasure(behaviour, true);
                        }
                        else
                        {
                            SetMuxChannel(ss, behaviour, (ssIsReflectionOrUV || isA10cParallel) ? 3u : 4u);
                        }
                    }
                    else if (behaviour == SpectralOperationBehavior.TransmissionWhite)
                    {
                        if (ssIsTransmissionOrUV)
                        {
                            mapping.SpectrumSourceSettings.DontMeasure(behaviour, true);
                        }
                        else
                        {
                            SetMuxChannel(ss, behaviour, ssIsReflectionOrUV ? 2 : (isA10cParallel ? 3u : 4u));
                        }
                    }
                    else if (behaviour == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour)
                    {
                        // Channel 2 is used only for a source that is neither transmission nor
                        // reflection on a parallel device; all others use 1.
                        SetMuxChannel(ss, behaviour, (isA10cParallel && !ssIsTransmissionOrUV && !ssIsReflectionOrUV) ? 2u : 1u);
                    }
                }
            }
        }

        /// <summary>
        /// The unit must be a SpectralMeasurementUnitBase, because its fixed-distance fields are
        /// written without a type check. Any non-reflection source throws. With no sources, the
        /// type check passes and the loop does nothing.
        /// </summary>
        public static void UnitR_PreSubcomponentInit(this ISpectralMeasurementUnit smu)
        {
            var singleComp = (smu as SpectralMeasurementUnitBase);
            singleComp.UseFixedDistance = false;
            singleComp.FixedDistanceInMm = 0;

            if (smu.SpectrumSources.Any(ss => ss.SpectralType != SpectralMeasurementChannelType.Reflection))
            {
                throw new ComposableException(smu.UniqueID, "Spectrum sources must have spectral type 'Reflection'", smu.Name);
            }

            foreach (var ss in smu.SpectrumSources)
            {
                if (ss.Multiplexers.Count == 0)
                {
                    throw new ComposableException(smu.UniqueID, string.Format("Missing configured multiplexer for '{0}'", ss.Name), smu.Name);
                }
            }
        }

        public static void UnitT_PreSubcomponentInit(this ISpectralMeasurementUnit smu)
        {
            // Needs at least one transmission source, so an empty source list throws; sources of
            // other types may sit alongside it.
            if (smu.SpectrumSources.All(ss => ss.SpectralType != SpectralMeasurementChannelType.Transmission))
            {
                throw new ComposableException(smu.UniqueID, "Missing spectrum sources of spectral type 'Bypass'", smu.Name);
            }

            foreach (var ss in smu.SpectrumSources)
            {
                if (ss.Multiplexers.Count == 0)
                {
                    throw new ComposableException(smu.UniqueID, string.Format("Missing configured multiplexer for '{0}'", ss.Name), smu.Name);
                }
            }

            // mus which support sqrt need to deactivate sqrt for block dev in A10c parallel mode
            // because the numbers for the data blocks are evaluated inside the device.
            var blc = smu.ParentComponents.Values.OfType<A10DeviceBase>().FirstOrDefault();
            // Without an A10 device among the parents, the unit is treated as not parallel, so the
            // square root stays on.
            var isA10cParallel = blc?.IsParallel ?? false;
            (smu as SpectralMeasurementUnitBase).CalcSquareRootOfTransmission = !isA10cParallel;
        }

        /// <summary>
        /// Zero or several multiplexers throw. When the mapping has no entry for this multiplexer
        /// or behaviour, nothing changes and no error is raised.
        /// </summary>
        private static void SetMuxChannel(ISpectrumSource ss, SpectralOperationBehavior behaviour, uint channel)
        {
            var smapping = ss.OperationBehaviourMapping;

            if (ss.Multiplexers.Count != 1)
            {
                throw new ComposableException(ss.UniqueID, "Only 1 multiplexer supported.", ss.Name);
            }

            var mux = ss.Multiplexers.First();

            // Only a revolver multiplexer whose frame is a revolver frame, and not a combined lamp
            // frame, gets its logical address set.
            if ((mux is CenSpectrometerRevolverMultiplexerOss revolver)
                && !(revolver.Frame is CenCombinedLampMuxFrame)
                && (revolver.Frame is CenRevolverMultiplexerOssFrame revolverFrame))
            {
                revolverFrame.LogicalAddress = 5;
            }

            var muxSetting = smapping.MultiplexerSettings.FirstOrDefault(mm => mm.MultiplexerGuid == mux.UniqueID);
            if (muxSetting != null)
            {
                var channelSetting = muxSetting.Behaviour.FirstOrDefault(p => p.OperationBehaviour == behaviour);
                if (channelSetting != null)
                {
                    channelSetting.Channel = channel;
                }
            }
        }
    }
}
