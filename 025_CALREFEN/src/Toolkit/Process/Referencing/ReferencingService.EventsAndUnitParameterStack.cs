/*
 * Part of the referencing service: it declares the service's events and settings, builds a
 * localizable description of why a unit's references failed, and keeps a stack of saved unit
 * parameters for each unit. PushUnitParameter reads a unit's current parameters and pushes them
 * onto the stack stored under the unit's name in PushedUnitParameter. PopUnitParameter takes the
 * newest entry back off and hands it to the spectral or resistance restore routine, so pushes and
 * pops must pair up per unit in LIFO order. OnReferenceMeasurementRequested filters requests by
 * controller name and starts external reference measurements only.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CALREFEN.Captura.ViewModel;
using CALREFEN.Common;
using CALREFEN.Common.Capi;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Composables;
using CALREFEN.Database.Constants;
using CALREFEN.Driver;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Log;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Math;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Database;
using CALREFEN.Toolkit.Process.Service;
using CALREFEN.Toolkit.Process.Spectrum;
using CALREFEN.Toolkit.Service;
using CALREFEN.Babel;
using CALREFEN.Common.Logging;
using CALREFEN.Math.OptoSmart;

namespace CALREFEN.Toolkit.Process.Referencing {
    public partial class ReferencingService : InitializableBase, IReferencingService {

	#region Implementation of IReferencingService

        #region Events
        /// <summary>
        /// This event is triggered when the referencing service is updating the integration time.
        /// </summary>
        public event EventHandler<AutoIntegrationTimeUpdateEventArgs> AutoIntegrationTimeUpdate;

        /// <summary>
        /// This event is triggered after auto integration time measurement finished successfully.
        /// </summary>
        public event EventHandler<AutoIntegrationTimeFinishedEventArgs> AutoIntegrationTimeFinished;

        /// <summary>
        /// This event is triggered after successfully loading reference data
        /// </summary>
        public event EventHandler<ReferenceUpdatedEventArgs> ReferenceUpdated;

        /// <summary>
        /// This event is triggered after the reference measurements are complete
        /// </summary>
        public event EventHandler<ReferenceMeasurementFinishedEventArgs> ReferenceMeasurementFinished;
        #endregion Events

        /// <summary>
        /// Indicates if the system has all required references.
        /// </summary>
        public bool HasValidReferences { get { return CheckIfAllReferencesAreValid(); } }

        /// <summary>
        /// Gets or sets the timeout for interactive reference updates
        /// </summary>
        public TimeSpan UserInteractionTimeout { get; set; }

        public bool CreateLocalizedResultNames { get; }

        public bool CreateInterlinkedReferenceSpectra { get; }

        public uint MissingReferenceWarningIntervalMinutes { get; set; }

        /// <summary>
        /// If true, rejected references will be published.
        /// </summary>
        /// <value>
        /// If true, rejected will be publish; otherwise, they won't.
        /// </value>
        public bool PublishRejectedReferences { get; set; }
        public IReferenceHistoryService ReferenceHistoryService { get; protected set; }

        /// <summary>
        /// Busy is derived only from whether a cancellation token source is set, so it reads false
        /// again only after CurrentCancellationTokenSource is put back to null.
        /// </summary>
        public bool IsBusy
        {
            get { return CurrentCancellationTokenSource != null; }
        }
        protected CancellationTokenSource CurrentCancellationTokenSource { get; set; }

        /// <summary>
        /// If true, rejected references will be saved.
        /// </summary>
        /// <value>
        /// If true, rejected will be saved; otherwise, they won't.
        /// </value>
        public bool SaveRejectedReferences { get; set; }

        public string Name { get; }

        public Task CurrentTask { get; set; }
        public bool ParallelExecution { get; set; }

        /// <summary>
        /// A class providing information about environmental conditions for reference measurements.
        /// </summary>
        public IReferenceConditionProvider ReferenceConditionProvider { get; set; }

        /// <summary>
        /// Returns a localizable description of the failed spectral references.
        /// </summary>
        /// <param name="unit">The measurement unit the references belong to.</param>
        /// <param name="referenceMeasurementType">The type of reference measurement.</param>
        /// <param name="operationBehaviorList">The operation behaviors the measurements failed at.</param>
        /// <param name="referenceStatusFlags">The reference flags the measurements were checked against.</param>
        /// <param name="unsafeFlags">The flags breaking safety during the measurements.</param>
        /// <param name="invalidFlags">The flags invalidating the measurement.</param>
        /// <param name="includePrefix">If true, the measurement unit name will be prepended.</param>
        /// <returns>The localizable details.</returns>
        public static string GetLocalizableReferenceDetailMessages(ISpectralMeasurementUnit unit, ReferenceMeasurementType referenceMeasurementType,
            List<SpectralOperationBehavior> operationBehaviorList, ReferenceStatusFlags referenceStatusFlags, KeyedSpectralStatusFlagCollection unsafeFlags,
            KeyedSpectralStatusFlagCollection invalidFlags, bool includePrefix=false)
        {
            // The flag first records whether any message exists yet; only the first message gets
            // its own leading "- ", because the join at the end inserts "\n- " before each later
            // one.
            List<LocalizableText> messages = new List<LocalizableText>();
            string unitName = unit.Name;
            bool first = true;
            bool has_exception_list = false;
            // Only declared ReferenceStatusFlags members whose bits are set in
            // referenceStatusFlags pass the mask test; a member with value zero never passes.
            foreach (ReferenceStatusFlags lit in Enum.GetValues(typeof (ReferenceStatusFlags)).OfType<ReferenceStatusFlags>())
            {
                if ((referenceStatusFlags & lit) != 0)
                {
                    // Of the set reference flags, only these three produce a message; any other
                    // set flag is ignored.
                    if (lit == ReferenceStatusFlags.BelowOnMinimum
                        || lit ==  ReferenceStatusFlags.AboveOnMaximum
                        || lit == ReferenceStatusFlags.WrongReferencePresent)
                        {
                        messages.Add(new LocalizableText(false, first ? "- {0}" : "{0}", lit.ToLocalizableText()));
                        first = false;
                    }
                }
            }
            // Remembers whether the reference flags alone produced a message, so that unsafe flags
            // are left out when a concrete reason already exists.
            has_exception_list |= !first; //Checks if the condition was fulfilled at least somewhere
            // Behaviors are walked in enum declaration order, not list order, so output order is
            // fixed and duplicates in operationBehaviorList add no repeated lines; each invalid
            // flag other than OK becomes "description (behavior)".
            foreach (SpectralOperationBehavior spectralOperationBehavior in Enum.GetValues(typeof (SpectralOperationBehavior)).OfType<SpectralOperationBehavior>())
            {
                if (operationBehaviorList.Contains(spectralOperationBehavior))
                {
                    LocalizableText brackets = spectralOperationBehavior.ToLocalizableText();
                    foreach (
                        SpectralStatusFlags invalidFlag in
                            invalidFlags.GetFlagsForBehaviour(spectralOperationBehavior)
                                .GetFlags()
                                .OfType<SpectralStatusFlags>()
                                .Where(sr => sr != SpectralStatusFlags.OK))
                    {
                        LocalizableText flagDescription = GetFlagDescription(invalidFlag, unit);
                        messages.Add(new LocalizableText(false, first ? "- {0} ({1})" : "{0} ({1})", flagDescription,
                            brackets));
                        first = false;
                        has_exception_list = true;
                    }
                }
            }
            // Unsafe flags are a fallback, listed only when neither the three reference flags nor
            // any invalid flag produced a message.
            if (!has_exception_list) //Only if we haven't added a specific reason for the failure
            {
                foreach (SpectralOperationBehavior spectralOperationBehavior in Enum.GetValues(typeof(SpectralOperationBehavior)).OfType<SpectralOperationBehavior>())
                {
                    if (operationBehaviorList.Contains(spectralOperationBehavior))
                    {
                        LocalizableText brackets = spectralOperationBehavior.ToLocalizableText();
                        foreach (
                            SpectralStatusFlags unsafeFlag in
                                unsafeFlags.GetFlagsForBehaviour(spectralOperationBehavior)
                                    .GetFlags()
                                    .OfType<SpectralStatusFlags>()
                                    .Where(sr => sr != SpectralStatusFlags.OK))
                        {
                            LocalizableText flagDescription = GetFlagDescription(unsafeFlag, unit);
                            messages.Add(new LocalizableText(false, first ? "- {0} ({1})" : "{0} ({1})", flagDescription,
                                brackets));
                            first = false;
                        }
                    }
                }
            }
            // With nothing to report the method returns null rather than an empty string, so
            // callers must handle null.
            if (messages.Count==0)
            {
                return null;
            }
            LocalizableText unitMessage = GetLocalizableReferenceNames(unit, referenceMeasurementType, false);
            // Example: with BelowOnMinimum set and one listed behavior having one invalid flag,
            // messages holds "- below" and "flag (behavior)", and joining with "\n- " gives "-
            // below\n- flag (behavior)".
            LocalizableText finallist = messages.JoinToLocalizableText("\n- ");
            // With includePrefix the list is embedded in the WRN_REFMEASUREMENT text along with
            // the reference names and the unit name; either way the result reaches string through
            // LocalizableText's explicit cast.
            return (string)(includePrefix
                ? new LocalizableText("WRN_REFMEASUREMENT _refMeasType{0} _measUnit{1} _exception{2}", unitMessage, unitName, finallist)
                : finallist);
        }
        #endregion Implementation of IReferencingService

        /// <summary>
        /// Saves the unit's current parameters for a later PopUnitParameter; repeated pushes for
        /// one unit stack up and are restored newest first.
        /// </summary>
        private void PushUnitParameter(CALREFEN.Driver.IMeasurementUnit measurementUnit)
        {
            string name = measurementUnit.Name;
            // A null name cannot serve as a key, and without the dictionary there is nowhere to
            // keep the parameters, so both cases abort with a generic exception.
            if (name == null || PushedUnitParameter == null)
            {
                throw new Exception("Cannot push unit parameters.");
            }

            // The parameters are read once before AddOrUpdate, so the same value is stored whether
            // a new stack is created or an existing one grows.
            var up = measurementUnit.GetUnitParameter();
            PushedUnitParameter.AddOrUpdate(
                name,
                k => PushAddUnitParameter(up),
                (k, s) => PushUpdateUnitParameter(s, up)
            );
        }

        /// <summary>
        /// Update path: pushes onto the stack already stored for the unit and returns that same
        /// instance, so the dictionary entry keeps pointing at it.
        /// </summary>
        private static Stack<UnitParameter> PushUpdateUnitParameter(Stack<UnitParameter> stack, UnitParameter unitParameter)
        {
            stack.Push(unitParameter);
            return stack;
        }

        /// <summary>
        /// Add path: the first push for a unit name creates its stack holding just this entry.
        /// </summary>
        private static Stack<UnitParameter> PushAddUnitParameter(UnitParameter up)
        {
            Stack<UnitParameter> s = new Stack<UnitParameter>();
            s.Push(up);
            return s;
        }


        private void OnReferenceMeasurementRequested(ReferenceMeasurementRequestEventArgs args)
        {
            // A blank controller name addresses every controller; a non-blank one must equal this
            // service's Name exactly, with an ordinal, case-sensitive comparison, or the request
            // is ignored.
            if (!string.IsNullOrWhiteSpace(args.ProcessControllerName) && !args.ProcessControllerName.Equals(this.Name))
                return;
            // Only external requests are acted on; other reference types do nothing here.
            if (args.ReferenceMeasurementType == ReferenceMeasurementType.External)
            {
                ExternalReference(args.MeasurementUnitName, ReferencingServiceExecutionContextFlags.Normal);
            }
        }

        /// <summary>
        /// Reverses PushUnitParameter; the reset and antisolarisation switches are passed only to
        /// the spectral restore.
        /// </summary>
        private void PopUnitParameter(CALREFEN.Driver.IMeasurementUnit measurementUnit, bool resetIntegrationTime, bool antisolarisation)
        {
            string name = measurementUnit.Name;
            Stack<UnitParameter> pStack;
            // An unknown name means the unit was never pushed, and an empty stack means pops
            // outnumber pushes; both throw instead of skipping the restore.
            if (!PushedUnitParameter.TryGetValue(name, out pStack))
            {
                throw new Exception("Measurement unit " + name + " not known.");
            }
            if (!pStack.Any())
            {
                throw new Exception("Could not pop unit parameter for measurement unit " + name + ".");
            }
            // The entry is removed before restoring, so if a restore throws, it is already gone
            // from the stack.
            var up = pStack.Pop();
            // The as-casts give null when the popped value is not the expected parameter type, and
            // that null is passed to the restore routine; a unit implementing both interfaces goes
            // through both branches with the same value.
            var spectralMeasurementUnit = measurementUnit as ISpectralMeasurementUnit;
            if (spectralMeasurementUnit != null && PushedUnitParameter.ContainsKey(name) && PushedUnitParameter[name] != null)
            {
                var sup = up as SpectralUnitParameter;
                PopSpectralUnitParameter(spectralMeasurementUnit, sup, resetIntegrationTime, antisolarisation);
            }
            var resistanceMeasurementUnit = measurementUnit as IResistanceMeasurementUnit;
            if (resistanceMeasurementUnit != null && PushedUnitParameter.ContainsKey(measurementUnit.Name) && PushedUnitParameter[measurementUnit.Name] != null)
            {
                var sup = up as GarmerioResistanceUnitParameter;
                PopResistanceUnitParameter(resistanceMeasurementUnit, sup);
            }
        }
    }
}
