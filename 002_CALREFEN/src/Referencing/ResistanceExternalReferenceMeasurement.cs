/*
 * Runs an external zero (minimum) reference for a resistance measurement unit and builds a result
 * from how it went. PerformAllReferenceMeasurementSteps first calls PrepareReferenceMeasurement,
 * which stores the requested type, clears LastException and saves the unit's current parameters in
 * PushedUnitParameters. When the ExternalMin flag is set, it then waits on the condition provider
 * and runs the minimum step, which changes the operation behaviour and reads once.
 * AcceptReferenceMeasurement or RejectReferenceMeasurement then writes PushedUnitParameters back
 * to the unit, so preparation must come first. Failures end up in LastException, which
 * GetReferenceMeasurementResult turns into the result's message and cancelled flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Driver;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Math.Calculation;

namespace CALREFEN.Referencing
{
    public class ResistanceExternalReferenceMeasurement : IExternalReferenceMeasurement, IReferenceMeasurement
    {
        /// <summary>
        /// Used as the logging category in most catch blocks and as the process controller name of
        /// the result.
        /// </summary>
        private readonly string _name;

        public ResistanceExternalReferenceMeasurement(IResistanceMeasurementUnit rmu, IReferenceConditionProvider referenceConditionProvider, string name)
        {
            MeasurementUnit = rmu;
            ReferenceConditionProvider = referenceConditionProvider;
            _name = name;
            // Only the minimum step is offered; PerformExternalMaximumReferenceStep does nothing.
            ExternalMaximumReferenceStep = false;
            ExternalMinimumReferenceStep = true;
        }

        /// <summary>
        /// Cleared only by PrepareReferenceMeasurement, so an exception stays here until the next
        /// preparation, even after Accept or Reject succeed.
        /// </summary>
        public System.Exception LastException { get; set; }

        public ReferenceMeasurementType ReferenceMeasurementType { get; private set; }

        public IMeasurementUnit MeasurementUnit { get; }

        /// <summary>
        /// The cast always succeeds because the constructor only accepts an
        /// IResistanceMeasurementUnit as the unit.
        /// </summary>
        protected IResistanceMeasurementUnit ResistanceMeasurementUnit => (IResistanceMeasurementUnit) MeasurementUnit;

        /// <summary>
        /// Only ever assigned Undefined, in PrepareReferenceMeasurement.
        /// </summary>
        public ToleranceLevel ReferenceStatusBeforeReferenceMeasurement { get; private set; }

        /// <summary>
        /// Null until PrepareReferenceMeasurement runs; Accept and Reject write this saved state
        /// back to the unit.
        /// </summary>
        public CALREFEN.Driver.Data.UnitParameter PushedUnitParameters { get; set; }

        public bool ExternalMaximumReferenceStep { get; }

        public bool ExternalMinimumReferenceStep { get; }

        public void PrepareReferenceMeasurement(ReferenceMeasurementType referenceMeasurementType)
        {
            try
            {
                // Checked before any state is touched, so on failure the type and LastException
                // from the previous run remain.
                if (!MeasurementUnit.IsInitialized)
                {
                    throw new NotInitializedException("The device " + MeasurementUnit.Name + " is not initialized!");
                }

                ReferenceMeasurementType = referenceMeasurementType;

                LastException = null;
                ReferenceStatusBeforeReferenceMeasurement = ToleranceLevel.Undefined;

                // Must be captured before the minimum step changes the operation behaviour, so
                // that Accept or Reject can put the prior parameters back.
                PushedUnitParameters = MeasurementUnit.GetUnitParameter().ToGarmerioResistanceUnitParamter();
                ResistanceMeasurementUnit.TriggerMode = CALREFEN.Composables.TriggerMode.None;
            }
            catch (Exception ex)
            {
                Logger.Error(_name, "Exception on PrepareReferenceMeasurement(): " + ex.GetWellFormatedExceptionTree());
                LastException = new ReferenceMeasurementException(MeasurementUnit,
                    $"Error while executing reference measurement for device {MeasurementUnit}: {ex.GetWellFormatedExceptionTree()}", ex);
                // When called from PerformAllReferenceMeasurementSteps, this rethrow is caught
                // there and LastException is replaced by a second wrapper around the same error.
                throw;
            }
        }

        public void PerformAllReferenceMeasurementSteps(ReferencingServiceExecutionContextFlags contextFlags, CancellationToken cancellationToken, ReferenceMeasurementType referenceMeasurementType)
        {
            try
            {
                PrepareReferenceMeasurement(referenceMeasurementType);

                // Without the ExternalMin flag only preparation happens and the unit is not read.
                if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMin))
                {
                    ReferenceConditionProvider.WaitForExternalMinimumCondition(MeasurementUnit, cancellationToken, contextFlags);
                    // This step catches its own errors into LastException, so a failed read does
                    // not reach the catch blocks below.
                    PerformExternalMinimumReferenceStep(cancellationToken, contextFlags);
                }
            }
            catch (OperationCanceledException cex)
            {
                // The cancellation is kept as the inner exception so GetReferenceMeasurementResult
                // can reach it through GetBaseException and mark the result cancelled.
                Logger.Warning(GetLoggingCatecory(), "Exception on PerformAllReferenceMeasurementSteps(): " + cex.GetWellFormatedExceptionTree());
                LastException = new ReferenceMeasurementException(MeasurementUnit, "Aborted by user.", cex);
            }
            catch (Exception ex)
            {
                // Neither catch block rethrows, so callers learn of failure only through
                // LastException or the result.
                Logger.Error(_name, "Exception on PerformAllReferenceMeasurementSteps(): " + ex.GetWellFormatedExceptionTree());
                LastException = new ReferenceMeasurementException(MeasurementUnit,
                    $"Error while executing reference measurement for device {MeasurementUnit}: {ex.GetWellFormatedExceptionTree()}"
                    , ex);
            }
        }

        public void AcceptReferenceMeasurement(ReferenceMeasurementType referenceMeasurementType)
        {
            try
            {
                if (!MeasurementUnit.IsInitialized)
                {
                    throw new NotInitializedException("The device " + MeasurementUnit.Name + " is not initizialized!");
                }

                // The lastZeroMeasurement property will be overwritten on a new read call. We therefore need to store the correct value here
                // and restore it after setting the unit parameters.
                var currentLastZeroMeaurement = ResistanceMeasurementUnit.LastZeroMeasurement;

                // Depends on PrepareReferenceMeasurement having filled PushedUnitParameters.
                MeasurementUnit.SetUnitParameter(PushedUnitParameters);

                // Restore the lastZeroMeasurement value.
                ResistanceMeasurementUnit.LastZeroMeasurement = currentLastZeroMeaurement;
            }
            catch (Exception ex)
            {
                Logger.Error(_name, "Exception on AcceptReferenceMeasurement(): " + ex.GetWellFormatedExceptionTree());
                LastException = new ReferenceMeasurementException(MeasurementUnit,
                    $"Error while executing reference measurement for device {MeasurementUnit}: {ex.GetWellFormatedExceptionTree()}",
                    ex);
                throw;
            }
        }

        public void RejectReferenceMeasurement()
        {
            try
            {
                if (!MeasurementUnit.IsInitialized)
                {
                    throw new NotInitializedException("The device " + MeasurementUnit.Name + " is not initizialized!");
                }

                // Unlike AcceptReferenceMeasurement, LastZeroMeasurement is not saved and restored
                // around this write, so the zero reading from the step is not kept.
                MeasurementUnit.SetUnitParameter(PushedUnitParameters);
            }
            catch (Exception ex)
            {
                Logger.Error(_name, "Exception on RejectReferenceMeasurement(): " + ex.GetWellFormatedExceptionTree());
                LastException = new ReferenceMeasurementException(MeasurementUnit,
                    $"Error while executing reference measurement for device {MeasurementUnit}: {ex.GetWellFormatedExceptionTree()}",
                    ex);
                throw;
            }
        }

        public ReferenceMeasurementResultBase GetReferenceMeasurementResult(ReferenceMeasurementType referenceMeasurementType, IEnumerable<Exception> exceptions)
        {
            // The tolerance is always Undefined and ResistanceValues stays empty; no measured
            // values are filled in here.
            var re = new ResistanceReferenceMeasurementResult(_name, ResistanceMeasurementUnit.Name, referenceMeasurementType, CalrefenDateTime.UtcNow, ToleranceLevel.Undefined);

            // If this instance was cancelled (itself or by any of the exceptions), propagate this behavior to the result.
            var cancelled = (exceptions?.Any(e => e.GetBaseException() is OperationCanceledException) ?? false) ||
                            LastException?.GetBaseException() is OperationCanceledException;

            // Get the exception to pass to the result
            var lastException = LastException == null ? string.Empty : LastException.GetLocalizableMessageString();
            // The passed exceptions are a fallback: with LastException null and exceptions [A, B],
            // the message comes from A and B is ignored.
            if (string.IsNullOrEmpty(lastException) && exceptions != null && exceptions.Any())
                lastException = exceptions.First().GetLocalizableMessageString();

            re.ExceptionMessage = lastException;
            re.Cancelled = cancelled;

            return re;
        }

        public ReferenceMeasurementResultBase GetReferenceMeasurementResult(IEnumerable<Exception> exceptions)
        {
            // Uses the type stored by the last PrepareReferenceMeasurement, or the enum's default
            // value if it never ran.
            return GetReferenceMeasurementResult(ReferenceMeasurementType, exceptions);
        }

        public ResultDescriptionCollection GetResultDescriptions()
        {
            // Both overloads return an empty collection, so no result descriptions are offered.
            return new ResultDescriptionCollection();
        }

        public ResultDescriptionCollection GetResultDescriptions(ReferenceMeasurementType referenceMeasurementType)
        {
            return new ResultDescriptionCollection();
        }

        public void PerformExternalMaximumReferenceStep(CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            // There is no external reference maximum for resistance measurement.
        }

        /// <summary>
        /// Switches to the minimum reference behaviour and reads once, so the device takes its zero reading.
        /// </summary>
        public void PerformExternalMinimumReferenceStep(CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            try
            {
                // The taring of the resistance measurement unit will only set the zero reference.
                // Therefore we don't need to push and apply any measurement changes.
                ResistanceMeasurementUnit.OperationBehavior = ResistanceOperationBehavior.MinimumReferenceMeasurementBehaviour;

                // Errors here are stored unwrapped in LastException and not rethrown, so
                // PerformAllReferenceMeasurementSteps finishes without reaching its catch blocks.
                ResistanceMeasurementUnit.Read();
            }
            catch (Exception ex)
            {
                Logger.Error(GetLoggingCatecory(), "Exception on PerformExternalMinimumReferenceStep(): " + ex.GetWellFormatedExceptionTree());
                LastException = ex;
            }
        }

        private string GetLoggingCatecory()
        {
            // Logs under the unit's name, while the other catch blocks use _name.
            return ResistanceMeasurementUnit.Name;
        }

        public IReferenceConditionProvider ReferenceConditionProvider { get; set; }
    }
}
