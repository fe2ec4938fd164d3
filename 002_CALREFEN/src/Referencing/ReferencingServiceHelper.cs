using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Utility;
using CALREFEN.Driver;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using StringExtensions = CALREFEN.Babel.StringExtensions;

// ReSharper disable once CheckNamespace
namespace CALREFEN.Referencing
{
    /// <summary>
    /// Helper class for all actions concerning the referencing of measurement units
    /// </summary>
    public static class ReferencingServiceHelper
    {
        /// <summary>
        /// Gets the reference status
        /// </summary>
        /// <param name="smu"> The spectral measurement unit which is checked<see cref="ISpectralMeasurementUnit"/></param>
        /// <param name="operationBehaviorsList">List of operation behaviors for which the reference status should be determined (e.g. normalization and/or backgroundMeasurement)</param>
        /// <param name="referenceMeasurementType">reference measurement type (e.g. external or internal, or both)</param>
        /// <param name="detailedReferenceFlags">The detailed reference flags have further information about the current reference status <see cref="DetailedReferenceStatusFlags"/></param>
        /// <param name="detailedErrorMessage">There might be errors a user did not react on for a long time.</param>
        /// <param name="measurementTime">The measurement time when the reference measurement was done</param>
        /// <param name="expirationTime">The expiration time when the reference expires</param>
        /// <param name="unitParameter">The unit parameter</param>
        /// <param name="ignoreKarenzTimeForDetailedReferenceFlags">if set to <c>true</c> [ignore karenz time for detailed reference flags].</param>
        /// <returns>The reference status which might need measurements (reference is NOT_OK)</returns>
        public static ToleranceLevel QualifySpectralReferenceResults(
            ISpectralMeasurementUnit smu,
            List<SpectralOperationBehavior> operationBehaviorsList,
            ReferenceMeasurementType referenceMeasurementType,
            out DetailedReferenceStatusFlags detailedReferenceFlags,
            out string detailedErrorMessage,
            out DateTime? measurementTime,
            out DateTime? expirationTime,
            UnitParameter unitParameter,
            bool ignoreKarenzTimeForDetailedReferenceFlags = false,
            DateTime? currentTimeAsUtc = null)
        {
            ReferenceStatusFlags totalUnsafeOrInvalidFlags;
            if (currentTimeAsUtc == null)
            {
                currentTimeAsUtc = CalrefenDateTime.UtcNow;
            }

            // Filter based on the normalization capability of the unit
            List<SpectralOperationBehavior> missingBehaviors = new List<SpectralOperationBehavior>();
            // Fills missingBehaviors with behaviours this unit cannot normalize, given the
            // photometric gain linearity compensation and unitParameter.
            smu.CheckNormalizationCanBeDone(missingBehaviors, ModuleCompensationFlags.Nonlinearity, unitParameter);

            // Internal is a flag bit, so a type holding both Internal and External also checks the
            // internal reference.
            bool internalReferenceIsToCheck = (referenceMeasurementType & ReferenceMeasurementType.Internal) != 0;
            // Without the internal check, the internal behaviours are taken out of the caller's
            // list itself; the caller sees the shortened list after the call returns.
            if (!internalReferenceIsToCheck)
            {
                // remove interal reference behaviours from the behaviour list
                SpectralOperationBehavior opBehavior = SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern;
                if (operationBehaviorsList.Contains(opBehavior))
                {
                    operationBehaviorsList.Remove(opBehavior);
                }

                opBehavior = SpectralOperationBehavior.DarkMeasurementBehaviour;
                if (operationBehaviorsList.Contains(opBehavior))
                {
                    operationBehaviorsList.Remove(opBehavior);
                }
            }

            CheckUnsafeInvalidFlags(smu, operationBehaviorsList, missingBehaviors, (DateTime)currentTimeAsUtc, out detailedReferenceFlags, ignoreKarenzTimeForDetailedReferenceFlags);
            totalUnsafeOrInvalidFlags = detailedReferenceFlags.ReferenceFlags.GetValueOrDefault();

            detailedErrorMessage = GetLocalizableSpectralReferenceDetailMessages(smu, referenceMeasurementType, operationBehaviorsList, totalUnsafeOrInvalidFlags, detailedReferenceFlags.UnsafeFlags, detailedReferenceFlags.InvalidFlags);

            // Runs only after the detail message is built, so flags this call adds to the unsafe
            // and invalid collections never appear in detailedErrorMessage, though they do change
            // the returned level.
            if (internalReferenceIsToCheck && smu.CheckInternalReferenceMeasurementRequired((DateTime)currentTimeAsUtc, ref totalUnsafeOrInvalidFlags, ref detailedReferenceFlags.UnsafeFlags, ref detailedReferenceFlags.InvalidFlags, ignoreKarenzTimeForDetailedReferenceFlags))
            {
                // The ref call can only add flags to totalUnsafeOrInvalidFlags, which already
                // holds the earlier ReferenceFlags, so OR-ing it back keeps both results.
                detailedReferenceFlags.ReferenceFlags |= totalUnsafeOrInvalidFlags;
            }

            // determine the times on the fly when they are missing
            if (operationBehaviorsList.Any(x => missingBehaviors.Contains(x)))
            {
                measurementTime = null;
                expirationTime = null;
            }
            else
            {
                GetTimes(smu, operationBehaviorsList, out measurementTime, out expirationTime);
            }

            // Any ReferenceInvalid bit gives Error; any other non-OK bit, such as an unsafe or
            // too-old flag alone, gives Warning.
            return totalUnsafeOrInvalidFlags == ReferenceStatusFlags.Reference_Ok
                ? ToleranceLevel.None
                : totalUnsafeOrInvalidFlags.HasFlag(ReferenceStatusFlags.ReferenceInvalid)
                    ? ToleranceLevel.Error
                    : ToleranceLevel.Warning;
        }

        /// <summary>
        /// Reports the newest measurement time and the earliest expiry over all behaviours, so the
        /// combined reference lasts only as long as its weakest part. Example: measurements at
        /// 08:00 and 09:00, expiring at 12:00 and 10:00, give 09:00 and 10:00.
        /// </summary>
        private static void GetTimes(ISpectralMeasurementUnit smu, List<SpectralOperationBehavior> operationBehaviorsList, out DateTime? measurementTime, out DateTime? expirationTime)
        {
            // MinValue and MaxValue are starting points for the max and min search. MinValue is
            // left as it is when no behaviour has a measurement time, but a MaxValue expiry is
            // turned into null below.
            measurementTime = DateTime.MinValue;
            expirationTime = DateTime.MaxValue;
            // The cast must succeed; an ISpectralMeasurementUnit that is not a
            // SpectralMeasurementUnitBase makes the next call throw.
            SpectralMeasurementUnitBase spectralMeasurementUnitBase = smu as SpectralMeasurementUnitBase;
            foreach (SpectralOperationBehavior behavior in operationBehaviorsList)
            {
                spectralMeasurementUnitBase.GetTimes(behavior, out DateTime? t1, out DateTime? t2);
                if (t1.HasValue && t1 > measurementTime)
                {
                    measurementTime = t1;
                }

                if (t2.HasValue && t2 < expirationTime)
                {
                    expirationTime = t2;
                }
            }

            if (expirationTime == DateTime.MaxValue)
            {
                expirationTime = null;
            }
        }

        /// <summary>
        /// Checks the unsafe and invalid flags.
        /// </summary>
        /// <param name="smu">The smu.</param>
        /// <param name="operationBehaviors">The operation behaviors.</param>
        /// <param name="missingBehaviours">Operation behaviors which are not affected by checking (e.g. missing normalizations for transmission-only units when reflection is requested)</param>
        /// <param name="currentTimeAsUtc">The current time as UTC.</param>
        /// <param name="detailedReferenceFlags">The detailed reference flags.</param>
        /// <param name="ignoreKarenzTimeForDetailedReferenceFlags">if set to <c>true</c> [ignore karenz time for detailed reference flags].</param>
        public static bool CheckUnsafeInvalidFlags(ISpectralMeasurementUnit smu,
            List<SpectralOperationBehavior> operationBehaviors, List<SpectralOperationBehavior> missingBehaviours,
            DateTime currentTimeAsUtc, out DetailedReferenceStatusFlags detailedReferenceFlags,
            bool ignoreKarenzTimeForDetailedReferenceFlags)
        {
            bool hasInvalidOrUnsafeFlags = false;
            // Initialize status to Reference OK
            detailedReferenceFlags = new DetailedReferenceStatusFlags(ReferenceStatusFlags.Reference_Ok, null, null);

            // In case one or more behaviors are in 'missingBehaviors' we believe that cannot be fixed by adding a new measurement, so
            // we do not check ref age for these behaviors
            if ((missingBehaviours.Contains(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern) && operationBehaviors.Contains(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern))
                || (missingBehaviours.Contains(SpectralOperationBehavior.DarkMeasurementBehaviour) && operationBehaviors.Contains(SpectralOperationBehavior.DarkMeasurementBehaviour)))
            {
                detailedReferenceFlags.ReferenceFlags = detailedReferenceFlags.ReferenceFlags | (ReferenceStatusFlags.ReferenceInvalid | ReferenceStatusFlags.Reference_MissingInternal);
                hasInvalidOrUnsafeFlags = true;
            }

            if (missingBehaviours.Contains(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour) && operationBehaviors.Contains(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour))
            {
                detailedReferenceFlags.ReferenceFlags = detailedReferenceFlags.ReferenceFlags | (ReferenceStatusFlags.ReferenceInvalid | ReferenceStatusFlags.Reference_MissingExternalMin);
                hasInvalidOrUnsafeFlags = true;
            }

            if (missingBehaviours.Contains(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour) && operationBehaviors.Contains(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour))
            {
                detailedReferenceFlags.ReferenceFlags = detailedReferenceFlags.ReferenceFlags | (ReferenceStatusFlags.ReferenceInvalid | ReferenceStatusFlags.Reference_MissingExternalMax);
                hasInvalidOrUnsafeFlags = true;
            }

            // Fills the per-behaviour unsafe and invalid collections, which the loop below turns
            // into internal, ExternalMax or ExternalMin flags.
            if (smu.CheckIfReferenceMeasurementIsUnsafeOrInvalid(operationBehaviors, missingBehaviours, currentTimeAsUtc, out detailedReferenceFlags.UnsafeFlags, out detailedReferenceFlags.InvalidFlags))
            {
                foreach (SpectralOperationBehavior operationBehavior in operationBehaviors)
                {
                    if (detailedReferenceFlags.InvalidFlags.Contains(operationBehavior))
                    {
                        // Both internal behaviours share the same internal flags; every behaviour
                        // that is neither internal nor MaximumReferenceMeasurementBehaviour counts as ExternalMin.
                        if (operationBehavior == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern || operationBehavior == SpectralOperationBehavior.DarkMeasurementBehaviour)
                        {
                            detailedReferenceFlags.ReferenceFlags |= ReferenceStatusFlags.Reference_InvalidInternal;
                        }
                        else if (operationBehavior == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour)
                        {
                            detailedReferenceFlags.ReferenceFlags |= ReferenceStatusFlags.Reference_InvalidExternalMax;
                        }
                        else
                        {
                            detailedReferenceFlags.ReferenceFlags |= ReferenceStatusFlags.Reference_InvalidExternalMin;
                        }

                        // Only invalid results set the ReferenceInvalid summary bit; unsafe
                        // results add only their detail flag, which later ranks as a Warning.
                        detailedReferenceFlags.ReferenceFlags |= ReferenceStatusFlags.ReferenceInvalid;
                        hasInvalidOrUnsafeFlags = true;
                    }

                    if (detailedReferenceFlags.UnsafeFlags.Contains(operationBehavior))
                    {
                        if (operationBehavior == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern || operationBehavior == SpectralOperationBehavior.DarkMeasurementBehaviour)
                        {
                            detailedReferenceFlags.ReferenceFlags |= ReferenceStatusFlags.Reference_UnsafeInternal;
                        }
                        else if (operationBehavior == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour)
                        {
                            detailedReferenceFlags.ReferenceFlags |= ReferenceStatusFlags.Reference_UnsafeExternalMax;
                        }
                        else
                        {
                            detailedReferenceFlags.ReferenceFlags |= ReferenceStatusFlags.Reference_UnsafeExternalMin;
                        }

                        hasInvalidOrUnsafeFlags = true;
                    }
                }
            }

            // Only the two external behaviours go through the age check.
            var checkedOperationBehaviors = operationBehaviors
                .Where(opBeh => opBeh == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour || opBeh == SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour)
                .ToList();

            // Check if a previous reference/normalization was done too long ago
            if (smu.CheckExternalReferenceMeasurementRequiredBecauseTimestampIsTooOld(checkedOperationBehaviors, currentTimeAsUtc, ref detailedReferenceFlags.UnsafeFlags, ref detailedReferenceFlags.InvalidFlags, ignoreKarenzTimeForDetailedReferenceFlags))
            {
                foreach (SpectralOperationBehavior operationBehavior in checkedOperationBehaviors)
                {
                    // Only an external timeout is turned into a TooOld flag for that behaviour;
                    // other unsafe bits stay as they are.
                    if (detailedReferenceFlags.UnsafeFlags.Contains(operationBehavior)
                        && (((int)detailedReferenceFlags.UnsafeFlags.GetFlagsForBehaviour(operationBehavior) & (int)SpectralStatusFlags.Unsafe_ExternalReferenceTooOld) != 0))
                    {
                        if (operationBehavior == SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour)
                        {
                            detailedReferenceFlags.ReferenceFlags |= ReferenceStatusFlags.Reference_TooOldExternalMin;
                        }
                        else if (operationBehavior == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour)
                        {
                            detailedReferenceFlags.ReferenceFlags |= ReferenceStatusFlags.Reference_TooOldExternalMax;
                        }

                        // Remove the "Too old" flag from the flags, since we already reacted upon it.
                        detailedReferenceFlags.UnsafeFlags[operationBehavior].Value &= ~SpectralStatusFlags.Unsafe_BypassTooOld;
                    }
                }

                // Set whenever the age check reports true, even if no behaviour carried an
                // external timeout.
                hasInvalidOrUnsafeFlags = true;
            }

            return hasInvalidOrUnsafeFlags;
        }

        /// <summary>
        /// Gets the localizable spectral reference detail messages.
        /// </summary>
        /// <param name="unit">The unit.</param>
        /// <param name="referenceMeasurementType">Type of the reference measurement.</param>
        /// <param name="operationBehaviorList">The operation behavior list.</param>
        /// <param name="referenceStatusFlags">The reference status flags.</param>
        /// <param name="unsafeFlags">The unsafe flags.</param>
        /// <param name="invalidFlags">The invalid flags.</param>
        /// <param name="includePrefix">if set to <c>true</c> [include prefix].</param>
        public static string GetLocalizableSpectralReferenceDetailMessages(
            ISpectralMeasurementUnit unit, ReferenceMeasurementType referenceMeasurementType,
            List<SpectralOperationBehavior> operationBehaviorList, ReferenceStatusFlags referenceStatusFlags,
            KeyedSpectralStatusFlagCollection unsafeFlags, KeyedSpectralStatusFlagCollection invalidFlags, bool includePrefix = false)
        {
            List<LocalizableText> reasons = new List<LocalizableText>();
            bool first = true;
            AddReasonsForReferenceStatusFlags(referenceStatusFlags, reasons, ref first, unit);

            // With a split Max or Min bit present, the combined Clipping and Aliasing values are
            // cleared so each limit is described only once.
            SpectralStatusFlags ignoreCheckFlags = SpectralStatusFlags.ClippingMax | SpectralStatusFlags.ClippingMin
                                                                                   | SpectralStatusFlags.EnergyOverflow |
                                                                                   SpectralStatusFlags.InsufficientEnergy;
            // If there were errors or warnings that are too long ignored, inform the user
            bool foundReasons = !first;
            // Walks the enum in declaration order so messages come out in a fixed order, whatever
            // the order of the caller's list.
            foreach (SpectralOperationBehavior behavior in Enum.GetValues(typeof(SpectralOperationBehavior)).OfType<SpectralOperationBehavior>().Distinct())
            {
                if (operationBehaviorList.Contains(behavior))
                {
                    LocalizableText behaviorText = behavior.ToLocalizableText();
                    SpectralStatusFlags temp = invalidFlags.GetFlagsForBehaviour(behavior);
                    if ((temp & ignoreCheckFlags) != 0)
                    {
                        temp &= ~(SpectralStatusFlags.Unsafe_SignalLevel | SpectralStatusFlags.Invalid_SignalLevel);
                    }

                    foreach (SpectralStatusFlags spectralStatusReason in temp.GetFlags().OfType<SpectralStatusFlags>().Where(sr => sr != 0))
                    {
                        LocalizableText reasonDescription = GetFlagDescription(spectralStatusReason, unit);
                        // Only the very first reason gets the leading "- "; the join below puts
                        // "\n- " between the others.
                        reasons.Add(new LocalizableText(false, first ? "- {0} ({1})" : "{0} ({1})", reasonDescription, behaviorText));
                        first = false;
                        foundReasons = true;
                    }
                }
            }

            // Unsafe reasons are listed only when there is no invalid or summary reason, so the
            // more serious cause is not buried.
            if (!foundReasons)
            {
                foreach (SpectralOperationBehavior behavior in Enum.GetValues(typeof(SpectralOperationBehavior)).OfType<SpectralOperationBehavior>().Distinct())
                {
                    if (operationBehaviorList.Contains(behavior))
                    {
                        LocalizableText behaviorText = behavior.ToLocalizableText();
                        SpectralStatusFlags temp = unsafeFlags.GetFlagsForBehaviour(behavior);
                        if ((temp & ignoreCheckFlags) != 0)
                        {
                            temp &= ~(SpectralStatusFlags.Unsafe_SignalLevel | SpectralStatusFlags.Invalid_SignalLevel);
                        }

                        foreach (SpectralStatusFlags spectralStatusReason in temp.GetFlags().OfType<SpectralStatusFlags>().Where(sr => sr != 0))
                        {
                            LocalizableText reasonDescription = GetFlagDescription(spectralStatusReason, unit);
                            reasons.Add(new LocalizableText(false, first ? "- {0} ({1})" : "{0} ({1})", reasonDescription, behaviorText));
                            // foundReasons is not set here because it is no longer read after this
                            // loop.
                            first = false;
                        }
                    }
                }
            }

            return CreateMessageFromReasons(reasons, unit, referenceMeasurementType, includePrefix);
        }

        /// <summary>
        /// Gets the resistance reference status flags.
        /// </summary>
        /// <param name="unit">The unit.</param>
        /// <param name="measurementTime">The measurement time.</param>
        /// <param name="expirationTime">The expiration time.</param>
        public static ReferenceStatusFlags GetResistanceReferenceStatusFlags(this IResistanceMeasurementUnit unit, out DateTime? measurementTime, out DateTime? expirationTime)
        {
            // Set reference status for checked behaviours 'OK'
            ReferenceStatusFlags resistanceRefStatus = ReferenceStatusFlags.Reference_Ok;

            // Both times stay null when no zero measurement exists.
            measurementTime = null;
            expirationTime = null;

            // Check time for zero measurement
            if (unit.LastZeroMeasurement == default(DateTime))
            {
                // In case of missing reference measurement, the LastZeroMeasurement is not set
                resistanceRefStatus |= ReferenceStatusFlags.Reference_MissingExternalMin;
            }
            else
            {
                // Check time for zero measurement
                measurementTime = unit.LastZeroMeasurement;
                IExternalReferenceVerificationSettings refVerificationSettings = unit.GetReferenceVerificationSettings();
                // A refresh time of zero or less turns off expiry, so expirationTime stays null
                // and the reference is never too old.
                if (refVerificationSettings.MaxRefreshTimeInSecondsForExternalReference > 0)
                {
                    // The deferment period is added to the refresh time. Example: a 3600 s refresh
                    // plus a 600 s deferment makes a zero measurement from 08:00 expire at 09:10.
                    expirationTime = measurementTime + TimeSpan.FromSeconds(refVerificationSettings.MaxRefreshTimeInSecondsForExternalReference + refVerificationSettings.DefermentPeriodForExternalReference);
                    // Compares against CalrefenDateTime.UtcNow, so the measurement time is taken to be
                    // in UTC.
                    if (expirationTime < CalrefenDateTime.UtcNow)
                    {
                        resistanceRefStatus |= ReferenceStatusFlags.Reference_TooOldExternalMin;
                    }
                }
            }

            return resistanceRefStatus;
        }

        /// <summary>
        /// Gets the localizable resistance reference detail messages.
        /// </summary>
        /// <param name="unit">The unit.</param>
        /// <param name="referenceMeasurementType">Type of the reference measurement.</param>
        /// <param name="referenceStatusFlags">The reference status flags.</param>
        /// <param name="includePrefix">if set to <c>true</c> [include prefix].</param>
        public static string GetLocalizableResistanceReferenceDetailMessages(IResistanceMeasurementUnit unit, ReferenceMeasurementType referenceMeasurementType, ReferenceStatusFlags referenceStatusFlags, bool includePrefix = false)
        {
            List<LocalizableText> reasons = new List<LocalizableText>();
            bool first = true;
            AddReasonsForReferenceStatusFlags(referenceStatusFlags, reasons, ref first, unit);
            // Resistance gives a single timeout reason against the resistance measurement, using
            // the unit's external refresh and deferment times as message arguments.
            if (referenceStatusFlags.HasFlag(ReferenceStatusFlags.Reference_TooOldExternalMin))
            {
                LocalizableText reasonDescription = new LocalizableText(SpectralStatusFlags.Unsafe_ExternalReferenceTooOld.ToDescription(), unit.MaxRefreshTimeInSecondsForExternalReference, unit.DefermentPeriodForExternalReference);
                // first is not reset afterwards because this is the last reason added.
                reasons.Add(new LocalizableText(false, first ? "- {0} ({1})" : "{0} ({1})", reasonDescription, ResistanceOperationBehavior.ResistanceMeasurement.ToLocalizableText()));
            }

            return CreateMessageFromReasons(reasons, unit, referenceMeasurementType, includePrefix);
        }

        /// <summary>
        /// Adds the reasons for reference status flags.
        /// </summary>
        /// <param name="referenceStatusFlags">The reference status flags.</param>
        /// <param name="reasons">The reasons.</param>
        /// <param name="first">if set to <c>true</c> [first].</param>
        /// <param name="unit">The unit.</param>
        private static void AddReasonsForReferenceStatusFlags(ReferenceStatusFlags referenceStatusFlags, List<LocalizableText> reasons, ref bool first, IMeasurementUnit unit)
        {
            // Only the unsafe, invalid and missing-ExternalMax summary flags produce reasons;
            // every other bit is described by the detailed reasons.
            foreach (ReferenceStatusFlags flag in Enum.GetValues(typeof(ReferenceStatusFlags)).OfType<ReferenceStatusFlags>())
            {
                // Reference_Ok is used as the zero value, so this tests whether the flag's bit is
                // set.
                if ((referenceStatusFlags & flag) != ReferenceStatusFlags.Reference_Ok
                    && (flag == ReferenceStatusFlags.ReferenceUnsafe || flag == ReferenceStatusFlags.ReferenceInvalid || flag == ReferenceStatusFlags.Reference_MissingExternalMax))
                {
                    reasons.Add(new LocalizableText(false, first ? "- {0}" : "{0}", flag.ToLocalizableText()));
                    first = false;
                }
            }
        }

        /// <summary>
        /// Creates the message from the reasons.
        /// </summary>
        /// <param name="reasons">The reasons.</param>
        /// <param name="unit">The unit.</param>
        /// <param name="referenceMeasurementType">Type of the reference measurement.</param>
        /// <param name="includePrefix">if set to <c>true</c> [include prefix].</param>
        private static string CreateMessageFromReasons(List<LocalizableText> reasons, IMeasurementUnit unit, ReferenceMeasurementType referenceMeasurementType, bool includePrefix)
        {
            // No reasons means no message: null is returned, not an empty string.
            if (reasons.Count == 0)
            {
                return null;
            }

            LocalizableText referenceNames = GetLocalizableReferenceNames(unit, referenceMeasurementType);
            LocalizableText detailsText = StringExtensions.JoinToLocalizableText(reasons, "\n- ");
            // The prefix wraps the reasons in a warning that names the references and the unit.
            return (string)(includePrefix ? new LocalizableText(
                   "WRN_REFMEASUREMENT _refMeasType{0} _measUnit{1} _exception{2}",
                   referenceNames, unit.Name, detailsText) : detailsText);
        }

        private static LocalizableText GetFlagDescription(SpectralStatusFlags flag, ISpectralMeasurementUnit unit)
        {
            string description = flag.ToDescription();
            switch (flag)
            {
                case SpectralStatusFlags.Unsafe_BypassTooOld:
                case SpectralStatusFlags.Unsafe_DarkMeasurementTooOld:
                    return new LocalizableText(description, unit.ReferenceVerification.MaxRefreshTimeInSecondsForInternalReference, unit.ReferenceVerification.DefermentPeriodForInternalReference);
                case SpectralStatusFlags.Unsafe_ExternalReferenceTooOld:
                    return new LocalizableText(description, unit.ReferenceVerification.MaxRefreshTimeInSecondsForExternalReference, unit.ReferenceVerification.DefermentPeriodForExternalReference);
                case SpectralStatusFlags.Unsafe_ExtendedSwitchTime:
                    // Takes the first continuous lamp found under the unit; a unit without one
                    // makes the next line throw.
                    SpectralContinuousLampBase lamp = unit.FindChildComponentsOfTypeRecursive<SpectralContinuousLampBase>().FirstOrDefault();
                    return new LocalizableText(description, lamp.LampSwitchExtendedDelay);
                case SpectralStatusFlags.Unsafe_NettoTooLowAtMaximum:
                    return new LocalizableText(description, unit.ReferenceVerification.CriticalNettoSignalAtMaxLevelPercent);
                case SpectralStatusFlags.Unsafe_NettoTooLowInInterpolationRange:
                    return new LocalizableText(description, unit.ReferenceVerification.CriticalNettoSignalInInterpolRangeLevelPercent);
                case SpectralStatusFlags.Unsafe_BlackLevel:
                    return new LocalizableText(description, unit.ReferenceVerification.CriticalBlackLevelPercent);
                case SpectralStatusFlags.Unsafe_DarkTooHigh:
                    return new LocalizableText(description, unit.ReferenceVerification.CriticalDarkLevelPercent);
                case SpectralStatusFlags.Unsafe_SignalLevel:
                    return new LocalizableText(description, unit.ReferenceVerification.WarningMaxSignalLevelPercent, unit.ReferenceVerification.WarningMinSignalLevelPercent);
                case SpectralStatusFlags.ClippingMax:
                    return new LocalizableText(description, unit.ReferenceVerification.WarningMaxSignalLevelPercent);
                case SpectralStatusFlags.ClippingMin:
                    return new LocalizableText(description, unit.ReferenceVerification.WarningMinSignalLevelPercent);
                case SpectralStatusFlags.Invalid_SignalLevel:
                    return new LocalizableText(description, unit.ReferenceVerification.ErrorMaxSignalLevelPercent, unit.ReferenceVerification.ErrorMinSignalLevelPercent);
                case SpectralStatusFlags.EnergyOverflow:
                    return new LocalizableText(description, unit.ReferenceVerification.ErrorMaxSignalLevelPercent);
                case SpectralStatusFlags.InsufficientEnergy:
                    return new LocalizableText(description, unit.ReferenceVerification.ErrorMinSignalLevelPercent);
                case SpectralStatusFlags.Unsafe_TemperatureDrift:
                    return new LocalizableText(description, unit.ReferenceVerification.DeltaTemperatureInGrad);
                case SpectralStatusFlags.Invalid_DistanceOutOfRange:
                    return new LocalizableText(description, unit.ReferenceVerification.AllowedMinDistanceMm, unit.ReferenceVerification.AllowedMaxDistanceMm);
                case SpectralStatusFlags.Unsafe_IntegrationTimeTooHigh:
                    return new LocalizableText(description, unit.ReferenceVerification.CriticalIntegrationTime);
                default:
                    return description.ToLocalizableText();
            }
        }

        /// <summary>
        /// Gets the localizable name of the reference
        /// </summary>
        /// <param name="measurementUnit">The measurement unit.</param>
        /// <param name="referenceMeasurementType">The reference measurement type.</param>
        /// <param name="shortName">set lookup to short name (e.g. Lc or Z)</param>
        public static LocalizableText GetLocalizableReferenceNames(IMeasurementUnit measurementUnit, ReferenceMeasurementType referenceMeasurementType, bool shortName = false)
        {
            if (shortName)
            {
                // Short names use the key as it is; long names put "FullLc" in front of each key
                // before lookup.
                return GetReferenceNames(measurementUnit, referenceMeasurementType).Select(s => s.ToLocalizableText()).JoinToLocalizableText("/");
            }
            else
            {
                return GetReferenceNames(measurementUnit, referenceMeasurementType).Select(s => ("FullLc" + s).ToLocalizableText()).JoinToLocalizableText("/");
            }
        }

        /// <summary>
        /// Gets the name of the reference
        /// </summary>
        /// <param name="measurementUnit">The measurement unit.</param>
        /// <param name="referenceMeasurementType">The reference measurement type.</param>
        public static string[] GetReferenceNames(IMeasurementUnit measurementUnit, ReferenceMeasurementType referenceMeasurementType)
        {
            List<string> names = new List<string>();
            // External wins over ExternalMax and ExternalMin, and only one external name is ever
            // added; Internal may be added next to it.
            if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.External))
            {
                names.Add(GetExternalReferenceName(measurementUnit));
            }
            else if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMax))
            {
                names.Add(GetMaximumReferenceName(measurementUnit));
            }
            else if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMin))
            {
                names.Add(GetMinimumReferenceName(measurementUnit));
            }

            if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.Internal))
            {
                names.Add(GetInternalReferenceName(measurementUnit));
            }

            return names.ToArray();
        }

        /// <summary>
        /// Gets the name of the external reference.
        /// </summary>
        /// <param name="measurementUnit">The measurement unit.</param>
        public static string GetExternalReferenceName(IMeasurementUnit measurementUnit)
        {
            return "GenericExternalReferenceName";
        }

        /// <summary>
        /// Gets the name of the maximum reference.
        /// </summary>
        /// <param name="measurementUnit">The measurement unit.</param>
        public static string GetMaximumReferenceName(IMeasurementUnit measurementUnit)
        {
            // Spectral units are named by optical mode; all other unit types get the generic
            // maximum name.
            return measurementUnit is SpectralMeasurementUnitBase smu
                ? smu.IsTransmissionOnly() ? "TransmissionMaximumReferenceName" : "ReflectionMaximumReferenceName"
                : "GenericMaximumReferenceName";
        }

        /// <summary>
        /// Gets the name of the minimum reference.
        /// </summary>
        /// <param name="measurementUnit">The measurement unit.</param>
        public static string GetMinimumReferenceName(IMeasurementUnit measurementUnit)
        {
            if (measurementUnit is SpectralMeasurementUnitBase spectralMeasurementUnit)
            {
                // A spectral unit that is not reflection-only uses the shared reflection and
                // transmission minimum name.
                return spectralMeasurementUnit.IsReflectionOnly() ? "ReflectionMinimumReferenceName" : "ReflectionTransmissionMinimumReferenceName";
            }

            return measurementUnit is IResistanceMeasurementUnit ? "ResistanceMinimumReferenceName" : "GenericMinimumReferenceName";
        }

        /// <summary>
        /// Gets the name of the internal reference.
        /// </summary>
        /// <param name="measurementUnit">The measurement unit.</param>
        public static string GetInternalReferenceName(IMeasurementUnit measurementUnit)
        {
            return "GenericInternalReferenceName";
        }
    }
}
