/*
 * Runs an external zero reference for a resistance measurement unit: it saves the unit's
 * parameters and forces internal triggering, waits for the external minimum condition, then
 * switches the unit to zero measurement and reads once. Accepting or rejecting restores the saved
 * parameters, and accepting also keeps the unit's new LastZeroMeasurement value. Only the minimum
 * step does work, and the reported result is always Invalid. Errors are logged and wrapped in
 * LastException; PerformAllReferenceMeasurementSteps swallows them, while preparing, accepting and
 * rejecting rethrow.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using CALREFEN.Common;
using CALREFEN.Common.Capi;
using CALREFEN.Common.Constants;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Log;
using CALREFEN.Spectrometer;
using CALREFEN.Toolkit.Process.Spectrum;
using CALREFEN.Toolkit.Service;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;

namespace CALREFEN.Toolkit.Process.Referencing
{
    /// <summary>
    /// Class managing external references.
    /// </summary>
    public class ResistanceExternalReferenceMeasurement : IExternalReferenceMeasurement
    {
        /// <summary>
        /// The logging name.
        /// </summary>
        private readonly string _name;

        /// <summary>
        /// A class providing information about environmental conditions for reference measurements.
        /// </summary>
        private readonly IReferenceConditionProvider _referenceConditionProvider;

        /// <summary>
        /// The step flags are fixed here, so callers see that only a minimum step is offered for
        /// this unit type.
        /// </summary>
        public ResistanceExternalReferenceMeasurement(IResistanceMeasurementUnit rmu, IReferenceConditionProvider referenceConditionProvider, string name)
        {
            MeasurementUnit = rmu;
            _referenceConditionProvider = referenceConditionProvider;
            _name = name;
            ExternalMaximumReferenceStep = false;
            ExternalMinimumReferenceStep = true;
        }

        public Exception LastException { get; set; }
        public IMeasurementUnit MeasurementUnit { get; }

        /// <summary>
        /// Casts on every access; the constructor only accepts an IResistanceMeasurementUnit, so
        /// the cast holds for any non-null unit it was given.
        /// </summary>
        protected IResistanceMeasurementUnit ResistanceMeasurementUnit
        {
            get { return (IResistanceMeasurementUnit)MeasurementUnit; }
        }

        public ToleranceLevel ReferenceStatusBeforeReferenceMeasurement
        {get; private set;}

        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local", Justification = "Getter unused currently but needed to set the value.")]
        public UnitParameter PushedUnitParameters { get; set; }

        public bool ExternalMaximumReferenceStep { get; }

        public bool ExternalMinimumReferenceStep { get; }

        /// <summary>
        /// Prepares the reference measurement (task 1 of the reference measurement task)
        /// </summary>
        /// <param name="referenceMeasurementType"></param>
        public void PrepareReferenceMeasurement(ReferenceMeasurementType referenceMeasurementType)
        {
            try
            {
                // The NotInitializedException is raised inside the try, so it too is logged,
                // wrapped in LastException and rethrown.
                if (!this.MeasurementUnit.IsInitialized)
                {
                    throw new NotInitializedException(
                        "The device " + this.MeasurementUnit.Name + " is not initizialized!");
                }
                // Clears any error from an earlier run and marks the status Invalid before the new
                // measurement starts.
                LastException = null;
                ReferenceStatusBeforeReferenceMeasurement = ToleranceLevel.Invalid;
                // The parameters must be saved before the trigger mode changes, so Accept and
                // Reject restore the settings as they were before this reference.
                PushedUnitParameters = ResistanceMeasurementUnit.GetUnitParameter().ToGarmerioResistanceUnitParamter();
                ((IUnitParameter)this.ResistanceMeasurementUnit).TriggerMode = TriggerMode.Internal; 
            }
            catch (Exception e)
            {
                Logger.Error(_name, "Exception on PrepareReferenceMeasurement(): " + e.GetWellFormatedExceptionTree());
                LastException = new ReferenceMeasurementException(MeasurementUnit, $"Error while executing reference measurement for device {MeasurementUnit}: {e.GetWellFormatedExceptionTree()}", e);
                throw;
            }           
        }

        /// <summary>
        /// Performs the external reference measurement step (task 2 of the reference measurement task)
        /// </summary>
        /// <param name="contextFlags"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="referenceMeasurementType"></param>
        public void PerformAllReferenceMeasurementSteps(ReferencingServiceExecutionContextFlags contextFlags,
            CancellationToken cancellationToken, ReferenceMeasurementType referenceMeasurementType)
        {
            try
            {
                
                // Preparation runs as part of every full run; if it fails, the catch below
                // replaces the LastException it set with a new wrapper.
                PrepareReferenceMeasurement(referenceMeasurementType);

                // Only the Minimum bit is checked, so a request carrying only Maximum performs
                // just the preparation.
                if ((referenceMeasurementType & ReferenceMeasurementType.Minimum) ==
                    ReferenceMeasurementType.Minimum)
                {
                    // Waits on the condition provider, passing it the token and context flags,
                    // before the zero reading is taken.
                    _referenceConditionProvider.WaitForExternalMinimumCondition(MeasurementUnit, cancellationToken, contextFlags);
                    PerformExternalMinimumReferenceStep(cancellationToken, contextFlags);
                }
                
            }
            catch (Exception e)
            {
                // Unlike the other steps this catch does not rethrow, so callers learn of a
                // failure only through LastException.
                Logger.Error(_name, "Exception on PerformAllReferenceMeasurementSteps(): " + e.GetWellFormatedExceptionTree());
                LastException = new ReferenceMeasurementException(MeasurementUnit, $"Error while executing reference measurement for device {MeasurementUnit}: {e.GetWellFormatedExceptionTree()}", e);
            }
        }

        public void AcceptReferenceMeasurement(ReferenceMeasurementType referenceMeasurementType)
        {
            try
            {
                if (!this.MeasurementUnit.IsInitialized)
                {
                    throw new NotInitializedException(
                        "The device " + this.MeasurementUnit.Name + " is not initizialized!");
                }
                // SetUnitParameter applies the whole saved set, so LastZeroMeasurement is read
                // first and written back afterwards to keep the value from the reference just
                // taken.
                var tmpDt = ResistanceMeasurementUnit.LastZeroMeasurement;
                ((IMeasurementUnit)this.ResistanceMeasurementUnit).SetUnitParameter(PushedUnitParameters);
                ResistanceMeasurementUnit.LastZeroMeasurement = tmpDt;
            }
            catch (Exception e) {
                Logger.Error(_name, "Exception on AcceptReferenceMeasurement(): " + e.GetWellFormatedExceptionTree());
                LastException = new ReferenceMeasurementException(MeasurementUnit, $"Error while executing reference measurement for device {MeasurementUnit}: {e.GetWellFormatedExceptionTree()}", e);
                throw;
            }
        }

        /// <summary>
        /// Restores the saved parameters without carrying over LastZeroMeasurement, unlike
        /// AcceptReferenceMeasurement.
        /// </summary>
        public void RejectReferenceMeasurement()
        {
            try
            {
                if (!this.MeasurementUnit.IsInitialized)
                {
                    throw new NotInitializedException(
                        "The device " + this.MeasurementUnit.Name + " is not initizialized!");
                }
                ((IMeasurementUnit)this.ResistanceMeasurementUnit).SetUnitParameter(PushedUnitParameters);
            }
            catch (Exception e)
            {
                Logger.Error(_name, "Exception on RejectReferenceMeasurement(): " + e.GetWellFormatedExceptionTree());
                LastException = new ReferenceMeasurementException(MeasurementUnit, $"Error while executing reference measurement for device {MeasurementUnit}: {e.GetWellFormatedExceptionTree()}", e);
                    throw;
            }
        }

        /// <summary>
        /// Returns a ReferenceMeasurementResult containing all relevant data describing this measurement
        /// </summary>
        /// <returns></returns>
        public ReferenceMeasurementResultBase GetReferenceMeasurementResult(ReferenceMeasurementType referenceMeasurementType)
        {
            // Always reports ToleranceLevel.Invalid with the current UTC time; no measured value
            // goes into the result.
            return new ResistanceReferenceMeasurementResult(_name,
                ResistanceMeasurementUnit.Name, referenceMeasurementType, DateTime.UtcNow, ToleranceLevel.Invalid);
        }
        /// <summary>
        /// Gets the result descriptions.
        /// </summary>
        /// <returns>The result descriptions.</returns>
        public ResultDescriptionCollection GetResultDescriptions()
        {
            return new ResultDescriptionCollection();
        }

        /// <summary>
        /// Does nothing, matching ExternalMaximumReferenceStep being false for this unit type.
        /// </summary>
        public void PerformExternalMaximumReferenceStep(CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            
        }

        public void PerformExternalMinimumReferenceStep(CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            // The behavior must be set before Read so that the reading is a zero measurement; the
            // token and context flags are not used in this step.
            ResistanceMeasurementUnit.OperationBehavior = ResistanceOperationBehavior.ZeroMeasurement;
            ResistanceMeasurementUnit.Read();
       
        }
    }
}
