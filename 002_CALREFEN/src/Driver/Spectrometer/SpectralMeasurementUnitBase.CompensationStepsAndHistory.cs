/*
 * Decides which compensation steps a spectral measurement unit can offer and which it must report,
 * and keeps a bounded history of sample measurements. The temperature drift check walks every
 * spectrum source's compensation buffers and marks drifted ones in the caller's flag collection
 * and in the source's dark buffer. Requested compensation flags are first completed and checked
 * for consistency, then checked for the references they need. GetResultSteps passes its flags by
 * ref through GetPossibleCompensationValues, which masks them down to the usable steps. The sample
 * history is a lock-guarded queue that is trimmed on each push, and it is saved and restored as
 * XML through a hidden property.
 */
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using static CALREFEN.Common.Constants.ModuleCompensationFlags;

namespace CALREFEN.Driver.Spectrometer {
    public abstract partial class SpectralMeasurementUnitBase : ParameterizableBase, ISpectralMeasurementUnit {

        #region internal members

        /// <summary>
        /// Returns true when any non-empty maximum reference buffer of any spectrum source shows
        /// temperature drift. Each drifted behavior is recorded in unsafeFlags, and each source's
        /// dark buffer gets a per-source drift result.
        /// </summary>
        private bool CheckIfInternalReferenceMeasurementIsRequiredByTemperatureDrift(
            ref KeyedSpectralStatusFlagCollection unsafeFlags) {
            // With delta-temperature verification off, nothing is cleared or updated and no drift
            // is reported.
            if (!_compensationInfo.ReferenceVerification.VerifyDeltaTemperature) return false;
            var allOk = true;
            unsafeFlags.Clear (~SpectralStatusFlags.Unsafe_TemperatureDrift);
            // MaximumReferenceMeasurementBehaviourIntern is always checked, and once more when this unit
            // supports that behavior.
            var behaviors = new List<SpectralOperationBehavior> () { SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern };
            if (AvailableOperationBehavior.Contains (SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern))
                behaviors.Add (SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern);
            // darkDriftOkay covers one source only, while allOk collects the result across all
            // sources.
            foreach (var spectrumSourceCompensation in _compensationInfo.SpectrumSourceCompensationList) {
                var ss = spectrumSourceCompensation.SpectrumSource;
                var darkDriftOkay = true;
                foreach (var behavior in behaviors) {
                    var compensationBuffer = spectrumSourceCompensation.GetCompensationBuffer (behavior);
                    // An empty buffer sets no flag and does not affect darkDriftOkay for this
                    // source.
                    if (compensationBuffer.IsEmpty)
                        continue;
                    var drifted = false;
                    double? lastChipTemperature = null;
                    // The device temperature saved with the buffer's own raw spectrum is
                    // preferred. The module's temperature of its last internal reference is used
                    // only when that value is missing.
                    if (compensationBuffer?.RawSpectrum?.ExtendedInfo != null) { // maybe we can reuse the last read internaltemp
                        lastChipTemperature = compensationBuffer.RawSpectrum.ExtendedInfo.DeviceTemperature.HasValue
                            ? (double?) compensationBuffer.RawSpectrum.ExtendedInfo.DeviceTemperature.Value
                            : null;
                    }
                    // A module that does not implement IModuleControlStatus is not checked, so
                    // drifted stays false going into the lamp check.
                    if (ss.Module is IModuleControlStatus moduleControlStatus) {
                        drifted = compensationBuffer.CheckTemperature(lastChipTemperature ??
                            moduleControlStatus.GetTemperatureOfLastInternalRef(),
                            moduleControlStatus.GetTemperatures());
                        if (drifted)
                            Logger.Information("Temperature drift in MU " + Name + " for module " + moduleControlStatus.Name);
                    }

                    // Only the first continuous lamp that implements ILampControlStatus is
                    // considered.
                    var cl = ss.ContinuousLamps.OfType<ILampControlStatus>().FirstOrDefault();
                    // The lamp is checked only when the module showed no drift. A lamp with no
                    // recorded temperature for its last internal reference counts as drifted
                    // without calling CheckTemperature.
                    if (cl != null && !drifted) {
                        var lastChipTemp = cl.GetTemperatureOfLastInternalRef();
                        drifted = lastChipTemp == null
                            || compensationBuffer.CheckTemperature(lastChipTemp, cl.GetTemperatures());
                        if (drifted)
                            Logger.Information("Temperature drift in MU " + Name + " for lamp " + cl.Name);
                    }

                    // The drift flag is keyed by the behavior whose buffer drifted, so callers can
                    // tell which reference is unsafe.
                    if (drifted) {
                        unsafeFlags.Add (behavior, SpectralStatusFlags.Unsafe_TemperatureDrift);
                        darkDriftOkay = allOk = false;
                    }
                }

                // This runs after all behaviors of the source are checked, so the dark flag
                // reflects a drift found in any of them.
                var darkCompensationBuffer = spectrumSourceCompensation.GetCompensationBuffer (SpectralOperationBehavior.DarkMeasurementBehaviour);
                if (!darkCompensationBuffer.IsEmpty) {
                    darkCompensationBuffer.UpdateDarkTemperatureFlag (darkDriftOkay);
                }
            }
            // True means at least one drift was found, that is, the check failed.
            return !allOk;
        }

        /// <summary>
        /// Only calls EnsureIsInitialized; nothing else is changed here.
        /// </summary>
        public void ResetReferenceMeasurementIsRequired() {
            EnsureIsInitialized ();
        }

        /// <summary>
        /// Returns the first source in SpectrumSources order whose channel type matches, or the
        /// first of any type when spectralType is Unspecified. Returns null when none matches.
        /// </summary>
        public ISpectrumSource GetSpectrumSource(SpectralMeasurementChannelType spectralType, SpectralRange rangeType, bool exactRangeType = false) {
            foreach (var ss in SpectrumSources) {
                if (ss.SpectralType == spectralType || spectralType == SpectralMeasurementChannelType.Unspecified) {
                    // With an unknown range and a loose match, the first source of matching type
                    // is taken even without a module. For example, Unspecified with UNKNOWN gives
                    // the very first source.
                    if (rangeType == SpectralRange.UNKNOWN && !exactRangeType) {
                        return ss;
                    }
                    // Otherwise the source needs a module of exactly this range. With
                    // exactRangeType set, UNKNOWN matches only a module that reports UNKNOWN
                    // itself.
                    if (ss.Module != null && ss.Module.SpectralRange == rangeType) {
                        return ss;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// As above; with trowErrorIfNotFound set, a missing source throws instead of giving null.
        /// </summary>
        public ISpectrumSource GetSpectrumSource(SpectralMeasurementChannelType spectralType, SpectralRange rangeType, bool trowErrorIfNotFound, bool exactRangeType = false) {
            // Same search as the other overload; only the null handling differs.
            var spectrumSource = GetSpectrumSource(spectralType, rangeType, exactRangeType);
            if (spectrumSource == null && trowErrorIfNotFound) {
                throw new InvalidOperationException($"No {spectralType} spectrum source of range {rangeType} in {Name}.");
            }
            return spectrumSource;
        }

        #endregion internal members

        #region Measurement

        /// <summary>
        /// Completes or rejects a requested flag set before measuring. The only change it may make
        /// is adding ExtrapolateLightSettingOfSampleMeasurement, and only for a unit with at most
        /// one channel of each kind. Any other gap throws a ProgrammableChannelException naming the
        /// missing flag.
        /// </summary>
        public void CheckRequestedCompensationsConsistencyForNormalization(ref ModuleCompensationFlags requestedCompensations) {
            // Multiple sources means two or more channels of any one kind. In that case the
            // extrapolation flag cannot be assumed and must be requested.
            var isMeasuredWithMultipleSources = TransmissionChannels.Count > 1 || ReflectionChannels.Count > 1 || BypassChannels.Count > 1;

            // none normalization -> we want a sample measurement
            if ((requestedCompensations & (Normalized | ModuleCompensationFlagsExtensions.CompensationsBasedOnNormalize)) == 0) {
                // A sample request with RelativePower but no extrapolation gets extrapolation
                // added on a single-source unit. For example, RelativePower alone becomes
                // RelativePower plus ExtrapolateLightSettingOfSampleMeasurement.
                if (requestedCompensations.HasFlag (RelativePower) && (requestedCompensations.HasFlag (ExtrapolateLightSettingOfSampleMeasurement) == false)) {
                    if (isMeasuredWithMultipleSources)
                        throw new ProgrammableChannelException(UniqueID,
                            string.Format("{0} '{1}' not specified".Localize(), "Compensations".Localize(), ExtrapolateLightSettingOfSampleMeasurement.ToDescription().Localize()),
                                Name);
                    else
                        requestedCompensations |= ExtrapolateLightSettingOfSampleMeasurement;
                }
                return;
            }
            // normalization -> we want a reference measurement
            if (requestedCompensations.HasFlag (ExtrapolateLightSettingOfSampleMeasurement) == false) {
                // Reached when Normalized or a normalize-based flag is requested; extrapolation is
                // added or demanded just as in the sample case.
                if (isMeasuredWithMultipleSources)
                    throw new ProgrammableChannelException(UniqueID,
                        string.Format("{0} '{1}' not specified".Localize(), "Compensations".Localize(), ExtrapolateLightSettingOfSampleMeasurement.ToDescription().Localize()),
                            Name);
                else
                    requestedCompensations |= ExtrapolateLightSettingOfSampleMeasurement;
            }
            // Bypass channels require RelativePower whenever a normalizing compensation
            // is requested.
            if (requestedCompensations.HasFlag (RelativePower) == false
                    && BypassChannels.Count > 0)
                throw new ProgrammableChannelException(UniqueID,
                    string.Format("{0} '{1}' not specified".Localize(), "Compensations".Localize(), RelativePower.ToDescription().Localize()),
                        Name);
            // A normalize-based flag requested without Normalized itself is rejected here.
            if (requestedCompensations.HasFlag (Normalized) == false) {
                throw new ProgrammableChannelException(UniqueID,
                    string.Format("{0} '{1}' not specified".Localize(), "Compensations".Localize(), Normalized.ToDescription().Localize()),
                        Name);
            }
            // Distance compensation is only accepted together with RfbCorrected.
            if (requestedCompensations.HasFlag (RfbCorrected) == false
                    && requestedCompensations.HasFlag (Distance)) {
                throw new ProgrammableChannelException(UniqueID,
                    string.Format("{0} '{1}' not specified".Localize(), "Compensations".Localize(), RfbCorrected.ToDescription().Localize()),
                        Name);
            }
        }

        /// <summary>
        /// Checks internal maximum, external minimum, external maximum and dark references in that
        /// order, so the first missing one decides the message. With ignoreMissingReferences the
        /// result is false instead of an exception.
        /// </summary>
        public bool CheckAvailableReferences4Normalization(ModuleCompensationFlags requestedCompensations, bool ignoreMissingReferences,
                UnitParameter unitParameter) {
            // Only the internal maximum reference throws its own exception type; the other three
            // throw ProgrammableChannelException.
            if (HasValuesForOrDoNotNeedAny4SampleMeasurement(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern,
                    requestedCompensations, unitParameter) == false) {
                if (ignoreMissingReferences) return false;
                else throw new MissingInternalMaximumReferenceException(UniqueID, "Please measure internal maximum reference before.".Localize(), Name);
            }
            if (HasValuesForOrDoNotNeedAny4SampleMeasurement(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour,
                    requestedCompensations, unitParameter) == false) {
                if (ignoreMissingReferences) return false;
                else throw new ProgrammableChannelException(UniqueID, "Please measure external minimum reference before.".Localize(), Name);
            }
            if (HasValuesForOrDoNotNeedAny4SampleMeasurement(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour,
                    requestedCompensations, unitParameter) == false) {
                if (ignoreMissingReferences) return false;
                else throw new ProgrammableChannelException(UniqueID, "Please measure external maximum reference before.".Localize(), Name);
            }
            if (HasValuesForOrDoNotNeedAny4SampleMeasurement(SpectralOperationBehavior.DarkMeasurementBehaviour,
                    requestedCompensations, unitParameter) == false) {
                if (ignoreMissingReferences) return false;
                else throw new ProgrammableChannelException(UniqueID, "Please measure dark values before.".Localize(), Name);
            }
            return true;
        }

        /// <summary>
        /// Reduces the usable or expected compensations to the steps reported for the given result
        /// mode. AllInOneChannel returns the whole list; the other modes return the highest step,
        /// plus a second one in some modes.
        /// </summary>
        public ModuleCompensationFlags[] GetResultSteps(ModuleResultFlags resultMode,
                ModuleCompensationFlags compensationFlags, bool forReferences, bool expected,
                bool getModuleSpecific = true, bool getModuleUnspecific = true, ISpectrumSource ssToCheck = null) {
            // compensationFlags is masked here by ref, so the expected list below is built from
            // the flags that survived, not from the caller's original value. Availability is
            // checked only when the unit is initialized.
            var availableCompensations = GetPossibleCompensationValues(ref compensationFlags,
                forReferences, IsInitialized, getModuleSpecific, getModuleUnspecific, ssToCheck);
            var expectedCompensations = new List<ModuleCompensationFlags>();
            var hasMultipleSources = TransmissionChannels.Count > 1 || ReflectionChannels.Count > 1 || BypassChannels.Count > 1;
            if (expected) {
                // The filter keeps a zero value and every value with exactly one bit set. Combined
                // enum members are skipped, and Distinct drops duplicate names for the same value.
                foreach (ModuleCompensationFlags smuc in Enum.GetValues(typeof(ModuleCompensationFlags)).Cast<ModuleCompensationFlags>().Distinct().Where(f => ((uint)f & ((uint)f - 1)) == 0)) {
                    if (smuc == BasicCompensations) continue;
                    if (smuc == ModuleCompensationFlags.ExtrapolateLightSettingOfSampleMeasurement) {
                        // Extrapolation is expected when requested, or on a single-source unit
                        // when any higher step is requested. For example, Normalized alone on a
                        // single-source unit also yields
                        // ExtrapolateLightSettingOfSampleMeasurement.
                        if (compensationFlags.HasFlag(smuc) || (compensationFlags > ModuleCompensationFlags.ExtrapolateLightSettingOfSampleMeasurement
                            && !hasMultipleSources))
                            expectedCompensations.Add (smuc);
                        continue;
                    }
                    if (compensationFlags.HasFlag (smuc))
                        expectedCompensations.Add (smuc);
                }
            }
            var results = expected ?
                expectedCompensations :
                availableCompensations;
            if (resultMode == ModuleResultFlags.AllInOneChannel) {
                return results.ToArray();
            }
            // The highest step overall and the highest module-specific step are found by numeric
            // enum order.
            var maxNormalizationCompensation = ModuleCompensationFlags.None;
            var maxNormalizationModuleCompensation = ModuleCompensationFlags.None;
            foreach (var smuc in results) {
                if (smuc > maxNormalizationCompensation)
                    maxNormalizationCompensation = smuc;
                if (smuc.IsModuleSpecific()) {
                    if (smuc > maxNormalizationModuleCompensation)
                        maxNormalizationModuleCompensation = smuc;
                }
            }
            // With no step above None, the result is a single default element when
            // getModuleSpecific is set and an empty array otherwise.
            if (maxNormalizationCompensation == ModuleCompensationFlags.None) {
                if (maxNormalizationCompensation != ModuleCompensationFlags.None || getModuleSpecific)
                    return new ModuleCompensationFlags[1];
                return new ModuleCompensationFlags[0];
            }
            if (resultMode == ModuleResultFlags.SingleChannels) {
                return new ModuleCompensationFlags[] { maxNormalizationCompensation };
            }
            // With RelativePower among the masked flags, it is reported next to the highest step
            // unless it is that step.
            if (resultMode == ModuleResultFlags.SameChannelsForRefMeas) {
                if (compensationFlags.HasFlag (RelativePower) == false) {
                    return new ModuleCompensationFlags[] { maxNormalizationCompensation };
                }
                if (maxNormalizationCompensation == ModuleCompensationFlags.RelativePower) {
                    return new ModuleCompensationFlags[] { ModuleCompensationFlags.RelativePower };
                }
                return new ModuleCompensationFlags[] { maxNormalizationCompensation,
                    ModuleCompensationFlags.RelativePower };
            }
            // Reports the highest step and the highest module-specific step, or one of them when
            // they are equal. With no module-specific step, the second element is None.
            if (resultMode == ModuleResultFlags.SameChannelsForERVerification) {
                if (maxNormalizationCompensation == maxNormalizationModuleCompensation) {
                    return new ModuleCompensationFlags[] { maxNormalizationCompensation };
                }
                return new ModuleCompensationFlags[] { maxNormalizationCompensation,
                    maxNormalizationModuleCompensation };
            }
            // Any other mode value is rejected.
            throw new ProgrammableChannelException(UniqueID, string.Format("Unknown result mode: {0}.", resultMode), Name);
        }

        /// <summary>
        /// Lists the compensations usable under the given flags and removes the unusable ones from
        /// current by masking it with the ones kept. For example, if current holds Normalized but
        /// light normalization is neither requested nor implied, Normalized is not listed and is
        /// cleared from current.
        /// </summary>
        public List<ModuleCompensationFlags> GetPossibleCompensationValues (ref ModuleCompensationFlags current, 
                bool forReferences, bool checkAvailability, bool getModuleSpecific = true, bool getModuleUnspecific = true, 
                ISpectrumSource ssToCheck = null) {
            // These switches are read from the incoming flags before the loop, so the masking at
            // the end does not affect them.
            var allowCombinations = current.HasFlag(Interlink);
            var useNormalize = current.HasFlag(ModuleCompensationFlags.Normalized);
            var useDistance = current.HasFlag(ModuleCompensationFlags.RfbCorrected);
            // A unit without bypass channels treats light normalization as granted.
            var useLight = current.HasFlag(ModuleCompensationFlags.RelativePower) || BypassChannels.Count == 0;
            // A unit with fewer than two channels of each kind treats extrapolation as granted.
            var useExtrapolation = current.HasFlag(ModuleCompensationFlags.ExtrapolateLightSettingOfSampleMeasurement)
                || ReflectionChannels.Count < 2 && TransmissionChannels.Count < 2 && BypassChannels.Count < 2;
            var availableCompensations = new List<ModuleCompensationFlags>();
            var newFlags = ModuleCompensationFlags.None;
            foreach (ModuleCompensationFlags smuc in Enum.GetValues(typeof(ModuleCompensationFlags)).Cast<ModuleCompensationFlags>().Distinct().Where(f => ((uint)f & ((uint)f - 1)) == 0)) {
                // These two values are never added to newFlags, so the final mask clears them from
                // current.
                if (smuc == ModuleCompensationFlags.BasicCompensations || smuc == ModuleCompensationFlags.TimeStampSynchronization)
                    continue;
                // skip module specific values if needed
                if (smuc.IsModuleSpecific() && !getModuleSpecific)
                    continue;
                // skip unspecific values if needed
                if (!smuc.IsModuleSpecific() && !getModuleUnspecific)
                    continue;
                // Steps up to Interlink are always offered. Higher steps need Interlink for
                // combinations. Normalized and the steps above it also need extrapolation and light
                // normalization, must not be for references, and Normalized must be requested for
                // the steps above it.
                if (smuc <= ModuleCompensationFlags.Interlink
                        || (smuc < ModuleCompensationFlags.ExtrapolateLightSettingOfSampleMeasurement && allowCombinations)
                        || smuc == ModuleCompensationFlags.ExtrapolateLightSettingOfSampleMeasurement
                        || (smuc == ModuleCompensationFlags.WavelengthShift
                                && current.HasFlag(ModuleCompensationFlags.ExtrapolateLightSettingOfSampleMeasurement) && ApplyWaveTrace)
                        || (smuc == ModuleCompensationFlags.RelativePower
                                && useExtrapolation && allowCombinations && BypassChannels.Count > 0)
                        || (smuc == ModuleCompensationFlags.Normalized
                                && useExtrapolation && allowCombinations && useLight && forReferences == false)
                        || (smuc > ModuleCompensationFlags.Normalized && useExtrapolation
                                && allowCombinations && useLight && forReferences == false && useNormalize)
                        ) {
                    // Distance passes the step rules but is kept only when RfbCorrected is
                    // requested.
                    if (smuc == ModuleCompensationFlags.Distance
                            && !useDistance) {
                        continue;
                    }
                    // The checks below drop a step when the unit lacks the standard, channels or
                    // calibration data it needs.
                    if (checkAvailability) {
                        if (smuc == ModuleCompensationFlags.Black) {
                            // Black needs a minimum reference standard and reflection channels. It
                            // is dropped when auto dark referencing is on for a unit without
                            // bypass channels.
                            if (ReflectionMinimumReferenceStandard == null || ReflectionChannels.Count == 0 || (BypassChannels.Count == 0 && AutoDarkReference)) {
                                continue;
                            }
                            if (BypassChannels.Count > 0 && IgnoresMinimumReferenceForNormalization) {
                                continue;
                            }
                        } else if (smuc == ModuleCompensationFlags.White) {
                            // White needs a maximum reference standard and at least one reflection
                            // or emission channel.
                            if (ReflectionMaximumReferenceStandard == null) {
                                continue;
                            }
                            if (ReflectionChannels.Count == 0 && EmissionChannels.Count == 0) {
                                continue;
                            }
                        } else if (smuc == ModuleCompensationFlags.RfbCorrected
                                || smuc == ModuleCompensationFlags.Distance) {
                            if (ReflectionFeedBack == null) {
                                continue;
                            }
                            // Distance is only checked against InfoDistanceCompensation once the
                            // unit is initialized; before that, reflection feedback alone is
                            // enough.
                            if (IsInitialized && smuc == ModuleCompensationFlags.Distance
                                    && InfoDistanceCompensation.IsAvailable == false) {
                                continue;
                            }
                        } else if (smuc == ModuleCompensationFlags.AdditionalCorrection) {
                            if (AdditionalCorrectionR == null && AdditionalCorrectionT == null) {
                                continue;
                            }
                        } else if (smuc == ModuleCompensationFlags.RevisionPixelCompensated) {
                            // For these data-based steps, a given source must have the data
                            // itself; without one, any source having it is enough.
                            if (ssToCheck != null && ssToCheck.CompensationInfo.HasRevisionPixelInfo == false) {
                                continue;
                            }
                            if (ssToCheck == null && SpectrumSources.Any(ss => ss.CompensationInfo.HasRevisionPixelInfo) == false) {
                                continue;
                            }
                        } else if (smuc == ModuleCompensationFlags.Correction3S) {
                            if (ssToCheck != null && ssToCheck.CompensationInfo.Has3SCompensationInfo == false) {
                                continue;
                            }
                            if (ssToCheck == null && SpectrumSources.Any(ss => ss.CompensationInfo.Has3SCompensationInfo) == false) {
                                continue;
                            }
                        } else if (smuc == ModuleCompensationFlags.Nonlinearity) {
                            if (ssToCheck != null && ssToCheck.CompensationInfo.HasNonLinearityInfo == false) {
                                continue;
                            }
                            if (ssToCheck == null && SpectrumSources.Any(ss => ss.CompensationInfo.HasNonLinearityInfo) == false) {
                                continue;
                            }
                        } else if (smuc == ModuleCompensationFlags.StraylightDiffuse) {
                            if (ssToCheck != null && ssToCheck.CompensationInfo.HasStraylightDiffuseInfo == false) {
                                continue;
                            }
                            if (ssToCheck == null && SpectrumSources.Any(ss => ss.CompensationInfo.HasStraylightDiffuseInfo) == false) {
                                continue;
                            }
                        } else if (smuc == ModuleCompensationFlags.Matrix) {
                            if (ssToCheck != null && ssToCheck.CompensationInfo.HasMatrixCompensationInfo == false) {
                                continue;
                            }
                            if (ssToCheck == null && SpectrumSources.Any(ss => ss.CompensationInfo.HasMatrixCompensationInfo) == false) {
                                continue;
                            }
                        } else if (smuc == ModuleCompensationFlags.InternalDetectorTemperature) {
                            if (ssToCheck != null && ssToCheck.CompensationInfo.HasTemperatureCompensationInfo == false) {
                                continue;
                            }
                            if (ssToCheck == null && SpectrumSources.Any(ss => ss.CompensationInfo.HasTemperatureCompensationInfo) == false) {
                                continue;
                            }
                        } else if (smuc == ModuleCompensationFlags.SpectralSensitivity) {
                            if (ssToCheck != null && ssToCheck.CompensationInfo.HasSpectralSensitivityInfo == false) {
                                continue;
                            }
                            // Without ssToCheck, SpectralSensitivity is stricter than the other
                            // steps: every source must have the data. All labels must also match
                            // the first source's non-blank label, ignoring case. For example,
                            // labels "A" and "a" pass, but "A" and "B" drop the step.
                            if (ssToCheck == null) {
                                if (SpectrumSources.Any(ss => ss.CompensationInfo.HasSpectralSensitivityInfo == false))
                                    continue;
                                string labelToCheck = SpectrumSources.FirstOrDefault()?.CompensationInfo.InfoSpectralSensitivity.Label;
                                if (string.IsNullOrWhiteSpace(labelToCheck) || SpectrumSources.Any(ss => string.Compare(labelToCheck,
                                        ss.CompensationInfo.InfoSpectralSensitivity.Label, true) != 0))
                                    continue;
                            }
                        }

                    }
                    availableCompensations.Add (smuc);
                    newFlags |= smuc;
                }
            }
            // The kept steps form the mask, so a requested step that failed any check above is
            // cleared from the caller's flags.
            current &= newFlags;
            return availableCompensations;
        }

        /// <summary>
        /// Returns a new list, so the caller can enumerate it without holding the lock. The
        /// spectrum arrays inside are shared with the history, and the result is null when the
        /// history field is null.
        /// </summary>
        public List<SpectralChannelData[]> GetSampleMeasurementHistory() {
            lock(_sampleMeasurementHistoryLock) { 
                return _sampleMeasurementHistory?.ToList();
            }
        }

        /// <summary>
        /// Appends the newest spectrum, then trims, so the history never stays above its size after
        /// a push.
        /// </summary>
        private void PushSampleMeasurement(SpectralChannelData[] spectrum) {
            lock(_sampleMeasurementHistoryLock) { 
                _sampleMeasurementHistory.AddToBack(spectrum);
                TrimSampleMeasurementHistory();
            }
        }

        /// <summary>
        /// The lock is re-entrant, so taking it again when called from PushSampleMeasurement does
        /// not block. Oldest entries are dropped first, and a size of zero or less empties the
        /// history.
        /// </summary>
        private void TrimSampleMeasurementHistory() {
            lock(_sampleMeasurementHistoryLock) { 
                while (_sampleMeasurementHistory.Count > SampleMeasurementHistorySize)
                    _sampleMeasurementHistory.RemoveFromFront();
            }
        }

        #endregion Measurement

        #region ProgrammalbeChannel-Settings

        [CALREFEN.Composables.Property("SampleMeasurementHistory", "", "", "",
            IsVisible = false)]
        public SampleMeasurementHistoryData SampleMeasurementHistory {
            // Builds a new snapshot on each read, with every spectrum serialized to XML per
            // channel in history order.
            get {
                return new SampleMeasurementHistoryData {
                    Measurements = (from x in GetSampleMeasurementHistory() select new SampleMeasurementHistoryMeasurementData {
                        ChannelData = (from y in x select new SampleMeasurementHistorySpectralChannelData {
                            SourceID = y.SourceID,
                            SourceName = y.SourceName,
                            Spectrum = new CALREFEN.Data.SpectrumDataModel (y.Data).ToXml()
                        }).ToArray()
                    }).ToArray()
                };
            }
            set {
                // A null value leaves the history as it is, while a value with null Measurements
                // clears it.
                if (value == null)
                    return;
                lock(_sampleMeasurementHistoryLock) {              
                    // The whole restore runs under one lock, so readers never see a partly
                    // restored history.
                    _sampleMeasurementHistory.Clear();
                    if (value.Measurements == null)
                        return;
                    // Pushing appends to the back and trimming drops from the front, so the newest
                    // entry ends up last. The stored list is walked in order, oldest first, so its
                    // last entry, the most recent, is pushed last and survives trimming when
                    // the restored list is longer than SampleMeasurementHistorySize.
                    foreach (var measurement in value.Measurements) {
                        PushSampleMeasurement(measurement.ChannelData.Select(x => new SpectralChannelData (x.SourceID, x.SourceName,
                            CALREFEN.Data.SpectrumDataModel.FromXml (x.Spectrum).ToSpectrum()
                        )).ToArray());
                    }
                }
            }
        }
        #endregion ProgrammalbeChannel-Settings

        /// <summary>
        /// Public and static, so a change here applies to every unit in the process.
        /// </summary>
        public static double MaxAllowedIntegTimeDifference = 0.001;
        #region class SmuState

        /// <summary>
        /// Groups a unit, its parameters, frames, modules, streaming state and read mode as plain
        /// fields with no behavior of its own.
        /// </summary>
        private class SmuState {
            public ISpectralMeasurementUnit Smu;
            public SpectralUnitParameter Para;
            public List<SpectralFrameBase> Frames;
            public List<ISpectralModule> Modules;
            public bool WasStreaming;
            public ReadMode ReadMode;
        }
        #endregion class SmuState
    }
}
