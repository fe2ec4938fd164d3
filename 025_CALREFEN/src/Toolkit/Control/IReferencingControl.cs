/*
 * Declares the WCF contract clients use to drive referencing: querying supported measurement
 * types, current references and lamp trends, reading and deleting reference history, starting
 * external, maximum, minimum, internal and condition references for one or several measurement
 * units, and determining integration times. Most operations address a process controller by name,
 * and usually a measurement unit by name; history operations use a unit key or entry id instead.
 * Every operation declares ApplicationControllerException as its fault type, so server errors
 * reach clients as typed faults.
 */
using CALREFEN.Common.Reflection;
using CALREFEN.Driver.Data;
using CALREFEN.Referencing;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace CALREFEN.Toolkit.Control
{
    /// <summary>
    /// ServiceKnownType makes the serializer ask ReflectionCache.GetKnownTypes for extra types,
    /// which replies typed as base classes or object need in order to carry derived instances.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType("GetKnownTypes", typeof(ReflectionCache))]
    public interface IReferencingControl
    {
        /// <summary>
        /// Takes several unit names at once, so one call covers a set of units under the same
        /// process controller.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        ReferenceMeasurementTypeInfo[] GetSupportedMeasurementTypes(string processControllerName, string[] measurementUnitNames);

        /// <summary>
        /// Results are typed as the base class, so each concrete result type must be a known type
        /// for the reply to deserialize.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        ReferenceMeasurementResultBase[] GetReferences(string processControllerName);

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        LampInfoTrend[] GetCurrentLampInfoTrend(string processControllerName, string measurementUnitName);

        /// <summary>
        /// History is keyed by a unit key rather than by controller and unit names;
        /// GetUnitKeyForInitializedMeasurementUnit is the operation here that yields such a key.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        ReferenceMeasurementQuickInfo[] GetHistory(string unitKey);

        /// <summary>
        /// Takes no arguments, so it is not limited to one process controller or unit.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        ReferenceMeasurementsInfo[] GetHistoryOverview();

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        string GetUnitKeyForInitializedMeasurementUnit(string processControllerName, string measurementUnitName);

        /// <summary>
        /// Takes the same entry id as GetReferenceMeasurementFromHistory.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void DeleteReferenceMeasurementFromHistory(string id);

        /// <summary>
        /// The history entry is looked up by the id of an entry returned by GetHistory.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        ReferenceMeasurementResultBase GetReferenceMeasurementFromHistory(string id);

        /// <summary>
        /// Returns the history as one named byte blob instead of typed entries.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        Common.Data.NamedByteData GetHistorySnapshot();

        /// <summary>
        /// Unlike the start operations, this also takes the reference type and a UnitParameter, so
        /// the state is queried for one specific configuration.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        ReferenceMeasurementState GetCurrentReferenceMeasurementState(string processControllerName, string measurementUnitName, ReferenceMeasurementType referenceMeasurementType, UnitParameter unitParameter);

        /// <summary>
        /// The flags default to NoContext here but to IsUserAction in DetermineIntegrationTime, so
        /// a caller that omits them gets different behaviour from the two calls.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void ExternalReference(string processControllerName, string measurementUnitName, ReferencingServiceExecutionContextFlags contextFlags = ReferencingServiceExecutionContextFlags.NoContext);

        /// <summary>
        /// Of the Multiple variants, only the external, internal and condition ones take context
        /// flags.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void ExternalReferenceMultiple(string processControllerName, IEnumerable<string> measurementUnits, ReferencingServiceExecutionContextFlags contextFlags = ReferencingServiceExecutionContextFlags.IsUserAction);

        /// <summary>
        /// Default parameter values apply only to C# callers of this interface; WCF does not send
        /// them, so a generated client proxy decides what a remote caller passes.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void ExternalMaximumReference(string processControllerName, string measurementUnitName, ReferencingServiceExecutionContextFlags contextFlags = ReferencingServiceExecutionContextFlags.NoContext);

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void ExternalMaximumReferenceMultiple(string processControllerName, IEnumerable<string> measurementUnits);

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void ExternalMinimumReference(string processControllerName, string measurementUnitName, ReferencingServiceExecutionContextFlags contextFlags = ReferencingServiceExecutionContextFlags.NoContext);

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void ExternalMinimumReferenceMultiple(string processControllerName, IEnumerable<string> measurementUnits);

        /// <summary>
        /// InternalReference has no default for its flags, so callers must always supply them.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void InternalReference(string processControllerName, string measurementUnitName, ReferencingServiceExecutionContextFlags contextFlags);

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void InternalReferenceMultiple(string processControllerName, IEnumerable<string> measurementUnits, ReferencingServiceExecutionContextFlags contextFlags = ReferencingServiceExecutionContextFlags.IsUserAction);

        /// <summary>
        /// The condition type comes first, before the controller and unit names.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void ReferenceForCondition(ReferenceConditionType referenceConditionType, string processControllerName, string measurementUnitName, ReferencingServiceExecutionContextFlags contextFlags = ReferencingServiceExecutionContextFlags.NoContext);

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void ReferenceForConditionMultiple(ReferenceConditionType referenceConditionType, string processControllerName, IEnumerable<string> measurementUnits, ReferencingServiceExecutionContextFlags contextFlags = ReferencingServiceExecutionContextFlags.IsUserAction);

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void CancelReferencingServiceOperation(string processControllerName);

        /// <summary>
        /// Pairs with CancelReferencingServiceOperation: a caller starts an operation, then waits
        /// here with a timeout or aborts it there.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        bool WaitForReferencingServiceOperation(string processControllerName, int timeout);

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void DetermineIntegrationTime(string processControllerName, string measurementUnit, ReferencingServiceExecutionContextFlags contextFlags = ReferencingServiceExecutionContextFlags.IsUserAction);

        /// <summary>
        /// Returned as object[], so each buffered event-args type must be a known type to be
        /// serialized.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        object[] GetBufferedIntegrationTimeDeterminationEventArgs(string processControllerName);

        /// <summary>
        /// Separate from CancelReferencingServiceOperation, which is the cancel paired with the
        /// referencing start operations.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void CancelIntegrationTimeDetermination(string processControllerName);
    }
}
