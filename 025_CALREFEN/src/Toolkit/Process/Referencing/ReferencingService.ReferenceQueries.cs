/*
 * Decides whether a new reference result may replace the previous one, turns spectral reference
 * checks into a tolerance level with measurement and expiration times, and answers queries about
 * references, lamp status and referencing needs. Supported reference types, display-name keys and
 * compensation data indices are all derived from the measurement unit's kind and the flags in
 * ReferenceMeasurementType. The queries read shared state on the service: the References map of
 * per-unit result collections, the ExternalReferenceMeasurements and InternalReferenceMeasurements
 * lookups keyed by unit name, and CurrentLampStatus, which is always read under its own lock. Unit
 * names from callers are resolved through EnsureMeasurementUnitNameValid before any of this state
 * is used.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CALREFEN.ADS;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Logging;
using CALREFEN.Toolkit.Extensions;
using CALREFEN.UI;

namespace CALREFEN.Toolkit.Process.Referencing
{
    /// <summary>
    /// Base class for managing internal spectral references. Holds all reference data for all measurement units
    /// </summary>
    /// <seealso cref="IReferencingService" />
    public partial class ReferencingService : InitializableBase, IReferencingService
    {
        #region Some interesting functions

        /// <summary>
        /// Determines whether [is acceptable tolerance level change] [the specified tolerance level].
        /// </summary>
        /// <param name="measurementUnit">The measurement unit.</param>
        /// <param name="result">The result.</param>
        /// <param name="oldToleranceLevel">The old tolerance level.</param>
        /// <param name="showDialog">if set to <c>true</c> [show dialog].</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns></returns>
        protected bool CanUseReferenceMeasurement(IMeasurementUnit measurementUnit, ReferenceMeasurementResultBase result, ToleranceLevel oldToleranceLevel, ref bool showDialog, string errorMessage)
        {
            // Only spectral results can trigger operator dialogs; all other results, and any call
            // with showDialog false, skip to the rule check at the end. That check accepts a Safe
            // result, anything when the old level was Undetermined, Warning or Error after Error,
            // and Warning after Warning. For example, old Warning and new Error is rejected, while
            // old Error and new Warning is accepted.
            var spectralReferenceMeasurementResultBase = result as SpectralReferenceMeasurementResult; // iff null, do not perform compensation query dialog

            // showDialog is passed by ref so the caller can pass the same flag for each lamp or
            // detector; once it is cleared here, later calls use the rule-based check instead of
            // showing another dialog.
            if (showDialog && spectralReferenceMeasurementResultBase != null)
            {
                // The event text is built once and reused as the body or the formatted argument in
                // every dialog below.
                var eventText = GetReferenceEventText(measurementUnit, result.MeasurementUnitName, false, result.ToleranceLevel, result.ReferenceMeasurementType,errorMessage);

                // A drop from Safe to Warning asks the operator, and the dialog's answer is the
                // decision. This branch returns before the flag reset at the end, so showDialog
                // keeps its value for the caller.
                if (result.ToleranceLevel == ToleranceLevel.Warning && oldToleranceLevel == ToleranceLevel.Safe)
                {
                    return AcceptReferenceMsgBox(new DialogRequest(
                        "Referencing",
                        "CAPTION_Unsafe_reference_measurement".ToLocalizableText(),
                        "ASK_REJECT {0}WRN_REFERENCE_BAD".ToLocalizableText(eventText),
                        MessageDialogStyle.AffirmativeAndNegative,
                        InputRequestScope.Measurement,
                        "BUTTON_Deny".ToLocalizableText(),
                        "BUTTON_Accept_anyway".ToLocalizableText()));
                }
                // A Warning result after Invalid, Warning or Error is not a worsening, so the
                // operator only sees an informational OK dialog.
                if (result.ToleranceLevel == ToleranceLevel.Warning)
                {
                    if (oldToleranceLevel == ToleranceLevel.Invalid || oldToleranceLevel == ToleranceLevel.Warning || oldToleranceLevel == ToleranceLevel.Error)
                    {
                        // The dialog's return value is ignored here; the result is accepted
                        // whatever the operator clicks.
                        AcceptReferenceMsgBox(new DialogRequest(
                            "Referencing",
                            "CAPTION_Unsafe_reference_measurement".ToLocalizableText(),
                            eventText,
                            MessageDialogStyle.AffirmativeAndNegative,
                            InputRequestScope.Measurement,
                            "OK".ToLocalizableText()));
                        return true;
                    }
                }
                // A drop to Error from Safe or Warning asks the operator, using the
                // NegativeAndAffirmative style rather than the style used for the Warning question
                // above.
                if (result.ToleranceLevel == ToleranceLevel.Error)
                {
                    if (oldToleranceLevel == ToleranceLevel.Safe || oldToleranceLevel == ToleranceLevel.Warning)
                    {
                        return AcceptReferenceMsgBox(new DialogRequest(
                            "Referencing",
                            "CAPTION_Invalid_reference_measurement".ToLocalizableText(),
                            "ASK_REJECT {0}WRN_REFERENCE_BAD".ToLocalizableText(eventText),
                            MessageDialogStyle.NegativeAndAffirmative,
                            InputRequestScope.Measurement,
                            "BUTTON_Deny".ToLocalizableText(),
                            "BUTTON_Accept_anyway".ToLocalizableText()));
                    }
                }
                // An Error result after Invalid or Error only informs the operator and is then
                // accepted.
                if (result.ToleranceLevel == ToleranceLevel.Error)
                {
                    if (oldToleranceLevel == ToleranceLevel.Invalid || oldToleranceLevel == ToleranceLevel.Error)
                    {
                        AcceptReferenceMsgBox(new DialogRequest(
                            "Referencing",
                            "CAPTION_Invalid_reference_measurement".ToLocalizableText(),
                            eventText,
                            MessageDialogStyle.NegativeAndAffirmative,
                            InputRequestScope.Measurement,
                            "OK".ToLocalizableText()));
                        return true;
                    }
                }
                // Reached when no branch matched, for example a Safe result after Error, or any
                // result after Undetermined; such results are accepted without a dialog.
                showDialog = false; // Skip further dialogs (for other lamps / detectors). Only one dialog to accept/deny the reference measurement as a whole should be shown.
                return true;
            }

            // Allow only refs with a tolerance level better / equal or higher than the one before.
            return result.ToleranceLevel == ToleranceLevel.Safe ||
                   (oldToleranceLevel == ToleranceLevel.Invalid && result.ToleranceLevel.IsValidAndNotErrorOrUndetermined()) ||
                   oldToleranceLevel == ToleranceLevel.Undetermined ||
                   (oldToleranceLevel == ToleranceLevel.Error && (result.ToleranceLevel == ToleranceLevel.Error || result.ToleranceLevel == ToleranceLevel.Warning)) ||
                   (oldToleranceLevel == ToleranceLevel.Warning && result.ToleranceLevel == ToleranceLevel.Warning);
        }

        /// <summary>
        /// Gets the maximum refresh time for a reference measurement from the channel described by <paramref name="spectralMeasurementUnit"/>.
        /// </summary>
        /// <param name="referenceMeasurementType">Type of the reference measurement.</param>
        /// <param name="spectralMeasurementUnit">The spectral measurement unit.</param>
        /// <returns></returns>
        public static TimeSpan? GetMaxRefreshTimeForReferenceMeasurement(ReferenceMeasurementType referenceMeasurementType, ISpectralMeasurementUnit spectralMeasurementUnit)
        {
            // External settings are checked first, so a unit that provides both settings
            // interfaces and gets a type with external and internal flags receives the external
            // refresh time.
            var externalReferenceProvider = spectralMeasurementUnit as ISpectralExternalReferenceMeasurementSettings;
            if (externalReferenceProvider != null)
            {
                // HasFlag on the combined value is true only when both external flags are set, so
                // the two single-flag checks already cover it; any external flag selects the
                // external refresh time.
                if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMax | ReferenceMeasurementType.ExternalMin) ||
                    referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMax) ||
                    referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMin))
                {
                    return TimeSpan.FromSeconds(externalReferenceProvider.MaxRefreshTimeInSecondsForExternalReference);
                }
            }
            // Internal settings are only consulted when the external branch did not return.
            var internalReferenceProvider = spectralMeasurementUnit as IInternalReferenceMeasurementSettings;

            if (internalReferenceProvider != null)
            {
                if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.Internal))
                {
                    return TimeSpan.FromSeconds(internalReferenceProvider.MaxRefreshTimeInSecondsForInternalReference);
                }
            }

            // Null when the unit implements neither settings interface or the type carries no flag
            // matching the interface it implements.
            return null;
        }

        /// <summary>
        /// Propagates the reference updated event if the result is published for all clients.
        /// </summary>
        /// <param name="refMeas">The reference meas.</param>
        protected void PropagateReferenceUpdatedEvent(ReferenceMeasurementResultBase refMeas)
        {
            // Results that fail the validity check are only published when
            // PublishRejectedReferences is set. The result counts as freshly measured, not loaded,
            // so wasLoaded is false.
            if (refMeas.ToleranceLevel.IsValidAndNotErrorOrUndetermined() || PublishRejectedReferences)
            {
                InvokeReferenceUpdatedEvent(refMeas, false);
            }
        }

        /// <summary>
        /// Measures the resistance reference.
        /// </summary>
        /// <param name="resistanceMeasurementUnit">The resistance measurement unit.</param>
        /// <param name="referenceMeasurementType">Type of the reference measurement.</param>
        /// <param name="contextFlags">The context flags.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <exception cref="System.InvalidOperationException">Measurement unit {0} is reading when it should not!</exception>
        protected void MeasureResistanceReference(IResistanceMeasurementUnit resistanceMeasurementUnit,
            ReferenceMeasurementType referenceMeasurementType, ReferencingServiceExecutionContextFlags contextFlags, CancellationToken cancellationToken)
        {
            // Only an ExternalMin reference causes a reading on a resistance unit; every other
            // type leaves the unit untouched.
            if (referenceMeasurementType == ReferenceMeasurementType.ExternalMin)
            {
                // The unit is switched to standard behavior and single trigger before reading, so
                // Read should take exactly one reading and finish.
                resistanceMeasurementUnit.OperationBehavior = ResistanceOperationBehavior.Standard;
                resistanceMeasurementUnit.TriggerMode = TriggerMode.Single;
                resistanceMeasurementUnit.Read();
                // If the unit is still reading after Read returns, the reference could be
                // incomplete, so this throws instead of continuing.
                if (resistanceMeasurementUnit.IsReading)
                {
                    throw new InvalidOperationException(@"Measurement unit {0} is reading when it should not!".FormatWith(resistanceMeasurementUnit));
                }
            }
        }
        
        /// <summary>
        /// Qualifies the reference results.
        /// </summary>
        /// <param name="smu">The smu.</param>
        /// <param name="operationBehaviorsList">The operation behaviors list.</param>
        /// <param name="referenceMeasurementType">Type of the reference measurement.</param>
        /// <param name="detailedReferenceFlags">The detailed reference flags.</param>
        /// <param name="detailedErrorMessage">The detailed error message.</param>
        /// <param name="measurementTime">The measurement time.</param>
        /// <param name="expirationTime">The expiration time.</param>
        /// <returns></returns>
        public static ToleranceLevel QualifyReferenceResults(ISpectralMeasurementUnit smu, List<SpectralOperationBehavior> operationBehaviorsList, ReferenceMeasurementType referenceMeasurementType, out DetailedReferenceStatusFlags detailedReferenceFlags, out string detailedErrorMessage, out DateTime? measurementTime, out DateTime? expirationTime)
        {
            // missingBehaviors is filled with the operation behaviors for which the unit reports
            // that normalization with mechanical, spectrum source and temperature compensation
            // data cannot be done.
            var missingBehaviors = new List<SpectralOperationBehavior>();
            smu.CheckNormalizationCanBeDone(missingBehaviors, ModuleCompensationFlags.MechanicalCompensationData | ModuleCompensationFlags.SpectrumSourceCompensation | ModuleCompensationFlags.TemperatureCompensationData);
            // Flags are evaluated at the current UTC time and returned through the out parameter.
            CheckUnsafeInvalidFlags(smu, operationBehaviorsList, missingBehaviors, DateTime.UtcNow, out detailedReferenceFlags);
            // A null flag set is treated as NoFlags, which qualifies as Safe below.
            var referenceStatus = detailedReferenceFlags.ReferenceFlags ?? ReferenceStatusFlags.NoFlags;
            detailedErrorMessage = GetLocalizableReferenceDetailMessages(smu, referenceMeasurementType, operationBehaviorsList, referenceStatus, detailedReferenceFlags.UnsafeFlags, detailedReferenceFlags.InvalidFlags, false);

            // mTime and endTime are passed by ref to GetTimes for each behavior in turn.
            DateTime? mTime = null, endTime = null;
            // If any requested behavior lacks compensation data, neither time is reported.
            if (operationBehaviorsList.Any(x => missingBehaviors.Contains(x)))
            {
                measurementTime = null;
                expirationTime = null;
            }
            else
            {
                // Seeding with MinValue and MaxValue lets the loop keep the latest start and the
                // earliest end. Example: behaviors with times 10:00 to 12:00 and 10:05 to 11:30
                // give measurement time 10:05 and expiration 11:30.
                measurementTime = DateTime.MinValue;
                expirationTime = DateTime.MaxValue;
                // GetTimes is called on this cast without a null check, so in this branch smu must
                // derive from SpectralMeasurementUnitBase.
                var spectralMeasurementUnitBase = smu as SpectralMeasurementUnitBase;

                // calculate the measurement time: present the latest time any operation was perfromed as the common measurement time for all operations.
                foreach (var behavior in operationBehaviorsList)
                {
                    spectralMeasurementUnitBase.GetTimes(behavior, ref mTime, ref endTime);
                    if (mTime != null && measurementTime != null && mTime.Value > measurementTime.Value)
                    {
                        measurementTime = mTime;
                    }
                    if (endTime != null && expirationTime != null && endTime.Value < expirationTime.Value)
                    {
                        expirationTime = endTime;
                    }
                }
                // No behavior supplied an end time, so no expiration is reported. measurementTime
                // is not reset the same way and stays MinValue if no start time was found.
                if (expirationTime == DateTime.MaxValue)
                {
                    expirationTime = null;
                }
            }

            // The tolerance level depends only on the status flags. With no flag set the level is
            // Safe; if any bit lies in InvalidBitmask it is Error; any other flag gives Warning.
            if (referenceStatus == ReferenceStatusFlags.NoFlags)
            {
                return ToleranceLevel.Safe;
            }
            if ((referenceStatus & ReferenceStatusFlags.InvalidBitmask) != 0)
            {
                return ToleranceLevel.Error;
            }
            return ToleranceLevel.Warning;
        }

        /// <summary>
        /// Gets the supported reference measurement types.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ReferenceMeasurementTypeInfo> GetSupportedReferenceMeasurementTypes()
        {
            // The cast selects the array overload, where null means every known unit.
            return GetSupportedReferenceMeasurementTypes((string[])null);
        }

        /// <summary>
        /// Gets the supported reference measurement types.
        /// </summary>
        /// <param name="measurementUnit">The measurement unit.</param>
        /// <returns></returns>
        public IEnumerable<ReferenceMeasurementTypeInfo> GetSupportedReferenceMeasurementTypes(string measurementUnit)
        {
            // A single name is wrapped in an array so the array overload does the name validation.
            return GetSupportedReferenceMeasurementTypes(new[] { measurementUnit });
        }

        /// <summary>
        /// Gets the supported reference measurement types.
        /// </summary>
        /// <param name="measurementUnits">The measurement units.</param>
        /// <returns></returns>
        public IEnumerable<ReferenceMeasurementTypeInfo> GetSupportedReferenceMeasurementTypes(string[] measurementUnits)
        {
            var result = new List<ReferenceMeasurementTypeInfo>();

            // A null or empty array selects every unit. Otherwise each name is resolved to its
            // unit through EnsureMeasurementUnitNameValid, which is also used as a unit lookup
            // elsewhere.
            var measurementUnitArray = (measurementUnits == null || !measurementUnits.Any()) ? GetMeasurementUnits().ToArray() : measurementUnits.Select(EnsureMeasurementUnitNameValid).ToArray();

            foreach (var measurementUnit in measurementUnitArray)
            {
                // The unit name is the key into both the external and internal reference lookups.
                var type = measurementUnit.Name;
                ReferenceMeasurementTypeInfo referenceType;

                IExternalReferenceMeasurement externalReference;
                // Each unit yields up to three entries, in the order ExternalMax, ExternalMin,
                // Internal, depending on which steps its external reference enables and whether an
                // internal reference is registered.
                if (ExternalReferenceMeasurements.TryGetValue(type, out externalReference))
                {
                    if (externalReference.ExternalMaximumReferenceStep)
                    {
                        // Automatic support is evaluated per type through
                        // CheckIfAutomaticReferencingIsSupported, which resolves the unit from its
                        // name again.
                        referenceType = new ReferenceMeasurementTypeInfo(ReferenceMeasurementType.ExternalMax, type, GetMaximumReferenceName(measurementUnit), CheckIfAutomaticReferencingIsSupported(type, ReferenceMeasurementType.ExternalMax));

                        result.Add(referenceType);
                    }

                    if (externalReference.ExternalMinimumReferenceStep)
                    {
                        referenceType = new ReferenceMeasurementTypeInfo(ReferenceMeasurementType.ExternalMin, type, GetMinimumReferenceName(measurementUnit), CheckIfAutomaticReferencingIsSupported(type, ReferenceMeasurementType.ExternalMin));
                        result.Add(referenceType);
                    }
                }

                IInternalReferenceMeasurement internalReference;
                // An internal entry is added whenever the unit has a registered internal
                // reference; no step flag is checked.
                if (InternalReferenceMeasurements.TryGetValue(type, out internalReference))
                {
                    referenceType = new ReferenceMeasurementTypeInfo(ReferenceMeasurementType.Internal, type, GetInternalReferenceName(measurementUnit), CheckIfAutomaticReferencingIsSupported(type, ReferenceMeasurementType.Internal));

                    result.Add(referenceType);
                }
            }

            // The list is empty if no selected unit has any registered reference.
            return result;
        }

        /// <summary>
        /// Gets the reference names.
        /// </summary>
        /// <param name="measurementUnit">The measurement unit.</param>
        /// <param name="referenceMeasurementType">Type of the reference measurement.</param>
        /// <param name="shortName">if set to <c>true</c> [short name]; otherwise <c>long name</c>.</param>
        /// <returns>A string containg both reference names, separated by / and brackets.</returns>
        public static LocalizableText GetLocalizableReferenceNames(IMeasurementUnit measurementUnit, ReferenceMeasurementType referenceMeasurementType, bool shortName = false)
        {
            // Short names use the raw keys, while long names prefix each key with "FullLc".
            // Example: ExternalMax|ExternalMin on a spectral unit that is neither
            // transmission-only nor reflection-only joins ReflectionMaximumReferenceName and
            // ReflectionTransmissionMinimumReferenceName with "/".
            if (shortName)
            {
                return GetReferenceNames(measurementUnit, referenceMeasurementType).Select(s => s.ToLocalizableText()).JoinToLocalizableText("/");
            }
            return GetReferenceNames(measurementUnit, referenceMeasurementType).Select(s => ("FullLc" + s).ToLocalizableText()).JoinToLocalizableText("/");
        }

        /// <summary>
        /// Keys are collected in the order maximum, minimum, internal; a type with none of these
        /// flags gives an empty array.
        /// </summary>
        private static string[] GetReferenceNames(IMeasurementUnit measurementUnit, ReferenceMeasurementType referenceMeasurementType)
        {
            var result = new List<string>();

            if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMax))
            {
                result.Add(GetMaximumReferenceName(measurementUnit));
            }
            if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMin))
            {
                result.Add(GetMinimumReferenceName(measurementUnit));
            }
            if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.Internal))
            {
                result.Add(GetInternalReferenceName(measurementUnit));
            }

            return result.ToArray();
        }

        /// <summary>
        /// Gets the maximum external reference name.
        /// </summary>
        /// <param name="measurementUnit">The measurement unit.</param>
        /// <returns></returns>
        private static string GetMaximumReferenceName(IMeasurementUnit measurementUnit)
        {
            // Spectral units get a reflection or transmission key depending on whether they are
            // transmission-only; any other unit gets the generic key.
            var sMeasurementUnit = measurementUnit as SpectralMeasurementUnitBase;
            if (sMeasurementUnit != null)
            {
                if (!sMeasurementUnit.IsTransmissionOnly())
                {
                    return "ReflectionMaximumReferenceName";
                }
                return "TransmissionMaximumReferenceName";
            }
            return "GenericMaximumReferenceName";
        }

        /// <summary>
        /// Gets the minimum external reference name.
        /// </summary>
        /// <param name="measurementUnit">The measurement unit.</param>
        /// <returns></returns>
        private static string GetMinimumReferenceName(IMeasurementUnit measurementUnit)
        {
            // A spectral unit that is not reflection-only gets the combined
            // reflection-transmission key. Resistance units have their own key, and all other
            // units fall back to the generic one.
            var sMeasurementUnit = measurementUnit as SpectralMeasurementUnitBase;
            if (sMeasurementUnit != null)
            {
                if (!sMeasurementUnit.IsReflectionOnly())
                {
                    return "ReflectionTransmissionMinimumReferenceName";
                }
                return "ReflectionMinimumReferenceName";
            }
            if (measurementUnit is IResistanceMeasurementUnit)
            {
                return "ResistanceMinimumReferenceName";
            }
            return "GenericMinimumReferenceName";
        }

        /// <summary>
        /// The same key is returned for every unit.
        /// </summary>
        private static string GetInternalReferenceName(IMeasurementUnit measurementUnit)
        {
            return "GenericInternalReferenceName";
        }

        /// <summary>
        /// Maps a single reference type and behavior to a slot: Reflection uses 0 for Internal, 2
        /// for ExternalMax and 4 for ExternalMin. Transmission, Absorption and OpticalLength use 1,
        /// 3 and 5 for any reference type that passes the checks.
        /// </summary>
        protected static int GetSpectrumSourceCompensationDataIndex(ReferenceMeasurementType referenceMeasurementType, SpectralOperationBehavior operationBehavior)
        {
            // None has no slot and is rejected before the type checks.
            if (operationBehavior == SpectralOperationBehavior.None)
            {
                throw new ArgumentException("Operation behavior \"{0}\" is not a valid argument for this function!".FormatWith(operationBehavior));
            }

            // Only these two combinations are rejected up front. Any other combined value passes
            // this check and reaches the switch.
            if (referenceMeasurementType == (ReferenceMeasurementType.ExternalMax | ReferenceMeasurementType.ExternalMin | ReferenceMeasurementType.Internal) || referenceMeasurementType == (ReferenceMeasurementType.ExternalMax | ReferenceMeasurementType.ExternalMin))
            {
                throw new ArgumentException("Reference measurement typ \"{0}\" is not valid argument. You may use this function with \"{1}\", \"{2}\" or \"{3}\" as parameter!".FormatWith(referenceMeasurementType, ReferenceMeasurementType.ExternalMax, ReferenceMeasurementType.ExternalMin, ReferenceMeasurementType.Internal));
            }

            switch (operationBehavior)
            {
                case SpectralOperationBehavior.Reflection:
                    {
                        if (referenceMeasurementType == ReferenceMeasurementType.Internal)
                        {
                            return 0;
                        }
                        if (referenceMeasurementType == ReferenceMeasurementType.ExternalMax)
                        {
                            return 2;
                        }
                        if (referenceMeasurementType == ReferenceMeasurementType.ExternalMin)
                        {
                            return 4;
                        }
                    }
                    // A Reflection call with a type other than the three single flags falls
                    // through to the final throw.
                    break;
                case SpectralOperationBehavior.Transmission:
                    return 1;
                case SpectralOperationBehavior.Absorption:
                    return 3;
                case SpectralOperationBehavior.OpticalLength:
                    return 5;
            }
            throw new ArgumentException($"Could not determine index for behavior \"{operationBehavior}\" for reference measurement \"{referenceMeasurementType}\"");
        }
        #endregion

        #region Protected and Privated functions
        /// <summary>
        /// Spectral units are tested before resistance units; any other implementation throws.
        /// </summary>
        protected virtual ReferenceResultMap BuildResultMapForMeasurementUnit(IMeasurementUnit measurementUnit)
        {
            var smu = measurementUnit as ISpectralMeasurementUnit;
            if (smu != null)
            {
                return ReferenceResultMap.BuildDefaultMap(smu);
            }
            var rmu = measurementUnit as IResistanceMeasurementUnit;
            if (rmu != null)
            {
                return ReferenceResultMap.BuildDefaultMap(rmu);
            }
            throw new ArgumentException("Unsupported implementation of IMeasurementUnit");
        }

        /// <summary>
        /// The unit is looked up by name. Only a spectral unit that is initialized has its
        /// reference-required state reset, but the event is raised even if no unit matches.
        /// </summary>
        protected void InvokeReferenceUpdatedEvent(ReferenceMeasurementResultBase referenceMeasurementResult, bool wasLoaded)
        {
            var smu = MeasurementUnits.FirstOrDefault(m => m.Name == referenceMeasurementResult.MeasurementUnitName) as ISpectralMeasurementUnit;
            if (smu != null && smu.IsInitialized)
            {
                smu.ResetReferenceMeasurementIsRequired();
            }

            // The null-conditional invoke skips raising the event when there are no subscribers.
            ReferenceUpdated?.Invoke(this, new ReferenceUpdatedEventArgs(referenceMeasurementResult, wasLoaded));
        }

        /// <summary>
        /// Only ValidNotProcessed scans are rejected; every other validity value passes.
        /// </summary>
        protected virtual bool VerifyChannelScanIsValid(ChannelScan scans)
        {
            if (scans.Validity == ScanValidity.ValidNotProcessed)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// SelectMany is deferred, so References is read when the caller enumerates the result, not
        /// when this method returns.
        /// </summary>
        public IEnumerable<ReferenceMeasurementResultBase> GetReferences()
        {
            return References.Values.SelectMany(rm => rm.Values);
        }

        public IEnumerable<ReferenceMeasurementResultBase> GetReferences(string measurementUnitName)
        {
            // The name is validated first, so an unknown unit fails there before the missing-data
            // check.
            EnsureMeasurementUnitNameValid(measurementUnitName);
            if (!References.ContainsKey(measurementUnitName))
            {
                throw new InvalidOperationException("No reference data for measurement unit \"" + measurementUnitName + "\"");
            }

            // Returns the inner map's Values collection directly rather than a copy.
            return References[measurementUnitName].Values;
        }

        /// <summary>
        /// Returns the most recent lamp information for each channel of the measurement unit.
        /// </summary>
        /// <param name="measurementUnitName">Name of the measurement unit.</param>
        /// <returns></returns>
        public IEnumerable<LampInformation> GetLampInformation(string measurementUnitName)
        {
            // Only spectral units are searched; a name belonging to any other kind of unit throws
            // as unavailable.
            var smu = MeasurementUnits.OfType<ISpectralMeasurementUnit>().FirstOrDefault(mu => mu.Name == measurementUnitName);
            if (smu == null)
            {
                throw new InvalidOperationException("The specified measurement unit \"" + measurementUnitName + "\" is not available for checking the lamp referenceStatus!");
            }

            // The exception for an unknown unit is thrown before this try block, so it is not
            // wrapped.
            try
            {
                // The lock is held until the result is built. ToList materializes it inside the
                // lock, so callers never enumerate the shared dictionary afterwards.
                lock (CurrentLampStatus)
                {
                    // Get the most up to date info each lamp source for each channel. 
                    if (!CurrentLampStatus.ContainsKey(measurementUnitName))
                    {
                        // With no recorded status for this unit, lamp information is read from the
                        // unit itself.
                        return LampInformation.GetLampInformation(smu);
                    }
                    // For each channel key, the last recorded item is returned; indexing by
                    // kvp.Key yields the same list as kvp.Value.
                    return CurrentLampStatus[measurementUnitName].Select(kvp => CurrentLampStatus[measurementUnitName][kvp.Key].Last()).ToList();
                }
            }
            catch (Exception ex)
            {
                // Only the innermost exception's message is kept; the original exception is not
                // attached as inner exception.
                throw new Exception("Error checking lamp referenceStatus: " + ex.GetBaseException().Message);
            }
        }

        /// <summary>
        /// Builds one trend per channel from that channel's recorded lamp items, using the same
        /// lock and lookup rules as GetLampInformation.
        /// </summary>
        public IEnumerable<LampInfoTrend> GetLampInfoTrends(string measurementUnitName)
        {
            var measurementUnit = MeasurementUnits.OfType<ISpectralMeasurementUnit>().FirstOrDefault(mu => mu.Name == measurementUnitName);
            if (measurementUnit == null)
            {
                throw new InvalidOperationException("The specified measurement unit \"" + measurementUnitName + "\" is not available for retreiving the lamp info trend!");
            }

            try
            {
                lock (CurrentLampStatus)
                {
                    // Create a lamp trend group for each channel
                    if (!CurrentLampStatus.ContainsKey(measurementUnitName))
                    {
                        // Unlike GetLampInformation, an empty list is returned when nothing has
                        // been recorded, rather than reading from the unit.
                        return new List<LampInfoTrend>();
                    }
                    // ToList materializes the trends inside the lock, for the same reason as in
                    // GetLampInformation.
                    return CurrentLampStatus[measurementUnitName].Select(kvp => LampInfoTrend.CreateFromItems(measurementUnit, kvp.Value)).ToList();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error checking lamp referenceStatus: " + ex.GetBaseException().Message);
            }
        }


        /// <summary>
        /// Checks if a certain reference type is supported for the given measurement unit. 
        /// </summary>
        /// <param name="measurementUnitName">Name of the measurement unit.</param>
        /// <param name="referenceMeasurementType">Type of the reference measurement</param>
        /// <returns>true if automatic reference measurement is supported</returns>
        public bool CheckIfAutomaticReferencingIsSupported(string measurementUnitName, ReferenceMeasurementType referenceMeasurementType)
        {
            // The name is resolved and dispatched by unit kind, spectral before resistance, with
            // normal execution context flags; any other kind reports false.
            var mu = EnsureMeasurementUnitNameValid(measurementUnitName);
            var smu = mu as ISpectralMeasurementUnit;
            if (smu != null)
            {
                return CheckSpectralMeasurementUnitForAutoReferencingCapabilities(smu, referenceMeasurementType, ReferencingServiceExecutionContextFlags.Normal);
            }
            var rmu = mu as IResistanceMeasurementUnit;
            if (rmu != null)
            {
                return CheckResistanceMeasurementUnitForAutoreferencingCapabilites(rmu, referenceMeasurementType, ReferencingServiceExecutionContextFlags.Normal);
            }
            return false;
        }

        /// <summary>
        /// Determines if a reference measurement is required and also returns a list of detailed reasons.
        /// </summary>
        /// <param name="measurementUnitName">Name of the measurement unit.</param>
        /// <param name="referenceMeasurementType">The types of reference measurements to check.</param>
        /// <param name="detailedReferenceFlags">A list containing a description for each detected reason, why the reference measurement is needed</param>
        /// <returns></returns>
        public bool CheckIfMeasurementUnitNeedsReferenceMeasurement(string measurementUnitName, ReferenceMeasurementType referenceMeasurementType,
            out DetailedReferenceStatusFlags detailedReferenceFlags)
        {
            // The out parameter is set first, so the early return still hands back an empty flag
            // set.
            detailedReferenceFlags = new DetailedReferenceStatusFlags();

            var mu = EnsureMeasurementUnitNameValid(measurementUnitName);

            // A missing or uninitialized unit reports that no reference measurement is needed.
            if (mu == null || !mu.IsInitialized)
            {
                return false;
            }

            // The unit's own lock serializes concurrent reference checks on the same unit.
            lock (mu.ReferenceCheckLock)
            {
                var internalCheckRequested = referenceMeasurementType.HasFlag(ReferenceMeasurementType.Internal);
                var external1CheckRequested = referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMax);
                var external2CheckRequested = referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMin);

                // The && short-circuits, so the internal check runs only when requested; if it
                // runs, its flags become the returned detailed flags.
                var isInternalReferenceCheckNeeded = internalCheckRequested && CheckIfMeasurementUnitNeedsInternalReferenceMeasurement(mu, out detailedReferenceFlags);

                // The internal bit is masked out, so the external check only sees ExternalMax and
                // ExternalMin.
                var referenceMeasurementTypeForExternalReferenceMeasurements =
                    referenceMeasurementType & (ReferenceMeasurementType.ExternalMax | ReferenceMeasurementType.ExternalMin);
                DetailedReferenceStatusFlags externalReferenceFlags;
                var isExternalPrimaryReferenceCheckNeeded = (external1CheckRequested || external2CheckRequested) && CheckIfMeasurementUnitNeedsExternalReferenceMeasurement(mu,
                    referenceMeasurementTypeForExternalReferenceMeasurements, out externalReferenceFlags);

                // Both checks have already run when requested, so a true internal result does not
                // skip the external check.
                return isInternalReferenceCheckNeeded || isExternalPrimaryReferenceCheckNeeded;
            }
        }
        #endregion
    }
}
