/*
 * Decides which configuration properties are shown for the device's supported channel types and
 * settings, and checks stored reference measurements for age, future timestamps and signal
 * quality, collecting status flags per operation behaviour. The internal and external "required"
 * checks both delegate to one shared timestamp check. That check walks every requested behaviour
 * against every spectrum source compensation buffer. CheckIfReferenceMeasurementIsUnsafeOrInvalid
 * holds _referenceCheckLock while it verifies each buffer and gathers the flags stored on its
 * spectrum. It then runs the black-level and interpolated-netto checks and finally syncs or clears
 * wave-trace flags. Entry points call EnsureIsInitialized before reading _compensationInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;
using CALREFEN.Math.Compensation;

namespace CALREFEN.Driver.Spectrometer
{
    public abstract partial class SpectralMeasurementUnitBase : ParameterizableBase, ISpectralMeasurementUnit
    {
        /// <summary>
        /// Mutates and returns the same list, and can set UseInterpolatedResultWavelengths to true
        /// as a side effect. A count above 0 from SupportResultValuesFor enables features for that
        /// channel type, and a count above 1 enables wide-range merging.
        /// </summary>
        protected override List<PropertyAttribute> UpdateComposableProperties(List<PropertyAttribute> properties)
        {
            var sczReflection = SupportResultValuesFor(SpectralMeasurementChannelType.Reflection);
            var sczTransmission = SupportResultValuesFor(SpectralMeasurementChannelType.Transmission);

            var showWideRangeMergeLambdaProperty = sczTransmission > 1 || sczReflection > 1;
            ShowConfigurationProperty(properties, "widerangemergelambda", showWideRangeMergeLambdaProperty);

            // When both transmission and reflection are supported, the interpolation choice is
            // hidden and forced on. This must run before the lines below, which read
            // UseInterpolatedResultWavelengths.
            var showBlackRef = sczTransmission > 0 && sczReflection > 0;
            ShowConfigurationProperty(properties, "InterpolatedWaveUsage", !showBlackRef);
            if (showBlackRef)
            {
                UseInterpolatedResultWavelengths = true;
            }
            ShowConfigurationProperty(properties, nameof(InterpolatedWaveAutoDetect), UseInterpolatedResultWavelengths);

            // Start, end and step are only editable with interpolation on and auto-detect off;
            // with auto-detect on, all three are hidden.
            ShowConfigurationProperty(properties, "InterpolatedWaveStart", UseInterpolatedResultWavelengths && !InterpolatedWaveAutoDetect);
            ShowConfigurationProperty(properties, "InterpolatedWaveEnd", UseInterpolatedResultWavelengths && !InterpolatedWaveAutoDetect);
            ShowConfigurationProperty(properties, nameof(InterpolatedStepWidth), UseInterpolatedResultWavelengths && !InterpolatedWaveAutoDetect);

            ShowConfigurationProperty(properties, nameof(IgnoreExternalRanges), UseInterpolatedResultWavelengths);

            // Any transmission support hides the swiveling black reference options.
            var showMinReferenceProperties = sczTransmission > 0;
            ShowConfigurationProperty(properties, nameof(HasSwivelingBlackReference), !showMinReferenceProperties);
            ShowConfigurationProperty(properties, nameof(BlackReferenceDelayMs), !showMinReferenceProperties);

            // The variable is reused here to mean more than one spectrum source; a null
            // SpectrumSources hides both timing properties.
            showWideRangeMergeLambdaProperty = SpectrumSources != null && SpectrumSources.Count > 1;
            ShowConfigurationProperty(properties, nameof(AllowedSyncStartDiffInMs), showWideRangeMergeLambdaProperty);
            ShowConfigurationProperty(properties, nameof(AllowedStartDiffInMs), showWideRangeMergeLambdaProperty);

            ShowConfigurationProperty(properties, nameof(DeltaTemperatureInGrad), VerifyDeltaTemperature);

            ShowConfigurationProperty(properties, nameof(CriticalIntegrationTime), VerifyIntegrationTime);
            ShowConfigurationProperty(properties, nameof(CriticalDarkLevelPercent), VerifyDarkLevel);
            ShowConfigurationProperty(properties, nameof(WarningMinSignalLevelPercent), VerifySignalLevel);
            ShowConfigurationProperty(properties, nameof(WarningMaxSignalLevelPercent), VerifySignalLevel);
            ShowConfigurationProperty(properties, nameof(ErrorMinSignalLevelPercent), VerifySignalLevel);
            ShowConfigurationProperty(properties, nameof(ErrorMaxSignalLevelPercent), VerifySignalLevel);
            ShowConfigurationProperty(properties, nameof(CriticalNettoSignalAtMaxLevelPercent), VerifyNettoSignalLevel);
            ShowConfigurationProperty(properties, nameof(CriticalNettoSignalInInterpolRangeLevelPercent), VerifyNettoSignalLevel && UseInterpolatedResultWavelengths);
            // Black-level verification is offered only if the minimum reference counts for
            // normalization and both reflection and bypass are supported. The critical percentage
            // additionally needs VerifyBlackLevel switched on.
            var showBlackLevelProperties = !IgnoresMinimumReferenceForNormalization && SupportResultValuesFor(SpectralMeasurementChannelType.Reflection) > 0 && SupportResultValuesFor(SpectralMeasurementChannelType.Bypass) > 0;
            ShowConfigurationProperty(properties, nameof(VerifyBlackLevel), showBlackLevelProperties);
            ShowConfigurationProperty(properties, nameof(CriticalBlackLevelPercent), !IgnoresMinimumReferenceForNormalization && VerifyBlackLevel && showBlackLevelProperties);

            // Reads visibility that earlier code already set in the list; if UseFixedDistanceMm is
            // hidden, all three distance properties are hidden too.
            var showFixedDistanceProperty = IsConfigurationPropertyVisible(properties, "UseFixedDistanceMm");

            ShowConfigurationProperty(properties, "FixedDistanceMm", UseFixedDistance && showFixedDistanceProperty);
            ShowConfigurationProperty(properties, nameof(AllowedMinDistanceMm), !UseFixedDistance && showFixedDistanceProperty);
            ShowConfigurationProperty(properties, nameof(AllowedMaxDistanceMm), !UseFixedDistance && showFixedDistanceProperty);

            ShowConfigurationProperty(properties, nameof(DeviceSerial), !string.IsNullOrWhiteSpace(DeviceSerial));

            // && binds tighter than ||, so triple beam alone shows the name; otherwise
            // transmission support and service mode are both needed.
            showWideRangeMergeLambdaProperty = IsTripleBeam() || sczTransmission > 0 && ServiceMode;
            ShowConfigurationProperty(properties, nameof(TransmissionResultChannelName), showWideRangeMergeLambdaProperty);

            showWideRangeMergeLambdaProperty = IsTripleBeam() || sczReflection > 0 && ServiceMode;
            ShowConfigurationProperty(properties, nameof(ReflectionResultChannelName), showWideRangeMergeLambdaProperty);

            var showChannelNameProperty = IsTripleBeam();
            ShowConfigurationProperty(properties, nameof(FlipResultChannels), showChannelNameProperty);
            // First throws if either property is absent from the list. FlipResultChannels gives
            // transmission order 5 and reflection 6; otherwise the two are swapped.
            properties.First(x => x.Name == nameof(TransmissionResultChannelName)).SortOrder = (uint)(FlipResultChannels ? 5 : 6);
            properties.First(x => x.Name == nameof(ReflectionResultChannelName)).SortOrder = (uint)(FlipResultChannels ? 6 : 5);

            ShowConfigurationProperty(properties, nameof(SaveRawDataWithReferences), ServiceMode);
            return properties;
        }

        /// <summary>
        /// Returns true if temperature drift or reference age calls for an internal reference. The
        /// drift, too-new and too-old bits of referenceStatus are rewritten. The flag collections
        /// are only added to, never reset, so they keep whatever the caller passed in.
        /// </summary>
        public bool CheckInternalReferenceMeasurementRequired(DateTime currentTimeAsUtc, ref ReferenceStatusFlags referenceStatus, ref KeyedSpectralStatusFlagCollection unsafeFlags, ref KeyedSpectralStatusFlagCollection invalidFlags, bool ignoreDefermentPeriodForApplicationOfUncertaintyFlags)
        {
            EnsureIsInitialized();

            // The external maximum behaviour is always checked; the internal one is added only
            // when the device offers it.
            var behavoir = new List<SpectralOperationBehavior> { SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour };
            if (AvailableOperationBehavior.Contains(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern))
            {
                behavoir.Add(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern);
            }

            // Both checks run before their results are combined, so each records its flags even
            // when the other already demands a measurement.
            var needInternalReferenceMeasurementBecauseTemperatureDrift = CheckIfInternalReferenceMeasurementIsRequiredByTemperatureDrift(ref unsafeFlags);
            var needInternalReferenceMeasurementBecauseTooOld = CheckIfReferenceMeasurementIsRequiredBecauseTimestampIsTooOld(behavoir,
                _compensationInfo.ReferenceVerification.MaxRefreshTimeInSecondsForInternalReference, _compensationInfo.ReferenceVerification.DefermentPeriodForInternalReference,
                currentTimeAsUtc, ref unsafeFlags, ref invalidFlags, ignoreDefermentPeriodForApplicationOfUncertaintyFlags);


            // Clearing these bits first keeps a result from an earlier call from surviving when
            // the condition no longer holds.
            referenceStatus &= ~ReferenceStatusFlags.Reference_TemperatureDrift;
            referenceStatus &= ~(ReferenceStatusFlags.Reference_TooNewInternal | ReferenceStatusFlags.Reference_TooOldInternal);

            if (needInternalReferenceMeasurementBecauseTooOld)
            {
                // Copied to a local because a lambda cannot capture a ref parameter.
                var invalidFlagsLocal = invalidFlags;

                // An Invalid_SystemTime flag on any available behaviour means a reference stamp
                // lies in the future, reported as too new.
                if (AvailableOperationBehavior.Any(x => (invalidFlagsLocal.GetFlagsForBehaviour(x) & SpectralStatusFlags.Invalid_SystemTime) != SpectralStatusFlags.None))
                {
                    referenceStatus |= ReferenceStatusFlags.Reference_TooNewInternal;
                }

                var unsafeFlagsLocal = unsafeFlags;
                // The collection may also hold flags added before this call, and those count here
                // too.
                if (AvailableOperationBehavior.Any(x => (unsafeFlagsLocal.GetFlagsForBehaviour(x) & (SpectralStatusFlags.Unsafe_ExternalReferenceTooOld | SpectralStatusFlags.Unsafe_BypassTooOld)) != SpectralStatusFlags.None))
                {
                    referenceStatus |= ReferenceStatusFlags.Reference_TooOldInternal;
                }
            }
            if (needInternalReferenceMeasurementBecauseTemperatureDrift)
            {
                referenceStatus |= ReferenceStatusFlags.Reference_TemperatureDrift;
            }
            else
            {
                // Without drift, the T99, T33 and T21 status bits are cleared; with drift they are
                // left as they were.
                referenceStatus &= ~(ReferenceStatusFlags.Reference_CurrentStatus_T99 | ReferenceStatusFlags.Reference_CurrentStatus_T33 | ReferenceStatusFlags.Reference_CurrentStatus_T21);
            }

            return needInternalReferenceMeasurementBecauseTemperatureDrift || needInternalReferenceMeasurementBecauseTooOld;
        }

        /// <summary>
        /// An empty behaviour list returns false before the initialization check. Otherwise the
        /// external refresh limit and deferment period are used.
        /// </summary>
        public bool CheckExternalReferenceMeasurementRequiredBecauseTimestampIsTooOld(IEnumerable<SpectralOperationBehavior> referencingBehaviors, DateTime currentTimeAsUtc,
            ref KeyedSpectralStatusFlagCollection unsafeFlags, ref KeyedSpectralStatusFlagCollection invalidFlags, bool ignoreDefermentPeriodForApplicationOfUncertaintyFlags)
        {
            if (!referencingBehaviors.Any())
            {
                return false;
            }

            EnsureIsInitialized();
            return CheckIfReferenceMeasurementIsRequiredBecauseTimestampIsTooOld(referencingBehaviors,
                _compensationInfo.ReferenceVerification.MaxRefreshTimeInSecondsForExternalReference, _compensationInfo.ReferenceVerification.DefermentPeriodForExternalReference,
                currentTimeAsUtc, ref unsafeFlags, ref invalidFlags, ignoreDefermentPeriodForApplicationOfUncertaintyFlags);
        }

        /// <summary>
        /// Returns true if any checked buffer is too old or stamped in the future. Both loops run
        /// to the end, so every offending behaviour and source gets its flag.
        /// </summary>
        private bool CheckIfReferenceMeasurementIsRequiredBecauseTimestampIsTooOld(IEnumerable<SpectralOperationBehavior> referencingBehaviors, int maxRefreshTimeInSeconds, int karenzTime,
            DateTime currentTimeAsUtc, ref KeyedSpectralStatusFlagCollection unsafeFlags, ref KeyedSpectralStatusFlagCollection invalidFlags, bool ignoreKarenzTimeForUnsafeFlags)
        {
            var ret = false;
            // Whether an internal maximum reference exists decides below whether bypass buffers
            // are checked for other behaviours.
            var hasInternalMaximumReference = AvailableOperationBehavior.Contains(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern);
            foreach (var behavior in referencingBehaviors)
            {
                foreach (var sspecCompTuple in _compensationInfo.SpectrumSourceCompensationList)
                {
                    var spectrumSource = sspecCompTuple.SpectrumSource;
                    // Sources whose channel type is set to be ignored are left out entirely.
                    if ((spectrumSource.SpectralType == SpectralMeasurementChannelType.Bypass && _ignoreBypass) || (spectrumSource.SpectralType == SpectralMeasurementChannelType.Reflection && _ignoreR) || (spectrumSource.SpectralType == SpectralMeasurementChannelType.Transmission && _ignoreT))
                    {
                        continue;
                    }

                    var compensationBuffer = sspecCompTuple.GetCompensationBuffer(behavior);
                    if (compensationBuffer.IsEmpty)
                    {
                        continue;
                    }

                    // The internal maximum reference belongs only to bypass sources.
                    if (behavior == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern && !sspecCompTuple.IsBypass)
                    {
                        continue;
                    }

                    // With an internal maximum reference and reflection or transmission still
                    // checked, bypass buffers are only aged for the two maximum behaviours. For
                    // example, the minimum-reference behaviour on a bypass source is skipped.
                    if (sspecCompTuple.IsBypass && (!_ignoreR || !_ignoreT) && hasInternalMaximumReference && behavior != SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour && behavior != SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern)
                    {
                        continue;
                    }
                    SpectralStatusFlags statusFlag;
                    // Only the internal maximum maps to Unsafe_BypassTooOld; every other behaviour
                    // maps to Unsafe_ExternalReferenceTooOld.
                    if (behavior == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour)
                    {
                        statusFlag = SpectralStatusFlags.Unsafe_ExternalReferenceTooOld;
                    }
                    else if (behavior == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern)
                    {
                        statusFlag = SpectralStatusFlags.Unsafe_BypassTooOld;
                    }
                    else
                    {
                        statusFlag = SpectralStatusFlags.Unsafe_ExternalReferenceTooOld;
                    }
                    // Converted to UTC so the subtraction from currentTimeAsUtc compares like with
                    // like.
                    var rawTimestamp = compensationBuffer.StampOfRaw.ToUniversalTime();
                    // The buffer runs its own refresh check on every buffer visited; the test
                    // below separately decides the caller's flags and return value.
                    compensationBuffer.CheckMaxRefreshTime(currentTimeAsUtc, rawTimestamp, maxRefreshTimeInSeconds, karenzTime, statusFlag);
                    // A limit of 0 or less turns the age check off. With a limit of 3600,
                    // karenzTime 600 and an age of 3900 s, the threshold is 4200 and nothing is
                    // flagged. When ignoreKarenzTimeForUnsafeFlags is set, the threshold drops to
                    // 3600 and the buffer is flagged.
                    if (maxRefreshTimeInSeconds > 0 && (currentTimeAsUtc - rawTimestamp).TotalSeconds > maxRefreshTimeInSeconds + (ignoreKarenzTimeForUnsafeFlags ? 0 : karenzTime))
                    {
                        unsafeFlags.Add(behavior, statusFlag);
                        ret = true;
                    }
                    // A stamp more than 60 s ahead of now, such as one 90 s in the future, marks
                    // the system time invalid and also demands a new measurement.
                    if ((rawTimestamp - currentTimeAsUtc).TotalSeconds > 60)
                    {
                        invalidFlags.Add(behavior, SpectralStatusFlags.Invalid_SystemTime);
                        ret = true;
                    }
                }
            }
            
            return ret;
        }

        /// <summary>
        /// Checks the interpolated net signal of the minimum and maximum references, and, when
        /// checkBlack is set, checks the black level (the minimum against the maximum, each relative
        /// to bypass). The check is skipped entirely if a needed maximum reference is missing.
        /// </summary>
        protected void CheckBlackLevelAndInterpolatedNetto(ref KeyedSpectralStatusFlagCollection unsafeFlags, DateTime checkTimeAsUtc, IEnumerable<SpectralOperationBehavior> missingBehaviors, bool checkBlack)
        {
            if (AvailableOperationBehavior.Contains(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour) && missingBehaviors != null && missingBehaviors.Contains(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour))
            {
                return;
            }
            if (AvailableOperationBehavior.Contains(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern) && missingBehaviors != null && missingBehaviors.Contains(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern))
            {
                return;
            }

            // Both values need the minimum reference behaviour to be available and not reported
            // missing; a null missingBehaviors counts as nothing missing.
            var canCheckBlackReference = AvailableOperationBehavior.Contains(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour) && (missingBehaviors == null || !missingBehaviors.Contains(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour));
            var canCheckMinimumReference = AvailableOperationBehavior.Contains(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour) && (missingBehaviors == null || !missingBehaviors.Contains(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour));

            var spectrumSourceCount = _compensationInfo.SpectrumSourceCompensationList.Count;
            // NettoSignal and StraylightDiffuse are added to the requested compensations so that
            // the netto step spectrum read below gets produced.
            var compensationPreCheck = RequestedCompensations | ModuleCompensationFlags.NettoSignal | ModuleCompensationFlags.StraylightDiffuse;
            // Both arrays are indexed in step with SpectrumSourceCompensationList. An entry stays
            // null when its buffer is empty or has no dark spectrum.
            var blackResultsLastChecked = new Spectrum[spectrumSourceCount];
            var minimumResultsLastChecked = new Spectrum[spectrumSourceCount];
            for (var i = 0; i < _compensationInfo.SpectrumSourceCompensationList.Count; ++i)
            {
                var spectrumSourceCompensation = _compensationInfo.SpectrumSourceCompensationList[i];
                // In triple-beam, transmission has no separate black check. Its minimum reference
                // buffer is instead used as the maximum reference below.
                var isTransmissionInThreeBeam = spectrumSourceCompensation.SpectrumSource.SpectralType == SpectralMeasurementChannelType.Transmission && IsTripleBeam();

                if (canCheckBlackReference && !isTransmissionInThreeBeam)
                {
                    // A clone is used so that Apply and ResetResults work on a copy rather than on
                    // the stored buffer.
                    var blackRef = spectrumSourceCompensation.GetCompensationBuffer(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour).Clone() as ModuleCompensationBuffer;
                    if (!blackRef.IsEmpty && blackRef.Dark != null)
                    {
                        // If the last destination mode already included NettoSignal, the existing
                        // netto step is read as it is. Otherwise compensation is applied first and
                        // the results are reset after reading.
                        var srcInDarkMode = (blackRef.LastDestinationMode & ModuleCompensationFlags.NettoSignal) != ModuleCompensationFlags.None;
                        if (!srcInDarkMode)
                        {
                            blackRef.Apply(compensationPreCheck, SpectralOperationBehavior.UnknownBehaviour, checkTimeAsUtc);
                        }
                        blackResultsLastChecked[i] = blackRef.CompensationStepSpectrum(ModuleCompensationFlags.NettoSignal);
                        if (!srcInDarkMode)
                        {
                            blackRef.ResetResults();
                        }
                    }
                }
                if (canCheckMinimumReference)
                {
                    // Outside triple-beam transmission, this array is filled from the maximum
                    // reference buffer.
                    var behavior = isTransmissionInThreeBeam ? SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour : SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour;
                    var minimumRef = spectrumSourceCompensation.GetCompensationBuffer(behavior).Clone() as ModuleCompensationBuffer;
                    if (!minimumRef.IsEmpty && minimumRef.Dark != null)
                    {
                        var srcInDarkMode = (minimumRef.LastDestinationMode & ModuleCompensationFlags.NettoSignal) != ModuleCompensationFlags.None;
                        if (!srcInDarkMode)
                        {
                            minimumRef.Apply(compensationPreCheck, SpectralOperationBehavior.UnknownBehaviour, checkTimeAsUtc);
                        }
                        minimumResultsLastChecked[i] = minimumRef.CompensationStepSpectrum(ModuleCompensationFlags.NettoSignal);
                        if (!srcInDarkMode)
                        {
                            minimumRef.ResetResults();
                        }
                    }
                }
            }

            double[] bypassBlackValues = null;
            double[] reflectionMinimumValues = null;
            double[] bypassMinimumValues = null;
            // The wave-trace part of the check is used only when wave trace is applied and a
            // wavelength shift is requested.
            var checkInterpolatedWavelengthTrace = ApplyWaveTrace && (RequestedCompensations & ModuleCompensationFlags.WavelengthShift) != 0;
            // The bypass values produced here are kept as denominators for the black-level ratios
            // further down.
            if (canCheckBlackReference && !BypassChannels.CheckInterpolatedNetto(blackResultsLastChecked, null, checkInterpolatedWavelengthTrace, out bypassBlackValues))
            {
                unsafeFlags.Add(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour, SpectralStatusFlags.Unsafe_NettoTooLowInInterpolationRange);
            }

            if (canCheckMinimumReference)
            {
                var minimumResultOk = true;
                // Each channel group is checked only if it has channels. Any single failure flags
                // the minimum behaviour once. The transmission output is discarded.
                if (ReflectionChannels.Count > 0 && !ReflectionChannels.CheckInterpolatedNetto(minimumResultsLastChecked, null, checkInterpolatedWavelengthTrace, out reflectionMinimumValues))
                {
                    minimumResultOk = false;
                }
                if (TransmissionChannels.Count > 0 && !TransmissionChannels.CheckInterpolatedNetto(minimumResultsLastChecked, null, checkInterpolatedWavelengthTrace, out var dummy))
                {
                    minimumResultOk = false;
                }
                if (BypassChannels.Count > 0 && !BypassChannels.CheckInterpolatedNetto(minimumResultsLastChecked, null, checkInterpolatedWavelengthTrace, out bypassMinimumValues))
                {
                    minimumResultOk = false;
                }
                if (!minimumResultOk)
                {
                    unsafeFlags.Add(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour, SpectralStatusFlags.Unsafe_NettoTooLowInInterpolationRange);
                }
            }

            // The black-level comparison needs the caller's request and both reference sets.
            if (!checkBlack || !canCheckMinimumReference || !canCheckBlackReference)
            {
                return;
            }
            // Reflection black values are merged without an interpolation check; a merge error
            // becomes a lower warning limit flag.
            var reflectionBlackValues = ReflectionChannels.MergeValuesOnly(blackResultsLastChecked, checkInterpolatedWavelengthTrace, out var logError, out _);
            // If any of the four arrays is missing, the comparison ends without adding a flag.
            if (bypassBlackValues == null || reflectionMinimumValues == null || bypassMinimumValues == null || reflectionBlackValues == null)
            {
                return;
            }

            if (logError)
            {
                unsafeFlags.Add(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour, SpectralStatusFlags.Unsafe_LowerWarnLimitViolation);
            }

            // This loop indexes bypassMinimumValues by the reflection length. With a reflection
            // value of 200 and a bypass value of 400, the ratio is 0.5. In double arithmetic, a
            // zero divisor gives infinity or NaN rather than an exception.
            var relativeMinimumValues = new double[reflectionMinimumValues.Length];
            for (var i = 0; i < reflectionMinimumValues.Length; ++i)
            {
                relativeMinimumValues[i] = (reflectionMinimumValues[i] / bypassMinimumValues[i]);
            }

            var relativeBlackValues = new double[reflectionBlackValues.Length];
            for (var i = 0; i < reflectionBlackValues.Length; ++i)
            {
                relativeBlackValues[i] = (reflectionBlackValues[i] / bypassBlackValues[i]);
            }
            // The reflection result channel judges the black level from the absolute reflection
            // minimum together with both ratio arrays.
            if (!_reflectionResultChannel.IsBlackLevelSafe(reflectionMinimumValues, relativeMinimumValues, relativeBlackValues))
            {
                unsafeFlags.Add(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour, SpectralStatusFlags.Unsafe_BlackLevel);
            }
        }

        /// <summary>
        /// Returns true if any unsafe or invalid flag was found. The lock serializes concurrent
        /// checks, and each call starts from fresh flag collections.
        /// </summary>
        public bool CheckIfReferenceMeasurementIsUnsafeOrInvalid(IEnumerable<SpectralOperationBehavior> referencingBehaviors, IEnumerable<SpectralOperationBehavior> missingBehaviors, DateTime currentTimeAsUtc,
            out KeyedSpectralStatusFlagCollection unsafeFlags, out KeyedSpectralStatusFlagCollection invalidFlags)
        {
            EnsureIsInitialized();

            lock (_referenceCheckLock)
            {
                unsafeFlags = new KeyedSpectralStatusFlagCollection();
                invalidFlags = new KeyedSpectralStatusFlagCollection();

                var isTripleBeam = IsTripleBeam();

                var hasIntegratedBlackReference = AvailableOperationBehavior.Contains(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour);
                // The input is turned into a list unless it already is one, and UnknownBehaviour
                // entries are dropped.
                foreach (var referencingBehavior in (referencingBehaviors as IList<SpectralOperationBehavior> ?? referencingBehaviors.ToList()).Where(x => x != SpectralOperationBehavior.UnknownBehaviour))
                {
                    // The minimum behaviour is skipped when the device has no integrated black
                    // reference.
                    if (!hasIntegratedBlackReference && referencingBehavior == SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour)
                    {
                        continue;
                    }

                    // The internal maximum behaviour is skipped unless an internal maximum
                    // reference is required.
                    if (!RequiresInternalMaximumReference && referencingBehavior == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern)
                    {
                        continue;
                    }

                    for (var a = 0; a < SpectrumSources.Count; a++)
                    {
                        var spectrumSource = SpectrumSources[a];
                        // The internal maximum is only verified on bypass sources.
                        if (referencingBehavior == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern && spectrumSource.SpectralType != SpectralMeasurementChannelType.Bypass)
                        {
                            continue;
                        }

                        // In both branches, the minimum reference is not verified on transmission
                        // sources.
                        if (isTripleBeam && SwitchExternalMinAndMaxRefForTransmission)
                        {
                            if (referencingBehavior == SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour && spectrumSource.SpectralType == SpectralMeasurementChannelType.Transmission)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if (referencingBehavior == SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour && spectrumSource.SpectralType == SpectralMeasurementChannelType.Transmission)
                            {
                                continue;
                            }
                        }

                        // Index a relies on SpectrumSources and SpectrumSourceCompensationList
                        // being in the same order.
                        var compensationBuffer = _compensationInfo.SpectrumSourceCompensationList[a].GetCompensationBuffer(referencingBehavior);
                        if (compensationBuffer != null && compensationBuffer.IsEmpty)
                        {
                            continue;
                        }

                        // When straylight diffuse compensation is requested for references,
                        // verification works from the last applied result.
                        var isSpecRefVerificationFromLastApplied = (RequestedCompensationsForReferences & ModuleCompensationFlags.StraylightDiffuse) != 0;
                        compensationBuffer.VerifyReference(referencingBehavior, true, isSpecRefVerificationFromLastApplied, currentTimeAsUtc);

                        // Flags are read from the netto step spectrum, or from the raw spectrum
                        // when no netto step exists.
                        var raw = compensationBuffer.CompensationStepSpectrum(ModuleCompensationFlags.NettoSignal) ?? compensationBuffer.RawSpectrum;

                        // Flags of a maximum reference are stored under the maximum buffer's own
                        // MaximumReferenceMeasurementBehaviourIntern on the spectrum, but they are
                        // reported under MaximumReferenceMeasurementBehaviour.
                        var spectrumSourceBehavior = referencingBehavior == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour ? SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern : referencingBehavior;

                        if (raw.ExtendedInfo.UnsafeFlags.Contains(spectrumSourceBehavior))
                        {
                            unsafeFlags.Add(referencingBehavior, raw.ExtendedInfo.UnsafeFlags[spectrumSourceBehavior].Value);
                        }
                        if (raw.ExtendedInfo.InvalidFlags.Contains(spectrumSourceBehavior))
                        {
                            invalidFlags.Add(referencingBehavior, raw.ExtendedInfo.InvalidFlags[spectrumSourceBehavior].Value);
                        }
                    }
                }

                // The black level is compared only when verification is enabled, an integrated
                // black reference exists, and the minimum behaviour was requested.
                var checkBlackRef = VerifyBlackLevel && hasIntegratedBlackReference && referencingBehaviors.Contains(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour);

                CheckBlackLevelAndInterpolatedNetto(ref unsafeFlags, currentTimeAsUtc, missingBehaviors, checkBlackRef);

                // With wave trace applied, the trace is synchronized only when the maximum
                // reference was requested; without it, wave-trace flags are removed from both
                // collections.
                if (ApplyWaveTrace)
                {
                    if (referencingBehaviors.Contains(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour))
                    {
                        WaveTrace.SynchronizeCurrentWaveTraceFromReferences(this, true, unsafeFlags, invalidFlags);
                    }
                }
                else
                {
                    WaveTrace.ClearWaveTraceFlags(unsafeFlags, invalidFlags);
                }

                // The result covers flags from the buffers, the netto and black-level checks, and
                // wave-trace handling.
                return unsafeFlags.Count > 0 || invalidFlags.Count > 0;
            }
        }
    }
}
